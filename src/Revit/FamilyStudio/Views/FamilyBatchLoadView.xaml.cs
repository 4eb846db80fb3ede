using System.Windows.Controls;

namespace Alreto.Revit.FamilyStudio.Views
{
	/// <summary>
	/// Interaction logic for FamilyBatchLoadView.xaml
	/// </summary>
	public partial class FamilyBatchLoadView : UserControl
	{
		/// <summary>
		/// Loads the batch loading view from its XAML.
		/// </summary>
		public FamilyBatchLoadView()
		{
			InitializeComponent();
		}
	}
}
