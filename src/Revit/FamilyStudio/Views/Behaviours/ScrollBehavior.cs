/*
 * Attached property that, when set true on a UIElement, takes over its mouse wheel and scrolls an
 * enclosing ScrollViewer instead. The change callback hooks or unhooks one static
 * PreviewMouseWheel handler. That handler gets a ScrollViewer from FindParentOfType, moves it two
 * lines per wheel event and marks the event handled.
 */
using Alreto.Common.WPFEssentials.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alreto.Revit.FamilyStudio.Views.Behaviours
{
    public static class ScrollBehavior
    {
        public static readonly DependencyProperty EnableMouseWheelScrollProperty =
            DependencyProperty.RegisterAttached("EnableMouseWheelScroll",
                typeof(bool), typeof(ScrollBehavior),
                new UIPropertyMetadata(false, OnEnableMouseWheelScrollChanged));

        public static bool GetEnableMouseWheelScroll(DependencyObject obj)
            => (bool)obj.GetValue(EnableMouseWheelScrollProperty);

        public static void SetEnableMouseWheelScroll(DependencyObject obj, bool value)
            => obj.SetValue(EnableMouseWheelScrollProperty, value);

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting true twice does not
        /// attach the handler twice; targets that are not UIElements are ignored.
        /// </summary>
        private static void OnEnableMouseWheelScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement uiElement)
            {
                return;
            }

            if (e.NewValue is not bool enabled)
            {
                return;
            }

            if (enabled)
            {
                uiElement.PreviewMouseWheel += Element_PreviewMouseWheel;
            }
            else if (enabled == false)
            {
                uiElement.PreviewMouseWheel -= Element_PreviewMouseWheel;
            }
        }

        private static void Element_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is not UIElement uiElement)
            {
                return;
            }

            ScrollViewer scrollViewer = uiElement.FindParentOfType<ScrollViewer>();
            if (scrollViewer == null)
            {
                return;
            }

            // Only the sign of Delta counts: a notch of 120 or 240 scrolls two lines either way,
            // and a Delta of 0 scrolls down.
            if (e.Delta > 0)
            {
                scrollViewer.LineUp();
                scrollViewer.LineUp();
            }
            else
            {
                scrollViewer.LineDown();
                scrollViewer.LineDown();
            }

            // Marking the preview event handled keeps the element under the mouse from scrolling
            // on the same wheel event.
            e.Handled = true;
        }
    }
}
