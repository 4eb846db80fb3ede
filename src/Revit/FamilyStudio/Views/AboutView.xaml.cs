using System.Windows.Controls;

namespace Alreto.Revit.FamilyStudio.Views
{
	/// <summary>
	/// Interaction logic for AboutView.xaml
	/// </summary>
	public partial class AboutView : UserControl
	{
		/// <summary>
		/// Loads the about page from its XAML.
		/// </summary>
		public AboutView()
		{
			InitializeComponent();
		}
	}
}
