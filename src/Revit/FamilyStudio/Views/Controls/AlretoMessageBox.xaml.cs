/*
 * A modal WPF message box window whose captions, text, title and button states live in dependency
 * properties that its XAML binds to. The constructor fills those properties, replaces the
 * "Default" title sentinel with the type's description and works out which of the primary and
 * secondary buttons are enabled from the chosen options. ShowDialogAsync creates a
 * TaskCompletionSource and then blocks in ShowDialog. Whichever completes that source first
 * decides the returned option: a button command, the window closing, or cancellation. Focus and
 * button labels can be changed between construction and showing.
 */
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.Extendables;

using Microsoft.Extensions.DependencyInjection;

using Serilog;

using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Alreto.Revit.FamilyStudio.Views.Controls
{
    public sealed partial class AlretoMessageBox
    {
        /// <summary>
        /// Resolved from the host container once when the window is built; the property below looks
        /// it up again only while this is still null.
        /// </summary>
        private IDispatcherService _dispatcherService = Host.Instance.GetService<IDispatcherService>();

        /// <summary>
        /// Lazy retry, so a null lookup at construction time does not stay null for good.
        /// </summary>
        private IDispatcherService DispatcherService => _dispatcherService ??= Host.Instance.GetService<IDispatcherService>();

        #region Static Part

        /// <summary>
        /// These registered dependency properties back every public property in the Properties
        /// region so the XAML can bind to them; the metadata values are the defaults a fresh window
        /// starts with, e.g. captions OK, Cancel and Close and a maximum height of 500.
        /// </summary>
        public static readonly DependencyProperty ShowTitleProperty =
            DependencyProperty.Register("ShowTitle", typeof(bool), typeof(AlretoMessageBox), new PropertyMetadata(true));

        public static readonly DependencyProperty PrimaryButtonTextProperty =
            DependencyProperty.Register("PrimaryButtonText", typeof(string), typeof(AlretoMessageBox), new PropertyMetadata("OK"));

        public static readonly DependencyProperty SecondaryButtonTextProperty =
            DependencyProperty.Register("SecondaryButtonText", typeof(string), typeof(AlretoMessageBox), new PropertyMetadata("Cancel"));

        public static readonly DependencyProperty CloseButtonTextProperty =
            DependencyProperty.Register("CloseButtonText", typeof(string), typeof(AlretoMessageBox), new PropertyMetadata("Close"));

        /// <summary>
        /// Both enable flags start false and are switched on only by ButtonVisibility, so options
        /// that never pass through it leave neither button enabled.
        /// </summary>
        public static readonly DependencyProperty IsPrimaryButtonEnabledProperty =
            DependencyProperty.Register("IsPrimaryButtonEnabled", typeof(bool), typeof(AlretoMessageBox), new PropertyMetadata(false));

        public static readonly DependencyProperty MaxWindowHeightProperty =
            DependencyProperty.Register("MaxWindowHeight", typeof(int), typeof(AlretoMessageBox), new PropertyMetadata(500));

        public static readonly DependencyProperty IsSecondaryButtonEnabledProperty =
            DependencyProperty.Register("IsSecondaryButtonEnabled", typeof(bool), typeof(AlretoMessageBox), new PropertyMetadata(false));

        public static readonly DependencyProperty IsContactUsEnabledProperty =
            DependencyProperty.Register("IsContactUsEnabled", typeof(bool), typeof(AlretoMessageBox), new PropertyMetadata(false));

        /// <summary>
        /// Text and title start null; the constructor always sets both.
        /// </summary>
        public static readonly DependencyProperty TextContentProperty =
            DependencyProperty.Register("TextContent", typeof(string), typeof(AlretoMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleContentProperty =
            DependencyProperty.Register("TitleContent", typeof(string), typeof(AlretoMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty MessageBoxWindowTypeProperty =
            DependencyProperty.Register("MessageBoxWindowType", typeof(MessageBoxType), typeof(AlretoMessageBox), new PropertyMetadata(MessageBoxType.Information));

        /// <summary>
        /// The OkCancel default matches the constructor's default argument.
        /// </summary>
        public static readonly DependencyProperty AlretoMessageBoxOptionsProperty =
            DependencyProperty.Register("AlretoMessageBoxOptions", typeof(AlretoMessageBoxOptions), typeof(AlretoMessageBox), new PropertyMetadata(AlretoMessageBoxOptions.OkCancel));

        #endregion Static Part

        #region Constructor

        /// <summary>
        /// The title parameter uses the "Default" sentinel rather than null to mean "derive it from
        /// the type"; any other string, including an empty one, is shown as given.
        /// </summary>
        public AlretoMessageBox(string message =
                 DefaultTextContent,
                 string title = Default,
                 MessageBoxType messageBoxWindowType = MessageBoxType.Information,
                 AlretoMessageBoxOptions alretoMessageBoxOptions = AlretoMessageBoxOptions.OkCancel)
        {
            try
            {
                // Must run first, since it builds the named XAML elements such as PrimaryButton
                // and SecondaryButton that later calls use.
                InitializeComponent();

                // For example, with the title left at "Default" and the type Warning, the title
                // becomes the Warning member's Description attribute text, or "Warning" if it has
                // none.
                title = title == Default ? MessageBoxDisplay.EnumDescriptionConverter(messageBoxWindowType) : title;

                SetValue(MessageBoxWindowTypeProperty, messageBoxWindowType);
                SetValue(AlretoMessageBoxOptionsProperty, alretoMessageBoxOptions);
                SetValue(TextContentProperty, message);
                SetValue(TitleContentProperty, title);

                // Keeps the dialog above other windows; SetMessageBoxArguments clears this for
                // most non-default MessageBoxOptions values.
                Topmost = true;
                // Swallow double clicks on the window
                PreviewMouseDoubleClick += (_, args) =>
                {
                    args.Handled = true;
                };

                // Called directly because SetValue above bypasses the AlretoMessageBoxOptions
                // setter, which is the other place visibility gets recomputed.
                ButtonVisibility(alretoMessageBoxOptions);
            }
            catch (Exception e)
            {
                // Construction errors are shown in a plain system message box and not rethrown, so
                // the caller still receives a window that may be only partly initialized.
                MessageBox.Show(e.StackTrace + "\n\r" + e.Message);
            }
        }

        /// <summary>
        /// Combined options enable both buttons and single options enable one. For example,
        /// YesNoCancel enables primary and secondary, Yes only primary, No only secondary, and
        /// Close or Empty neither.
        /// </summary>
        private void ButtonVisibility(AlretoMessageBoxOptions alretoMessageBoxOptions)
        {
            IsPrimaryButtonEnabled = alretoMessageBoxOptions
                is AlretoMessageBoxOptions.Primary
                or AlretoMessageBoxOptions.OkCancel
                or AlretoMessageBoxOptions.Ok
                or AlretoMessageBoxOptions.YesNoCancel
                or AlretoMessageBoxOptions.YesNo
                or AlretoMessageBoxOptions.Yes;

            IsSecondaryButtonEnabled = alretoMessageBoxOptions
                is AlretoMessageBoxOptions.Secondary
                or AlretoMessageBoxOptions.OkCancel
                or AlretoMessageBoxOptions.Cancel
                or AlretoMessageBoxOptions.YesNoCancel
                or AlretoMessageBoxOptions.YesNo
                or AlretoMessageBoxOptions.No;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue; bindings and styles write the
        /// dependency properties directly and never run these setters.
        /// </summary>
        public bool ShowTitle
        {
            get => (bool)GetValue(ShowTitleProperty);
            set => SetValue(ShowTitleProperty, value);
        }

        public string PrimaryButtonText
        {
            get => (string)GetValue(PrimaryButtonTextProperty);
            set => SetValue(PrimaryButtonTextProperty, value);
        }

        public string SecondaryButtonText
        {
            get => (string)GetValue(SecondaryButtonTextProperty);
            set => SetValue(SecondaryButtonTextProperty, value);
        }

        public string CloseButtonText
        {
            get => (string)GetValue(CloseButtonTextProperty);
            set => SetValue(CloseButtonTextProperty, value);
        }

        public int MaxWindowHeight
        {
            get => (int)GetValue(MaxWindowHeightProperty);
            set => SetValue(MaxWindowHeightProperty, value);
        }

        public bool IsSecondaryButtonEnabled
        {
            get => (bool)GetValue(IsSecondaryButtonEnabledProperty);
            set => SetValue(IsSecondaryButtonEnabledProperty, value);
        }

        public bool IsContactUsEnabled
        {
            get => (bool)GetValue(IsContactUsEnabledProperty);
            set => SetValue(IsContactUsEnabledProperty, value);
        }

        public bool IsPrimaryButtonEnabled
        {
            get => (bool)GetValue(IsPrimaryButtonEnabledProperty);
            set => SetValue(IsPrimaryButtonEnabledProperty, value);
        }

        public string TextContent
        {
            get => (string)GetValue(TextContentProperty);
            set => SetValue(TextContentProperty, value);
        }

        public string TitleContent
        {
            get => (string)GetValue(TitleContentProperty);
            set => SetValue(TitleContentProperty, value);
        }

        public MessageBoxType MessageBoxWindowType
        {
            get => (MessageBoxType)GetValue(MessageBoxWindowTypeProperty);
            set => SetValue(MessageBoxWindowTypeProperty, value);
        }

        /// <summary>
        /// Unlike the other wrappers, this setter recomputes button enablement before storing the
        /// value; writes that go straight to the dependency property, such as through a binding,
        /// skip that step.
        /// </summary>
        public AlretoMessageBoxOptions AlretoMessageBoxOptions
        {
            get => (AlretoMessageBoxOptions)GetValue(AlretoMessageBoxOptionsProperty);
            set
            {
                ButtonVisibility(value);

                SetValue(AlretoMessageBoxOptionsProperty, value);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Created on first access and then shared by every button in the template.
        /// </summary>
        private ICommand _templateButtonCommand;
        /// <summary>
        /// Replaced on each ShowDialogAsync call and null before the first one, which is why the
        /// completion calls below use the null-conditional operator.
        /// </summary>
        private TaskCompletionSource<AlretoMessageBoxOptions> _taskCompletionSource;

        /// <summary>
        /// The button's command parameter, typed as an options value, becomes the dialog result, so
        /// a template button with parameter Yes makes ShowDialogAsync return Yes.
        /// </summary>
        public ICommand TemplateButtonCommand =>
            _templateButtonCommand ??= new RelayCommand<AlretoMessageBoxOptions>(
                (parameter) =>
                    OnButtonClick(parameter), null);

        /// <summary>
        /// Returns the option the user clicked, or Close when the window closes any other way. It
        /// also returns Close when the token is cancelled or any exception occurs, because the
        /// catch logs those and turns them into Close.
        /// </summary>
        public async Task<AlretoMessageBoxOptions> ShowDialogAsync(CancellationToken cancellationToken = default)
        {
            _taskCompletionSource = new TaskCompletionSource<AlretoMessageBoxOptions>();
            // If the token fires while the dialog is open, the source is cancelled; the later
            // button or close result then cannot complete it, the await throws, and the catch
            // below returns Close. An already cancelled token runs the callback at once.
            var tokenRegistration = cancellationToken.Register(o => _taskCompletionSource.TrySetCanceled((CancellationToken)o), cancellationToken);
            try
            {
                // ShowDialog blocks until the window closes, and closing passes through OnClosing,
                // so by the time this returns the source has normally been completed and the await
                // finishes without waiting.
                ShowDialog();
                return await _taskCompletionSource.Task;
            }
            catch (Exception e)
            {
                Log.Error(e, "Critical error. Can not display the reason.");
                return AlretoMessageBoxOptions.Close;
            }
            finally
            {
                // Unregisters the callback so a later cancellation no longer reaches this dialog's
                // completion source.
                tokenRegistration.Dispose();
            }
        }

        /// <summary>
        /// Sets the clicked option first and closes afterwards; because the result is already set,
        /// OnClosing's attempt to set Close is ignored and the clicked value wins.
        /// </summary>
        private void OnButtonClick(AlretoMessageBoxOptions button)
        {
            _taskCompletionSource?.TrySetResult(button);
            // Close is queued on the current thread's dispatcher instead of being called inline,
            // so the command handler returns before the window starts closing.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(Close));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Base handlers run first so any Closing subscriber can veto; a vetoed close leaves
            // the dialog open and its result still pending.
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }

            // Covers closes without a button click, such as the title bar button; TrySetResult
            // does nothing if a button has already set the result.
            _taskCompletionSource?.TrySetResult(AlretoMessageBoxOptions.Close);
        }

        #region Attached Click Events

        /// <summary>
        /// Lets the user move the window by pressing and dragging on the element this handler is
        /// attached to in XAML.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion Attached Click Events

        #endregion Methods

        #region Default TextBox Content

        /// <summary>
        /// A sentinel compared by value against the title argument, so a caller passing the literal
        /// text "Default" also gets the derived title.
        /// </summary>
        private const string Default = "Default";
        /// <summary>
        /// Placeholder body used only when the constructor is called without a message.
        /// </summary>
        private const string DefaultTextContent = "Message box pops up: Never gonna give you up, never gonna let you down Never gonna run around and desert you Never gonna make you cry, never gonna say goodbye.Message box pops up: Never gonna give you up, never gonna let you down Never gonna run around and desert you Never gonna make you cry, never gonna say goodbye.Message box pops up: Never gonna give you up, never gonna let you down Never gonna run around and desert you Never gonna make you cry, never gonna say goodbye.Message box pops up: Never gonna give you up, never gonna let you down Never gonna run around and desert you Never gonna make you cry, never gonna say goodbye.Message box pops up: Never gonna give you up, never gonna let you down Never gonna run around and desert you Never gonna make you cry, never gonna say goodbye.Message box pops up: Never gonna give you up, never gonna let you down Never gonna run around and desert you Never gonna make you cry, never gonna say goodbye.Message box pops up: Never gonna give you up, never gonna let you down Never gonna run around and desert you Never gonna make you cry, never gonna say goodbye.Message box pops up: Never gonna give you up, never gonna let you down Never gonna run around and desert you Never gonna make you cry, never gonna say goodbye.Message box pops up: Never gonna give you up, never gonna let you down Never gonna run around and desert you Never gonna make you cry, never gonna say goodbye.Message box pops up: Never gonna give you up, never gonna let you down Never gonna run around and desert you Never gonna make you cry, never gonna say goodbye.";

        /// <summary>
        /// Meant to be called after construction and before showing, as SetMessageBoxArguments
        /// does, to choose which button starts with keyboard focus.
        /// </summary>
        public void SetPrimaryFocus()
        {
            PrimaryButton.Focus();
        }

        public void SetSecondaryFocus()
        {
            SecondaryButton.Focus();
        }

        #endregion Default TextBox Content
    }
}
