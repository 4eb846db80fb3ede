/*
 * Attached to an AlretoFamilyToolSearchBar, this behavior forwards the bar's FocusOutOmnibox event
 * to a bindable FocusOutCommand and passes the event's SearchClause as the command parameter. The
 * handler is subscribed in OnAttached and unsubscribed in OnDetaching, so the bar does not keep
 * calling a detached behavior.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Alreto.Revit.FamilyStudio.Behaviors
{
    public class FocusOutBehavior : Behavior<AlretoFamilyToolSearchBar>
    {
        /// <summary>
        /// Registered with a null default, so focus-out does nothing until a command is bound.
        /// </summary>
        public static readonly DependencyProperty FocusOutCommandProperty =
            DependencyProperty.Register("FocusOutCommand", typeof(ICommand), typeof(FocusOutBehavior), new PropertyMetadata(null));

        public ICommand FocusOutCommand
        {
            get => (ICommand)GetValue(FocusOutCommandProperty);
            set => SetValue(FocusOutCommandProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.FocusOutOmnibox += AssociatedObject_FocusOutOmnibox;
        }

        private void AssociatedObject_FocusOutOmnibox(object sender, FocusOutOmniboxRoutedEventArgs e)
        {
            if (FocusOutCommand == null) return;

            // The command runs only when CanExecute accepts the same SearchClause that Execute
            // will receive.
            if (FocusOutCommand.CanExecute(e.SearchClause))
                FocusOutCommand.Execute(e.SearchClause);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.FocusOutOmnibox -= AssociatedObject_FocusOutOmnibox;
        }
    }
}
