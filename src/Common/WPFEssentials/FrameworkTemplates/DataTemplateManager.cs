using System.Windows;

namespace Alreto.Common.WPFEssentials.FrameworkTemplates
{
    /// <summary>
    /// Builds the data template that shows a view model through its view. The template's key is
    /// derived from the view model type, so a window's resources pick the view by content type.
    /// </summary>
    public class DataTemplateManager
    {
        public DataTemplate CreateDataTemplate<TViewModel, TView>()
        {
            return new DataTemplate(typeof(TViewModel))
            {
                VisualTree = new FrameworkElementFactory(typeof(TView))
            };
        }
    }
}
