/*
 * Code-behind for a search box user control that exposes dependency properties and commands for
 * the host to bind, and shows or hides two overlay grids: a search-history list and a settings
 * panel. A search runs through EnterPressedCommand, either on Return or on a click on a history
 * item. A left click on the parent window raises the bubbling FocusOutOmnibox event and then
 * FocusOutCommand. The first time the text box gets focus, the control hooks the window's
 * mouse-down and Deactivated events, and both of them close the grids. Each command runs only when
 * it is set and its CanExecute returns true.
 */
using Alreto.Common.WPFEssentials.Helpers;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alreto.Revit.FamilyStudio
{
	/// <summary>
	/// Interaction logic for AlretoFamilyToolSearchBar.xaml
	/// </summary>
	public partial class AlretoFamilyToolSearchBar : UserControl
	{
		/// <summary>
		/// Each property here is a plain wrapper over its dependency property. WPF bindings and
		/// styles call GetValue and SetValue directly, so any logic added to these accessors would
		/// not run for bound values.
		/// </summary>
		public ICommand EnterPressedCommand
		{
			get { return (ICommand)GetValue(EnterPressedCommandProperty); }
			set { SetValue(EnterPressedCommandProperty, value); }
		}

		public ICommand ReturnToHomeCommand
		{
			get { return (ICommand)GetValue(ReturnToHomeCommandProperty); }
			set { SetValue(ReturnToHomeCommandProperty, value); }
		}

		public ICommand BrowseAllCommand
		{
			get { return (ICommand)GetValue(BrowseAllCommandProperty); }
			set { SetValue(BrowseAllCommandProperty, value); }
		}

		public int ToolTipDelay
		{
			get { return (int)GetValue(ToolTipDelayProperty); }
			set { SetValue(ToolTipDelayProperty, value); }
		}

		public ICommand FocusOutCommand
		{
			get { return (ICommand)GetValue(FocusOutCommandProperty); }
			set { SetValue(FocusOutCommandProperty, value); }
		}

		// Using a RoutedEvent
		public event FocusOutOmniboxRoutedEventHandler FocusOutOmnibox
		{
			add { AddHandler(FocusOutOmniboxEvent, value); }
			remove { RemoveHandler(FocusOutOmniboxEvent, value); }
		}

		public double OmniboxHeight
		{
			get { return (double)GetValue(OmniboxHeightProperty); }
			set { SetValue(OmniboxHeightProperty, value); }
		}

		public string HintTextValue
		{
			get { return (string)GetValue(HintTextValueProperty); }
			set { SetValue(HintTextValueProperty, value); }
		}

		/// <summary>
		/// The default is Collapsed, so the element stays hidden until the host sets another value.
		/// </summary>
		private static readonly DependencyProperty HomeButtonVisibilityProperty =
				DependencyProperty.Register(nameof(HomeButtonVisibility), typeof(Visibility), typeof(AlretoFamilyToolSearchBar),
				new PropertyMetadata(Visibility.Collapsed));

		public Visibility HomeButtonVisibility
		{
			get { return (Visibility)GetValue(HomeButtonVisibilityProperty); }
			set { SetValue(HomeButtonVisibilityProperty, value); }
		}

		public bool ShowFilter
		{
			get { return (bool)GetValue(ShowFilterProperty); }
			set { SetValue(ShowFilterProperty, value); }
		}

		public object FilterContent
		{
			get { return GetValue(FilterContentProperty); }
			set { SetValue(FilterContentProperty, value); }
		}

		public IList<string> SearchResult
		{
			get { return (IList<string>)GetValue(SearchResultProperty); }
			set { SetValue(SearchResultProperty, value); }
		}

		public string SearchString
		{
			get { return (string)GetValue(SearchStringProperty); }
			set { SetValue(SearchStringProperty, value); }
		}


		public ToolTip TextBoxTooltip
		{
			get { return (ToolTip)GetValue(TextBoxTooltipProperty); }
			set { SetValue(TextBoxTooltipProperty, value); }
		}

		public ToolTip SearchFilterTooltip
		{
			get { return (ToolTip)GetValue(SearchFilterTooltipProperty); }
			set { SetValue(SearchFilterTooltipProperty, value); }
		}


		public static readonly DependencyProperty EnterPressedCommandProperty =
				DependencyProperty.Register(nameof(EnterPressedCommand), typeof(ICommand), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(null));

		/// <summary>
		/// A delay of 0 is the default unless the host overrides it.
		/// </summary>
		public static readonly DependencyProperty ToolTipDelayProperty =
				DependencyProperty.Register(nameof(ToolTipDelay), typeof(int), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(0));

		public static readonly DependencyProperty FocusOutCommandProperty =
				DependencyProperty.Register(nameof(FocusOutCommand), typeof(ICommand), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(null));

		public static readonly DependencyProperty ReturnToHomeCommandProperty =
				DependencyProperty.Register(nameof(ReturnToHomeCommand), typeof(ICommand), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(null));

		public static readonly DependencyProperty BrowseAllCommandProperty =
				DependencyProperty.Register(nameof(BrowseAllCommand), typeof(ICommand), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(null));

		/// <summary>
		/// Bubble routing means handlers on the control's ancestors also receive the event after
		/// the control raises it.
		/// </summary>
		public static readonly RoutedEvent FocusOutOmniboxEvent = EventManager.RegisterRoutedEvent(
				"FocusOutOmnibox", RoutingStrategy.Bubble, typeof(FocusOutOmniboxRoutedEventHandler), typeof(AlretoFamilyToolSearchBar));

		/// <summary>
		/// The height defaults to 40.0 device-independent units.
		/// </summary>
		public static readonly DependencyProperty OmniboxHeightProperty =
				DependencyProperty.Register(nameof(OmniboxHeight), typeof(double), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(40.0));

		public  static readonly DependencyProperty HintTextValueProperty =
				DependencyProperty.Register(nameof(HintTextValue), typeof(string), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata("Search"));

		public static readonly DependencyProperty ShowFilterProperty =
				DependencyProperty.Register(nameof(ShowFilter), typeof(bool), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(false));

		public static readonly DependencyProperty FilterContentProperty =
				DependencyProperty.Register(nameof(FilterContent), typeof(object), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(null));

		/// <summary>
		/// The default value is a single List instance held in the metadata, so every control that
		/// never assigns its own list would share it.
		/// </summary>
		public static readonly DependencyProperty SearchResultProperty =
				DependencyProperty.Register("SearchResult", typeof(IList<string>), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(
				new List<string>()));

		/// <summary>
		/// There is no change callback, so setting SearchString does nothing in this class beyond
		/// storing the value.
		/// </summary>
		public static readonly DependencyProperty SearchStringProperty =
				DependencyProperty.Register(nameof(SearchString), 
				typeof(string), 
				typeof(AlretoFamilyToolSearchBar), 
				new PropertyMetadata(string.Empty,null));

		public static readonly DependencyProperty TextBoxTooltipProperty =
				DependencyProperty.Register(nameof(TextBoxTooltip), typeof(ToolTip), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(null));

		public static readonly DependencyProperty SearchFilterTooltipProperty =
				DependencyProperty.Register(nameof(SearchFilterTooltip), typeof(ToolTip), typeof(AlretoFamilyToolSearchBar), new PropertyMetadata(null));


		public AlretoFamilyToolSearchBar( )
		{
			this.InitializeComponent();
			// Gives each control its own collection in place of the shared metadata default.
			SearchResult = new ObservableCollection<string>();
			this.previousResultsGrid.Visibility = Visibility.Hidden;
			this.settingGrid.Visibility = Visibility.Hidden;
			// BeginInvoke returns before the focus delegate runs, so the GotFocus handler is
			// attached again by the time the queued focus call takes effect.
			this.searchTxtBox.GotFocus -= this.TextBox_GotFocus;
			Action setFocus = () => this.searchTxtBox.Focus();
			this.Dispatcher.BeginInvoke( setFocus, System.Windows.Threading.DispatcherPriority.Send );
			this.searchTxtBox.GotFocus += this.TextBox_GotFocus;
		}

		protected virtual void RaiseFocusOutEvent( )
		{
			// The event carries SearchString. In this class SearchString is set only on Return or
			// on a history-item click, so it can differ from the text currently in the box.
			FocusOutOmniboxRoutedEventArgs newEventArgs = new FocusOutOmniboxRoutedEventArgs( SearchString );
			newEventArgs.RoutedEvent = AlretoFamilyToolSearchBar.FocusOutOmniboxEvent;
			newEventArgs.Source = this;
			RaiseEvent( newEventArgs );
		}

		/// <summary>
		/// This flag makes TextBox_GotFocus attach the window handlers only once.
		/// </summary>
		private bool firstTime = true;

		/// <summary>
		/// Handles a left click anywhere on the parent window, which TextBox_GotFocus wires up.
		/// </summary>
		private void AlretoFamilyToolSearchBar_MouseLeftButtonDownElseWhere( object sender, MouseButtonEventArgs e )
		{
			// Moving focus to the icon takes it away from the text box before the event and
			// command run.
			this.searchIcon.Focus();
			RaiseFocusOutEvent();
			// The command gets the live text box text, not SearchString.
			if ( FocusOutCommand != null && FocusOutCommand.CanExecute( searchTxtBox.Text ) )
			{
				FocusOutCommand?.Execute( this.searchTxtBox.Text );
			}
			settingGrid.Visibility = Visibility.Hidden;
			previousResultsGrid.Visibility = Visibility.Hidden;
		}

		private void TuningButtonClick( object sender, RoutedEventArgs e )
		{
			previousResultsGrid.Visibility = Visibility.Hidden;
			// Toggles between Visible and Collapsed. A grid left Hidden by another handler is not
			// Visible, so the next click shows it.
			settingGrid.Visibility = settingGrid.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}

		/// <summary>
		/// Closes both grids before it asks the host to return home.
		/// </summary>
		private void HomeSearchButtonClick( object sender, RoutedEventArgs e )
		{
			previousResultsGrid.Visibility = Visibility.Hidden;
			settingGrid.Visibility = Visibility.Hidden;
			if ( ReturnToHomeCommand != null && ReturnToHomeCommand.CanExecute( null ) )
			{
				ReturnToHomeCommand.Execute( null );
			}
		}

		/// <summary>
		/// Besides showing history, this handler attaches the window-level handlers on first focus.
		/// </summary>
		private void TextBox_GotFocus( object sender, RoutedEventArgs e )
		{
			// The designer has no real window to hook, so the handler does nothing in design mode.
			if ( System.ComponentModel.DesignerProperties.GetIsInDesignMode( this ) )
				return;
			if ( firstTime )
			{
				Window parent = XDependencyObject.FindParentThatInheritsType<Window>( this );
				if ( parent != null )
				{
					parent.MouseLeftButtonDown += AlretoFamilyToolSearchBar_MouseLeftButtonDownElseWhere;
					parent.Deactivated += this.Parent_Deactivated;
				}
				// The flag is cleared even when no parent Window is found, so the hookup is never
				// tried again.
				firstTime = false;
			}
			var list = this.SearchResult;
			// History opens only if at least one entry exists. A null or empty list leaves the
			// grid as it is.
			if ( list != null && list.Count > 0 )
			{
				previousResultsGrid.Visibility = Visibility.Visible;
			}
			settingGrid.Visibility = Visibility.Hidden;
		}

		private void Parent_Deactivated( object sender, EventArgs e )
		{
			// Hiding is queued on the dispatcher, so it happens after the Deactivated handler has
			// returned.
			this.Dispatcher.BeginInvoke( new Action( () => { settingGrid.Visibility = Visibility.Hidden; previousResultsGrid.Visibility = Visibility.Hidden; } ) );
		}

		private void TextBox_LostFocus( object sender, RoutedEventArgs e )
		{
		}

		/// <summary>
		/// Attached to each history ListBoxItem. The sender cast assumes that element type.
		/// </summary>
		private void FrameworkElement_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			ListBoxItem item = ( ListBoxItem )sender;
			// The item's content becomes SearchString, and the command then receives whatever the
			// text box holds.
			this.SearchString = item.Content.ToString();
			if ( EnterPressedCommand != null && EnterPressedCommand.CanExecute( searchTxtBox.Text ) )
			{
				EnterPressedCommand.Execute( this.searchTxtBox.Text );
			}
			previousResultsGrid.Visibility = Visibility.Hidden;
		}

		private void TextBox_KeyDown( object sender, KeyEventArgs e )
		{
			// Keys other than Return fall through, so normal typing is untouched.
			if ( e.Key != System.Windows.Input.Key.Return ) return;
			this.SearchString = this.searchTxtBox.Text;
			if ( EnterPressedCommand != null && EnterPressedCommand.CanExecute( searchTxtBox.Text ) )
			{
				EnterPressedCommand.Execute( this.searchTxtBox.Text );
			}
			previousResultsGrid.Visibility = Visibility.Hidden;
			settingGrid.Visibility = Visibility.Hidden;
		}


		private void UserControl_KeyDown( object sender, KeyEventArgs e )
		{
			if ( e.Key == Key.Escape )
			{
				previousResultsGrid.Visibility = Visibility.Hidden;
				settingGrid.Visibility = Visibility.Hidden;
			}
			// HasFlag checks only the Control bit. For example, Ctrl+Shift+F also matches, because
			// Modifiers is Control|Shift, and that value contains Control.
			if ( e.Key == Key.F && Keyboard.Modifiers.HasFlag( ModifierKeys.Control ) )
			{
				FocusAndSelectAll();
				// History opens only when it has entries. Unlike the text box handlers, this check
				// does not test SearchResult for null.
				if ( SearchResult.Count > 0 )
				{
					previousResultsGrid.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// This method is public so the host can put the cursor in the box with all existing text
		/// selected.
		/// </summary>
		public void FocusAndSelectAll()
		{
			this.searchTxtBox.Focus();
			this.searchTxtBox.SelectAll();
		}

		private void searchTxtBox_TextChanged( object sender, TextChangedEventArgs e )
		{
			if ( ( TextBox )sender == null || SearchResult == null )
				return;
			// IsFocused here is the user control's own focus state, not the text box's.
			if ( SearchResult.Count > 0 && this.IsFocused )
			{
				previousResultsGrid.Visibility = Visibility.Visible;
			}
		}

		private void ClearSearchHistory_Click( object sender, RoutedEventArgs e )
		{
			// Clears the bound list in place, so a collection supplied by the host is emptied too.
			this.SearchResult.Clear();
			this.previousResultsGrid.Visibility = Visibility.Hidden;
			// Focus returns to the box. The GotFocus handler then finds the list empty and keeps
			// the history hidden.
			this.searchTxtBox.Focus();
		}

		private void searchTxtBox_MouseDown( object sender, MouseButtonEventArgs e )
		{
			// Only the left button pressed opens the history.
			if ( e.LeftButton != MouseButtonState.Pressed )
				return;
			if ( SearchResult.Count > 0 )
			{
				previousResultsGrid.Visibility = Visibility.Visible;
			}
		}

		private void filterSearchButton_Click( object sender, RoutedEventArgs e )
		{
		}

		private void BrowseAllButtonClick( object sender, RoutedEventArgs e )
		{
			previousResultsGrid.Visibility = Visibility.Hidden;
			settingGrid.Visibility = Visibility.Hidden;
			if ( BrowseAllCommand != null && BrowseAllCommand.CanExecute( null ) )
			{
				BrowseAllCommand.Execute( null );
			}
		}

		private void PopupBox_Opened( object sender, RoutedEventArgs e )
		{
			// Writes through Serilog's static Log, so the output goes wherever the application
			// configured that logger.
			Log.Information( "Pop up box opened" );
		}

		private void PopupBox_Closed( object sender, RoutedEventArgs e )
		{
			Log.Information( "Pop up box closed" );
		}

	}
}
