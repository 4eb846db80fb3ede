/*
 * Code-behind for a tag editor. A text box adds tags, each tag button removes its own tag, and a
 * clear button empties the list, all acting on the bindable Tags collection. Each change ends by
 * assigning a fresh ObservableCollection to Tags and then calling RunTagChangedCommand, so the
 * dependency property reports a new value and the bound command can react. Tags may start null:
 * adding creates a collection, while removing returns early when the list is null or empty.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Alreto.Revit.FamilyStudio.Views.Controls
{
    public partial class TagControl : UserControl
    {
        /// <summary>
        /// The default is null, not an empty collection, so every handler either checks for null or
        /// replaces the value before using it.
        /// </summary>
        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register(nameof(Tags),
            typeof(ObservableCollection<string>), typeof(TagControl),
            new PropertyMetadata(default(ObservableCollection<string>)));
        public static readonly DependencyProperty TagChangedCommandProperty =
            DependencyProperty.Register(nameof(TagChangedCommand), 
                typeof(ICommand), typeof(TagControl), new PropertyMetadata(default(ICommand)));
        public static readonly DependencyProperty TagChangedCommandParameterProperty =
            DependencyProperty.Register(nameof(TagChangedCommandParameter), 
                typeof(object), typeof(TagControl), new PropertyMetadata(default(object)));

        public ObservableCollection<string> Tags
        {
            get => (ObservableCollection<string>)GetValue(TagsProperty);
            set => SetValue(TagsProperty, value);
        }
        public ICommand TagChangedCommand
        {
            get => (ICommand)GetValue(TagChangedCommandProperty);
            set => SetValue(TagChangedCommandProperty, value);
        }
        public object TagChangedCommandParameter
        {
            get => GetValue(TagChangedCommandParameterProperty);
            set => SetValue(TagChangedCommandParameterProperty, value);
        }

        public TagControl()
        {
            InitializeComponent();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddToTags();
        }

        private void TagButton_Click(object sender, RoutedEventArgs e)
        {
            if (Tags == null || Tags.Count == 0)
            {
                return;
            }

            // The clicked button's Content is taken as the tag text, and the cast throws if
            // Content holds anything other than a string or null. Remove drops the first equal
            // entry and does nothing if none matches.
            string selectedTagName = (string)((Button)sender).Content;
            Tags.Remove(selectedTagName);
            // Assigning a new instance rather than the edited one makes the dependency property
            // see a changed value, so bindings on Tags are notified even if they do not watch
            // collection changes.
            Tags = new ObservableCollection<string>(Tags);
            RunTagChangedCommand();
        }

        private void AddToTags()
        {
            if (Tags == null)
            {
                Tags = new ObservableCollection<string>();
            }

            // Blank or whitespace-only input is ignored, text is not trimmed, and duplicates are
            // matched case-sensitively. With "Door" present, "Door" is skipped but "door" or "
            // Door" is added.
            if (!string.IsNullOrWhiteSpace(TagNameTextBox.Text) && !Tags.Contains(TagNameTextBox.Text))
            {
                Tags.Add(TagNameTextBox.Text);
            }

            // This runs even when nothing was added, so pressing Enter on an empty box still
            // reissues the collection and runs the command.
            Tags = new ObservableCollection<string>(Tags);
            RunTagChangedCommand();

            TagNameTextBox.Clear();
        }

        private void TagNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return adds a tag, and other keys reach the text box as usual.
            if (e.Key != Key.Return)
            {
                return;
            }

            AddToTags();
        }

        /// <summary>
        /// The command executes only when one is set and its CanExecute, asked with the current
        /// Tags, returns true; Execute itself receives TagChangedCommandParameter.
        /// </summary>
        private void RunTagChangedCommand()
        {
            if (TagChangedCommand != null && TagChangedCommand.CanExecute(Tags))
            {
                TagChangedCommand?.Execute(TagChangedCommandParameter);
            }
        }

        private void ClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the list by replacing the instance, then runs TagChangedCommand as adding and
            // removing a tag do.
            Tags = new ObservableCollection<string>();
            RunTagChangedCommand();
        }
    }
}
