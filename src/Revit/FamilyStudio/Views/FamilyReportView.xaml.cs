using System.Windows.Controls;

namespace Alreto.Revit.FamilyStudio.Views
{
	/// <summary>
	/// Interaction logic for FamilyReportView.xaml
	/// </summary>
	public partial class FamilyReportView : UserControl
	{

		/// <summary>
		/// Loads the report view from its XAML.
		/// </summary>
		public FamilyReportView()
		{
			InitializeComponent();
		}
	}
}
