/*
 * Shows a draggable window that binds to itself and displays licence details that the caller sets
 * through its properties. On every render it works out whether the licence is an organisation
 * licence. It then places three text blocks and the dismiss button at fixed fractions of the
 * image's current size, so they stay aligned over the image at any scale. A left-button press
 * drags the window, and the button closes it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System;

namespace Alreto.Revit.FamilyStudio.Views
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        /// <summary>
        /// Индикатор, является ли запуск первым.
        /// </summary>
        public bool FirstTime { get; set; }

        /// <summary>
        /// This is recomputed in OnRender from LicenseType, so a value set by the caller is
        /// overwritten whenever LicenseType is non-empty.
        /// </summary>
        public bool OrganizationLicense { get; set; }

        public string LicenseType { get; set; }

        public string LicensedTo { get; set; }

        public string ExpirationDate { get; set; }

        public string MaintenanceDate { get; set; }

        public SplashWindow()
        {
            InitializeComponent();
            // The properties raise no change notifications, so XAML bindings see their values only
            // when they are first evaluated. OnRender copies the text into the blocks directly on
            // each render.
            this.DataContext = this;           
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // The match ignores case and accepts both spellings; for example, "Organisation
            // Annual" gives true. An empty or null LicenseType leaves the flag as it was.
            if (!string.IsNullOrEmpty(LicenseType))
            {
                OrganizationLicense = LicenseType.ToLower().Contains("organization")
                    || LicenseType.ToLower().Contains("organisation");
            }

            // Both sizes are 0 before the image is laid out, which puts every margin below at zero
            // until a later render.
            double height = image.ActualHeight;
            double width = image.ActualWidth;

            // Обновление текста в TextBlock элементах
            licensedToTextBlock.Text = LicensedTo;
            licenseTypeTextBlock.Text = LicenseType;
            maintenanceDateTextBlock.Text = MaintenanceDate;

            // Example: with an image 600 wide and 400 high, the margin is left 0.658*600 = 394.8
            // and top 0.5759*400 = 230.36.
            licenseTypeTextBlock.Margin = new Thickness(licenseTypeTextBlock_Margin_X_Percent * width,
                                                        licenseTypeTextBlock_Margin_Y_Percent * height,
                                                        0, 0);
            licensedToTextBlock.Margin = new Thickness(licensedToTextBlock_Margin_X_Percent * width,
                                                       licensedToTextBlock_Margin_Y_Percent * height,
                                                       0, 0);
            maintenanceDateTextBlock.Margin = new Thickness(maintenanceDateTextBlock_Margin_X_Percent * width,
                                                            maintenanceDateTextBlock_Margin_Y_Percent * height,
                                                            0, 0);
            dismissButton.Margin = new Thickness(dismissButton_Margin_X_Percent * width,
                                                 dismissButton_Margin_Y_Percent * height,
                                                 0, 0);
        }

        // Приватные поля для хранения процентных значений маржинов
        private const double licenseTypeTextBlock_Margin_X_Percent = 0.658;
        /// <summary>
        /// Each constant is a fraction of the image's actual width (X) or height (Y), used as a
        /// left or top margin in OnRender.
        /// </summary>
        private const double licenseTypeTextBlock_Margin_Y_Percent = 0.5759;
        private const double licensedToTextBlock_Margin_X_Percent = 0.65;
        private const double licensedToTextBlock_Margin_Y_Percent = 0.606;
        private const double maintenanceDateTextBlock_Margin_X_Percent = 0.828;
        private const double maintenanceDateTextBlock_Margin_Y_Percent = 0.6369;
        private const double dismissButton_Margin_X_Percent = 0.83;
        private const double dismissButton_Margin_Y_Percent = 0.85;

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so it is called only for that button.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
