using System.Windows.Controls;

namespace Alreto.Revit.FamilyStudio.Views
{
	/// <summary>
	/// Interaction logic for BrowseDBView.xaml
	/// </summary>
	public partial class BrowseDBView : UserControl
	{
		/// <summary>
		/// Loads the database browser from its XAML.
		/// </summary>
		public BrowseDBView()
		{
			InitializeComponent();
		}
	}
}
