/*
 * Records where the user clicked by tagging WPF elements with string labels. On each left-button
 * press inside a tracked element, it gathers the labels from the clicked element up through its
 * ancestors. The labels are joined with the separator, innermost first, and submitted to the core
 * data redistributor as one "Click," message. Labels are written later through the main
 * controller's queue, but read at once.
 */
using meldanix.controllers;
using meldanix.helpers.externalinterfaces;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;

namespace PelviMex.View
{
    internal class WPFTrackInfoProvider : IUIClickInfoProvider
    {
        private string ClickDataSeparator = ":";

        public string GetClickDataSeparator()
        {
            return ClickDataSeparator;
        }

        /// <summary>
        /// Attached property with a null default, so elements that were never tagged add nothing to
        /// the path.
        /// </summary>
        private static readonly DependencyProperty ClickDataProperty =
            DependencyProperty.RegisterAttached("ClickData", typeof(string), typeof(WPFTrackInfoProvider), new UIPropertyMetadata(null));

        public string GetClickData(DependencyObject obj)
        {
            return (string)obj.GetValue(ClickDataProperty);
        }

        public void SetClickData(DependencyObject obj, string value)
        {
            // The assignment is queued rather than done now, so a GetClickData call right after
            // this may still see the old value.
            MainController.Instance.QueueAsynchronousProcess(new ExecuteOperationDelegate(
                delegate()
                {
                    obj.SetValue(ClickDataProperty, value);
                }));
        }

        public DependencyProperty GetClickDataProperty()
        {
            return ClickDataProperty;
        }

        public void AddClickTracking(UIElement uiElement)
        {
            if (uiElement != null)
            {
                // Passing true also delivers presses that inner controls already marked handled.
                // The preview event tunnels, so tracking runs before the element's own handlers.
                uiElement.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnClickTracking), true);
            }
        }

        public void RemoveClickTracking(UIElement uiElement)
        {
            if (uiElement != null)
            {
                // A fresh delegate still removes the one added earlier, because delegates compare
                // equal when their target and method match.
                uiElement.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnClickTracking));
            }
        }

        private void OnClickTracking(object sender, MouseButtonEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            DependencyObject obj = e.OriginalSource as DependencyObject;
            // Walks from the clicked element to the root. For example, a press on text inside a
            // button tagged "Save", which sits in a panel tagged "Toolbar", builds
            // "Save:Toolbar:".
            while (obj != null)
            {
                string dataPart = obj.GetValue(ClickDataProperty) as string;

                if (!String.IsNullOrEmpty(dataPart))
                {
                    sb.Append(dataPart + ClickDataSeparator);
                }
                obj = GetParentObject(obj);
            }
            if (!String.IsNullOrEmpty(sb.ToString()))
            {
                // Drops exactly one character, which matches the length of the one-character
                // separator.
                sb.Remove(sb.Length - 1, 1); // remove the extra special character.
            }
            // Runs even when no labels were found, in which case the message is just "Click,".
            InvokeClicked(sb.ToString());
        }

        /// <summary>
        /// This method is an alternative to WPF's
        /// <see cref="VisualTreeHelper.GetParent"/> method, which also
        /// supports content elements. Keep in mind that for content elements,
        /// this method falls back to the logical tree of the element.
        /// </summary>
        /// <param name="child">The item to be processed.</param>
        /// <returns>The submitted item's parent, if available. Otherwise
        /// null.</returns>
        private static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            ContentElement contentElement = child as ContentElement;

            // Content elements have no place in the visual tree, so their parent comes from
            // content or logical relationships instead.
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            FrameworkElement frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            // Covers visuals with no logical parent, such as parts of a control template.
            return VisualTreeHelper.GetParent(child);
        }

        private void InvokeClicked(string data)
        {
            Core.Instance.DataRedistributor.SubmitData("Click," + data);
        }
    }
}
