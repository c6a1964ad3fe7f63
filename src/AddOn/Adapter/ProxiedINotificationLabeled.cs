/*
 * Exposes NotificationLabel from the current INotificationLabeled implementation; nothing is
 * cached, so each read reflects the object in place after any update.
 */
namespace PelviMex.AddOn.Adapter 
{
    internal class ProxiedINotificationLabeled : ProxiedInterface<INotificationLabeled>, INotificationLabeled
    {
        public ProxiedINotificationLabeled(INotificationLabeled implementation) : base(implementation)
        {
        }

        public string NotificationLabel
        {
            get {
                return Implementation.NotificationLabel;
            }
        }
    }
}
