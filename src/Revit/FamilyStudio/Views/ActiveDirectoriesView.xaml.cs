using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Alreto.Revit.FamilyStudio.Views
{
	/// <summary>
	/// Interaction logic for ActiveDirectoriesView.xaml
	/// </summary>
	public partial class ActiveDirectoriesView : UserControl
	{
		/// <summary>
		/// The power event subscription is tied to Loaded and Unloaded, so the static SystemEvents
		/// source does not hold the view after it leaves the tree.
		/// </summary>
		public ActiveDirectoriesView()
		{
			InitializeComponent();
			this.Loaded += ActiveDirectoriesView_Loaded;
			this.Unloaded += ActiveDirectoriesView_Unloaded;
		}

		/// <summary>
		/// A button press does not select its row, and the Update command works on the grid's
		/// selected row. Click runs before the button's command, so the pressed row is selected by then.
		/// </summary>
		private void UpdateButton_Click( object sender, RoutedEventArgs e )
		{
			DataGridRow.GetRowContainingElement( (FrameworkElement)sender ).IsSelected = true;
		}

		private void ActiveDirectoriesView_Unloaded( object sender, RoutedEventArgs e )
		{
			SystemEvents.PowerModeChanged -= this.SystemEvents_PowerModeChanged;
		}

		private void ActiveDirectoriesView_Loaded( object sender, RoutedEventArgs e )
		{
			SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;

		}

		/// <summary>
		/// Reacts only to resume from sleep, re-laying out the main view on its own dispatcher
		/// because SystemEvents may raise this event on another thread. Does nothing if the service
		/// has no view.
		/// </summary>
		private void SystemEvents_PowerModeChanged( object sender, PowerModeChangedEventArgs e )
		{
			if ( e.Mode != PowerModes.Resume )
				return;
			FamilyStudioView mainView = Host.Instance.GetService<FamilyStudioView>();
			mainView?.Dispatcher.Invoke( () => mainView.UpdateLayout() );
		}
	}
}
