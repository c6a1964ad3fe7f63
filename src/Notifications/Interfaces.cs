using System.Collections.Generic;

namespace PelviMex.Notifications
{
    public interface INotification
    {
    }

    /// <summary>
    /// Loads the notification plug-ins.
    /// </summary>
    public interface INotificationLoader
    {
        Dictionary<string, INotification> Notifications { get; }

        event ExecuteOperationDelegate NotificationsReloaded;

        void Initialize();

        void LoadNotifications();

        INotification GetNotificationById(string id);
    }

    /// <summary>
    /// The storage handed to each notification when it is created.
    /// </summary>
    public interface IThreeStringDataRepository
    {
    }
}
