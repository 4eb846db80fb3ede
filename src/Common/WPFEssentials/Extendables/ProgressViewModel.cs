/*
 * Bindable state for a progress display. ProgressableObject shows and hides it and fills it from
 * UpdatableProgress reports.
 */
namespace Alreto.Common.WPFEssentials.Extendables
{
    using CommunityToolkit.Mvvm.ComponentModel;

    public class ProgressViewModel : ObservableObject
    {
        #region Fields
        /// <summary>
        /// Turned on when progress starts, and turned off on completion or Cancel.
        /// </summary>
        private bool _isVisible;
        private bool _isCancellable;
        private string _titleText;
        private string _stringValue;
        private bool _isIndeterminate;
        private string _text;
        /// <summary>
        /// A percentage from 0 to 100 when a total is known: 3 done of 12 gives 25.
        /// </summary>
        private double _progressValue;

        #endregion


        #region Properties

        public double ProgressValue
        {
            get => _progressValue;
            // SetProperty raises PropertyChanged only when the value actually changes.
            set => SetProperty(ref _progressValue, value);
        }
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }
        public bool IsCancellable
        {
            get => _isCancellable;
            set => SetProperty(ref _isCancellable, value);
        }
        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }
        public string TitleText
        {
            get => _titleText;
            set => SetProperty(ref _titleText, value);
        }
        /// <summary>
        /// Holds a counter such as "3 of 12 files" when a total is known, or is empty otherwise.
        /// </summary>
        public string StringValue
        {
            get => _stringValue;
            set => SetProperty(ref _stringValue, value);
        }
        /// <summary>
        /// True when no total is available, so the view shows a spinner instead of a bar.
        /// </summary>
        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set => SetProperty(ref _isIndeterminate, value);
        }

        #endregion
    }
}
