/*
 * Declares the WPF-facing view contracts. IUIFramework and IUIFrameworkPresentation expose the
 * same three members. Images are delivered through ImageLoadedPresentationDelegate callbacks
 * rather than as return values. Pages are looked up by context-unique id. Click tracking attaches
 * a string to a DependencyObject.
 */
using System.Windows;
using System.Windows.Media;
using PelviMex.AddOn;

namespace PelviMex.View
{
    public interface IApplicationSettingPane
    {
    }

    /// <summary>
    /// Loads images for the WPF view, from the images folder.
    /// </summary>
    public interface IImageManagerPresentation
    {
        /// <summary>
        /// The image is not returned; it is passed to onLoaded as an ImageSource.
        /// </summary>
        void GetImage(string imageName, ImageLoadedPresentationDelegate onLoaded);

        /// <summary>
        /// This is the same callback-based load as GetImage, with a standard size chosen from
        /// ImageManagerStandardSizes.
        /// </summary>
        void ImageManagerStandardSizes(ImageManagerStandardSizes imageSize, string imageName, ImageLoadedPresentationDelegate onLoaded);

        string ImagesFolder { get; }
    }

    public interface IMargin
    {
    }

    /// <summary>
    /// Pages of add-ons, by name.
    /// </summary>
    public interface IPageRegistry
    {
        void Register(IContextUniqueIdentification pageId);

        /// <summary>
        /// Returns the same kind of result as FindById; the name says it also shows the page.
        /// </summary>
        ITypeProvider FindAndShowById(IContextUniqueIdentification pageId);

        ITypeProvider FindById(IContextUniqueIdentification pageId);
    }

    /// <summary>
    /// Tags UI elements so clicks on them are reported.
    /// </summary>
    public interface IUIClickInfoProvider
    {
        /// <summary>
        /// The separator is a string that a caller can use to split or join values kept as click
        /// data.
        /// </summary>
        string GetClickDataSeparator();

        string GetClickData(DependencyObject obj);

        /// <summary>
        /// SetClickData and GetClickData store and read the value on the object, through the
        /// property that GetClickDataProperty returns.
        /// </summary>
        void SetClickData(DependencyObject obj, string value);

        DependencyProperty GetClickDataProperty();

        void AddClickTracking(UIElement uiElement);

        void RemoveClickTracking(UIElement uiElement);
    }

    public interface IUIElementInfo
    {
    }

    public interface IUIElementRegistry
    {
    }

    /// <summary>
    /// It has the same members as IUIFrameworkPresentation below.
    /// </summary>
    public interface IUIFramework
    {
        IImageManagerPresentation ImageManager { get; }

        IUIClickInfoProvider UiClickInfoProvider { get; }

        IUIFrameworkType UIFrameworkType { get; }
    }

    public interface IUIFrameworkPresentation
    {
        IImageManagerPresentation ImageManager { get; }

        IUIClickInfoProvider UiClickInfoProvider { get; }

        IUIFrameworkType UIFrameworkType { get; }
    }

    public interface IUIFrameworkType
    {
    }

    public interface IViewNavigationLinksLocationType
    {
    }

    public interface IViewNavigationLinkStyleType
    {
    }

    public delegate void ImageLoadedPresentationDelegate(ImageSource image);

    public delegate void UITaskDelegate();

    public delegate void ViewNavigationLinksDelegate(IViewNavigationLinks viewNavigationLinks);

    public enum HorizontalPlacement
    {
    }
}
