using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace Alreto.Revit.FamilyStudio
{
    /// <summary>
    /// What Revit loads from the add-in's manifest: puts the button that opens Family Studio on the
    /// ribbon.
    /// </summary>
    public class FamilyStudioApplication : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            var panel = application.CreateRibbonPanel(PluginsInfo.PluginsInfo.AlretoFamilyStudioName);
            var buttonData = new PushButtonData(nameof(FamilyStudioCommand), "Family Studio",
                typeof(FamilyStudioCommand).Assembly.Location, typeof(FamilyStudioCommand).FullName)
            {
                ToolTip = PluginsInfo.PluginsInfo.AlretoFamilyStudioSlogan
            };
            var button = (PushButton)panel.AddItem(buttonData);

            try
            {
                SetIcon(button);
            }
            catch (Exception)
            {
                // The button works without its icon when the image can't be made.
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Only the button was started here; the window and the services end when the window
        /// closes (FamilyStudioView_Closing), which Revit's shutdown also brings about.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        private static void SetIcon(PushButton button)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(Properties.Resources.FamilyToolIcon);
            image.EndInit();
            button.LargeImage = image;
            button.Image = image;
        }
    }
}
