/*
 * Code-behind for a two-sided switch control that exposes its settings as dependency properties
 * that XAML can bind to. These cover a command, which side is pressed, the text, icon kind and
 * icon visibility of each side, one width shared by both buttons, and a tooltip. Each CLR property
 * wraps GetValue and SetValue on its registered field, so it reads back the registered default
 * until a value is set. Only ToolTipText adds a step in its setter. The constructor loads the
 * control's markup through InitializeComponent.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Alreto.Revit.FamilyStudio.Views.Controls
{
    public partial class OldStyleSwitchButton : UserControl
    {
        /// <summary>
        /// No default command is registered, so the value stays null until a binding or caller
        /// supplies one, and anything invoking it has to allow for null.
        /// </summary>
        public static readonly DependencyProperty SwitchConditionCommandProperty =
            DependencyProperty.Register(nameof(SwitchConditionCommand), 
                typeof(ICommand), typeof(OldStyleSwitchButton), new PropertyMetadata(default(ICommand)));
        /// <summary>
        /// Defaults to true, so a new control reports the left side as pressed until told
        /// otherwise.
        /// </summary>
        public static readonly DependencyProperty IsLeftButtonPressedProperty = DependencyProperty.Register(nameof(IsLeftButtonPressed), 
            typeof(bool), typeof(OldStyleSwitchButton), new PropertyMetadata(true));
        /// <summary>
        /// Both symbol visibility flags default to true, so the icons on both sides count as
        /// visible unless turned off.
        /// </summary>
        public static readonly DependencyProperty IsLeftButtonSymbolVisibleProperty = DependencyProperty.Register(nameof(IsLeftButtonSymbolVisible),
            typeof(bool), typeof(OldStyleSwitchButton), new PropertyMetadata(true));
        public static readonly DependencyProperty IsRightButtonSymbolVisibleProperty = DependencyProperty.Register(nameof(IsRightButtonSymbolVisible), 
            typeof(bool), typeof(OldStyleSwitchButton), new PropertyMetadata(true));
        /// <summary>
        /// Registered as int with a default of 160, and one value serves both buttons, so a
        /// fractional width cannot be stored here.
        /// </summary>
        public static readonly DependencyProperty EachButtonWidthProperty = DependencyProperty.Register(
            nameof(EachButtonWidth), typeof(int), typeof(OldStyleSwitchButton), new PropertyMetadata(160));
        /// <summary>
        /// The default captions are the placeholder strings "Left Text" and "Right Text", so an
        /// unset side reads back these strings rather than null.
        /// </summary>
        public static readonly DependencyProperty LeftButtonTextProperty = DependencyProperty.Register(nameof(LeftButtonText),
            typeof(string), typeof(OldStyleSwitchButton), new PropertyMetadata("Left Text"));
        public static readonly DependencyProperty RightButtonTextProperty = DependencyProperty.Register(nameof(RightButtonText),
            typeof(string), typeof(OldStyleSwitchButton), new PropertyMetadata("Right Text"));
        /// <summary>
        /// The default icons are given as numeric PackIconKind values cast to the enum, not as
        /// named members.
        /// </summary>
        public static readonly DependencyProperty LeftButtonSymbolKindProperty = DependencyProperty.Register(
            nameof(LeftButtonSymbolKind), typeof(PackIconKind), typeof(OldStyleSwitchButton), new PropertyMetadata((PackIconKind)3770));
        public static readonly DependencyProperty RightButtonSymbolKindProperty = DependencyProperty.Register(
            nameof(RightButtonSymbolKind), typeof(PackIconKind), typeof(OldStyleSwitchButton), new PropertyMetadata((PackIconKind)3466));

        /// <summary>
        /// Starts false, and the ToolTipText setter overwrites it whenever text is assigned through
        /// that property.
        /// </summary>
        public static readonly DependencyProperty ToolTipIsVisibleOnDisabledProperty = DependencyProperty.Register(nameof(ToolTipIsVisibleOnDisabled),
            typeof(bool), typeof(OldStyleSwitchButton), new PropertyMetadata(false));

        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(OldStyleSwitchButton), new PropertyMetadata(default(string)));

        public ICommand SwitchConditionCommand
        {
            get => (ICommand)GetValue(SwitchConditionCommandProperty);
            set => SetValue(SwitchConditionCommandProperty, value);
        }
        public bool IsLeftButtonPressed
        {
            get => (bool)GetValue(IsLeftButtonPressedProperty);
            set => SetValue(IsLeftButtonPressedProperty, value);
        }
        public bool IsLeftButtonSymbolVisible
        {
            get => (bool)GetValue(IsLeftButtonSymbolVisibleProperty);
            set => SetValue(IsLeftButtonSymbolVisibleProperty, value);
        }
        public bool IsRightButtonSymbolVisible
        {
            get => (bool)GetValue(IsRightButtonSymbolVisibleProperty);
            set => SetValue(IsRightButtonSymbolVisibleProperty, value);
        }
        public int EachButtonWidth
        {
            get => (int)GetValue(EachButtonWidthProperty);
            set => SetValue(EachButtonWidthProperty, value);
        }
        public string LeftButtonText
        {
            get => (string)GetValue(LeftButtonTextProperty);
            set => SetValue(LeftButtonTextProperty, value);
        }
        public string RightButtonText
        {
            get => (string)GetValue(RightButtonTextProperty);
            set => SetValue(RightButtonTextProperty, value);
        }
        public PackIconKind LeftButtonSymbolKind
        {
            get => (PackIconKind)GetValue(LeftButtonSymbolKindProperty);
            set => SetValue(LeftButtonSymbolKindProperty, value);
        }
        public PackIconKind RightButtonSymbolKind
        {
            get => (PackIconKind)GetValue(RightButtonSymbolKindProperty);
            set => SetValue(RightButtonSymbolKindProperty, value);
        }
        public bool ToolTipIsVisibleOnDisabled
        {
            get => (bool)GetValue(ToolTipIsVisibleOnDisabledProperty);
            set => SetValue(ToolTipIsVisibleOnDisabledProperty, value);
        }
        public string ToolTipText
        {
            get => (string)GetValue(ToolTipTextProperty);
            // Assigning through this property sets ToolTipIsVisibleOnDisabled to true for
            // non-empty text and to false for null or empty text, then stores the text. A value
            // stored with SetValue directly, as bindings and styles do, changes only the text.
            set
            {
                ToolTipIsVisibleOnDisabled = !string.IsNullOrEmpty(value);
                SetValue(ToolTipTextProperty, value);
            }
        }

        public OldStyleSwitchButton()
        {
            InitializeComponent();
        }

        private void AlretoOldStyleToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {

        }
    }
}
