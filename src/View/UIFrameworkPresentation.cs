/*
 * Lazily creates and hands out the shared presentation services: an image manager, a
 * click-tracking provider and the framework type singleton. Each lazy property guards its own
 * backing field with its own lock, so concurrent first reads create and cache a single instance.
 */
using System.Windows;

namespace PelviMex.View
{
    internal class UIFrameworkPresentation : IUIFrameworkPresentation, IUIFramework
    {
        private readonly object imSync = new object();
        public IImageManagerPresentation ImageManager
        {
            get
            {
                // Holding the lock across the null check and the assignment stops two threads from
                // each building a manager.
                lock (imSync)
                {
                    // While this flag is false, the synchronous manager is the one created, cached
                    // and returned.
                    bool optimizeForPerformance = false;
                    if (optimizeForPerformance)
                    {
                        return asyncImageManager ?? (asyncImageManager = new ASyncImageManagerPresentation());
                    }
                    return syncImageManager ?? (syncImageManager = new SyncImageManagerPresentation());
                }
            }
        }
        private IImageManagerPresentation syncImageManager;
        private IImageManagerPresentation asyncImageManager;
        private readonly object trackSync = new object();
        public IUIClickInfoProvider UiClickInfoProvider
        {
            get
            {
                // Uses a lock separate from the image manager's, so the two properties never block
                // each other.
                lock (trackSync)
                {
                    return trackInfoProvider ?? (trackInfoProvider = new WPFTrackInfoProvider());
                }
            }
        }
        private IUIClickInfoProvider trackInfoProvider;

        public IUIFrameworkType UIFrameworkType
        {
            get
            {
                return UIFrameworkPresentationType.Instance;
            }
        }
    }
}
