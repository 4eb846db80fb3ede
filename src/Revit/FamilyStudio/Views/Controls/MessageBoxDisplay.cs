
/*
 * Static helpers that show AlretoMessageBox through an argument list modelled on the standard WPF
 * MessageBox. When the Alreto arguments are left at their defaults, both entry points translate
 * MessageBoxButton and MessageBoxImage into the Alreto options and type. They then resolve the
 * title, build the window and apply focus, Yes/No labels and topmost behaviour through
 * SetMessageBoxArguments. ShowSync waits for the dialog and maps the chosen option back to a
 * MessageBoxResult, while ShowAsync returns the option itself. A separate converter turns a
 * MessageBoxType into a color string for XAML bindings.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace Alreto.Revit.FamilyStudio.Views.Controls
{
    /// <summary>
    /// Static entry points that mimic the WPF MessageBox API on top of AlretoMessageBox.
    /// </summary>
    public static class MessageBoxDisplay
    {
        /// <summary>
        /// Must equal the window's own sentinel so an unchanged title argument is recognised in
        /// both places.
        /// </summary>
        private const string Default = "Default";

        /// <summary>
        /// Blocking variant. Standard MessageBoxButton and MessageBoxImage values are honoured only
        /// while the Alreto-specific arguments are still at their defaults; an explicit
        /// non-default Alreto argument takes precedence.
        /// </summary>
        public static MessageBoxResult ShowSync(
            string message,
            string title = Default,
            MessageBoxButton messageBoxButton = MessageBoxButton.OKCancel,
            MessageBoxImage messageBoxImage = MessageBoxImage.None,
            MessageBoxResult messageBoxResult = MessageBoxResult.None,
            MessageBoxOptions messageBoxOptions = MessageBoxOptions.DefaultDesktopOnly,
            MessageBoxType messageBoxType = MessageBoxType.Information,
            AlretoMessageBoxOptions alretoMessageBoxOptions = AlretoMessageBoxOptions.OkCancel,
            int maxWindowHeight = 500)
        {
            // Fallback result, overwritten with the dialog's choice once the queued action has
            // run.
            var result = AlretoMessageBoxOptions.Ok;

            // The whole dialog is built and shown inside one action queued on the calling thread's
            // dispatcher, and the method waits for that action before mapping the result.
            var dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                // OKCancel doubles as the "not given" marker for messageBoxButton, so passing it
                // explicitly never overrides the options. For example, YesNo with default options
                // becomes YesNo, but YesNo with options Ok stays Ok.
                if (messageBoxButton != MessageBoxButton.OKCancel && alretoMessageBoxOptions == AlretoMessageBoxOptions.OkCancel)
                {
                    alretoMessageBoxOptions = MessageBoxButtonToOptionsConverter(messageBoxButton);
                }

                // Same rule for the image: Hand with the default Information type gives Error,
                // while an explicit Warning type is kept.
                if (messageBoxImage != MessageBoxImage.None && messageBoxType == MessageBoxType.Information)
                {
                    messageBoxType = MessageBoxImageToTypeConverter(messageBoxImage);
                }

                // Resolving the title here hands the window's constructor a concrete title, so its
                // own sentinel check finds nothing to replace.
                title = title == Default ? EnumDescriptionConverter(messageBoxType) : title;

                // Only this path accepts a maximum height; ShowAsync leaves the window at its
                // default of 500.
                var window = new AlretoMessageBox(message, title, messageBoxType, alretoMessageBoxOptions)
                {
                    MaxWindowHeight = maxWindowHeight
                };

                SetMessageBoxArguments(window, messageBoxResult, messageBoxButton, messageBoxOptions);
                var task = window.ShowDialogAsync();
                task.ConfigureAwait(true);
                // Blocks inside the queued action until the dialog task completes; ShowDialogAsync
                // catches its own failures and returns Close, so reading Result gives an option
                // instead of throwing for those.
                task.Wait();
                result = task.Result;
                task.Dispose();
            }));

            dispatcherOperation.Wait();
            dispatcherOperation.Priority = DispatcherPriority.ApplicationIdle;
            _cancellationToken = CancellationToken.None;
            // For example, a click that returned No becomes MessageBoxResult.No, and closing the
            // window without a button gives Close and therefore MessageBoxResult.None.
            return MessageBoxOptionsToResultConverter(result);
        }

        private static void SetMessageBoxArguments(AlretoMessageBox messageBox, MessageBoxResult messageBoxResult,
            MessageBoxButton messageBoxButton, MessageBoxOptions messageBoxOptions)
        {
            // The default button only sets focus: OK and Yes focus the primary button, Cancel and
            // No the secondary one, and None leaves focus as the template set it.
            switch (messageBoxResult)
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    messageBox.SetPrimaryFocus();
                    break;

                case MessageBoxResult.Cancel:
                case MessageBoxResult.No:
                    messageBox.SetSecondaryFocus();
                    break;
            }

            // Yes/No relabelling changes both caption and command parameter, so the secondary
            // button then reports No instead of its template parameter; OK leaves the template's
            // labels and parameters unchanged.
            if (messageBoxButton != MessageBoxButton.OKCancel)
            {
                if (messageBoxButton is MessageBoxButton.YesNoCancel or MessageBoxButton.YesNo)
                {
                    messageBox.PrimaryButtonText = Yes;
                    messageBox.PrimaryButton.CommandParameter = AlretoMessageBoxOptions.Yes;
                    messageBox.SecondaryButtonText = No;
                    messageBox.SecondaryButton.CommandParameter = AlretoMessageBoxOptions.No;
                }
            }

            // Only DefaultDesktopOnly and None keep the window topmost; any other flag, such as
            // RightAlign, clears it.
            if (messageBoxOptions != MessageBoxOptions.DefaultDesktopOnly && messageBoxOptions != MessageBoxOptions.None)
            {
                messageBox.Topmost = false;
            }
        }

        private static CancellationToken _cancellationToken;

        /// <summary>
        /// Asynchronous counterpart with the same argument translation, but it returns the raw
        /// option, e.g. Yes, Close or Ok, instead of a MessageBoxResult.
        /// </summary>
        public static async Task<AlretoMessageBoxOptions> ShowAsync(
          string message,
          string title = Default,
          MessageBoxButton messageBoxButton = MessageBoxButton.OKCancel,
          MessageBoxImage messageBoxImage = MessageBoxImage.None,
          MessageBoxResult messageBoxResult = MessageBoxResult.None,
          MessageBoxOptions messageBoxOptions = MessageBoxOptions.DefaultDesktopOnly,
          MessageBoxType messageBoxType = MessageBoxType.Information,
          AlretoMessageBoxOptions alretoMessageBoxOptions = AlretoMessageBoxOptions.OkCancel)
        {
            if (messageBoxButton != MessageBoxButton.OKCancel && alretoMessageBoxOptions == AlretoMessageBoxOptions.OkCancel)
            {
                alretoMessageBoxOptions = MessageBoxButtonToOptionsConverter(messageBoxButton);
            }

            if (messageBoxImage != MessageBoxImage.None && messageBoxType == MessageBoxType.Information)
            {
                messageBoxType = MessageBoxImageToTypeConverter(messageBoxImage);
            }

            title = title == Default ? EnumDescriptionConverter(messageBoxType) : title;

            var window = new AlretoMessageBox(message, title, messageBoxType, alretoMessageBoxOptions);
            SetMessageBoxArguments(window, messageBoxResult, messageBoxButton, messageBoxOptions);
            return await window.ShowDialogAsync();
        }

        private const string Yes = "Yes";
        private const string No = "No";

        /// <summary>
        /// MessageBoxImage has aliased members, so Information, Warning, Error and Stop share
        /// values with Asterisk, Exclamation and Hand and map the same way; None and anything else
        /// fall back to Information.
        /// </summary>
        private static MessageBoxType MessageBoxImageToTypeConverter(MessageBoxImage value)
        {
            return value switch
            {
                MessageBoxImage.Asterisk => MessageBoxType.Information,
                MessageBoxImage.Exclamation => MessageBoxType.Warning,
                MessageBoxImage.Hand => MessageBoxType.Error,
                MessageBoxImage.Question => MessageBoxType.Confirmation,
                _ => MessageBoxType.Information,
            };
        }

        /// <summary>
        /// Primary reads as Yes and Secondary as Cancel, while combined options such as OkCancel or
        /// YesNo reach the default branch and read as OK.
        /// </summary>
        private static MessageBoxResult MessageBoxOptionsToResultConverter(AlretoMessageBoxOptions value)
        {
            return value switch
            {
                AlretoMessageBoxOptions.Cancel => MessageBoxResult.Cancel,
                AlretoMessageBoxOptions.Close => MessageBoxResult.None,
                AlretoMessageBoxOptions.Empty => MessageBoxResult.None,
                AlretoMessageBoxOptions.No => MessageBoxResult.No,
                AlretoMessageBoxOptions.Ok => MessageBoxResult.OK,
                AlretoMessageBoxOptions.Primary => MessageBoxResult.Yes,
                AlretoMessageBoxOptions.Secondary => MessageBoxResult.Cancel,
                AlretoMessageBoxOptions.Yes => MessageBoxResult.Yes,
                _ => MessageBoxResult.OK,
            };
        }

        /// <summary>
        /// Any unlisted button value maps to Ok.
        /// </summary>
        private static AlretoMessageBoxOptions MessageBoxButtonToOptionsConverter(MessageBoxButton value)
        {
            return value switch
            {
                MessageBoxButton.OK => AlretoMessageBoxOptions.Ok,
                MessageBoxButton.OKCancel => AlretoMessageBoxOptions.OkCancel,
                MessageBoxButton.YesNo => AlretoMessageBoxOptions.YesNo,
                MessageBoxButton.YesNoCancel => AlretoMessageBoxOptions.YesNoCancel,
                _ => AlretoMessageBoxOptions.Ok,
            };
        }

        /// <summary>
        /// Returns the member's Description attribute text when present and its name otherwise;
        /// null gives an empty string.
        /// </summary>
        public static string EnumDescriptionConverter(Enum value)
        {
            if (value is not { } enumValue)
            {
                return string.Empty;
            }

            // A value that is not a single named member, such as a flags combination whose
            // ToString lists several names, finds no field and falls back to ToString.
            var fieldInfo = enumValue.GetType().GetField(enumValue.ToString());
            if (fieldInfo is null)
            {
                return enumValue.ToString();
            }

            var attribute = System.Attribute.GetCustomAttribute(fieldInfo,
                            typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute;

            return attribute is null ? enumValue.ToString() : attribute.Description;
        }
    }

    /// <summary>
    /// Produces a background color string for each MessageBoxType; a value that is not a
    /// MessageBoxType gets a transparent brush, and an unlisted type gets null.
    /// </summary>
    public class StatusToBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not MessageBoxType type)
            {
                return Brushes.Transparent;
            }

            return type switch
            {
                MessageBoxType.Information => "#3374ba",
                MessageBoxType.Confirmation => "#3374ba",
                MessageBoxType.Success => "#FF8BC34A",
                MessageBoxType.Warning => "#FFFFC107",
                MessageBoxType.Error => "#FFF44336",
                _ => null
            };
        }

        /// <summary>
        /// Inverse lookup by exact string. Information and Confirmation share a color, so that
        /// color always converts back as Information, and any unknown string also gives
        /// Information.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => (value as string) switch
            {
                "#3374ba" => MessageBoxType.Information,
                "#FF8BC34A" => MessageBoxType.Success,
                "#FFFFC107" => MessageBoxType.Warning,
                "#FFF44336" => MessageBoxType.Error,
                _ => MessageBoxType.Information
            };
    }
}
