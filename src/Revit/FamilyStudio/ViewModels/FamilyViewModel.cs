/*
 * Presents one family as a grid row and lets the user select its instances, load its file into the
 * open project, edit its tags and switch its preview between a custom image and a Revit thumbnail.
 * The constructor binds commands to handlers. Most handlers get the main window's progress
 * service, run their Revit work through the Revit worker service, and show a message box when
 * nothing was found or the load failed. The thumbnail state is spread over three images and four
 * flags, and InitializePreviewImage, ToggleThumbnails, ShowThumbnail and LoadRevitThumbnail read
 * and set them together. Aggregated family and family symbol events update the type list or the
 * name, and each handled event is raised again in filtered form for other view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Alreto.Common.RevitExtender;
using Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Models.Base;
using Alreto.Revit.FamilyStudio.Models.Contractors;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.Views.Controls;
using Ookii.Dialogs.Wpf;
using Serilog;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    /// <summary>
    /// The two ICanHandle interfaces let the aggregator deliver family and family symbol events
    /// here. Subscription is the last step of the constructor, and UnSubscribeFromEventSystem
    /// undoes it.
    /// </summary>
    public class FamilyViewModel : ElementViewModel<IFamily>, IDataGridItem , 
        ICanHandle<FamilyViewModelModifiedEvent>,
        ICanHandle<FamilySymbolModifiedEvent>
    {

        #region public Methods

        /// <summary>
        /// Detaches this view model, then its property view model, then each family type in the
        /// list, so none of them keep receiving aggregated events once the family goes away. It
        /// relies on Property and FamilyTypes being non-null.
        /// </summary>
        public override void UnSubscribeFromEventSystem()
        {
            base.UnSubscribeFromEventSystem();
            this.Property!.UnSubscribeFromEventSystem();
            foreach (var familyType in this.Property.FamilyTypes!)
            {
                familyType.UnSubscribeFromEventSystem();
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Disposal also detaches from the event system, so a disposed family no longer reacts
            // to modification events.
            UnSubscribeFromEventSystem();
        }
        
        public bool CanBeSelectedInModel
        {
            // Only a family already loaded into the project reports true. Any other entity type,
            // such as a Virtual one, reports false.
            get { return Element.Type == RevitEntityType.Loaded; }
        }
        /// <summary>
        /// Order matters here: FamilyManager and ThumbnailCacher are assigned before
        /// InitializePreviewImage reads them, and subscribing comes last, so events arrive only
        /// after all state is set.
        /// </summary>
        public FamilyViewModel(
            IEventAggregator eventAggregator,
            IFamilyManagementService familyManager,
            IFamilySymbolManagementService familySymbolManager,
            IFamilyVMConverter familyVMFactory,
            IDialogService dialogService,
            IWindowService windowService,
            IDispatcherService dispatcherService, 
            IProgressServiceLocator progressServiceLocator, 
            IRevitWorkerService revitWorkerService,
            ILoadableElementPropertiesCacher thumbnailCacher,
            IFamily family)
            : base(family, familyVMFactory, eventAggregator, windowService, dispatcherService,
                progressServiceLocator, revitWorkerService)
        {
            EventAggregator = eventAggregator;
            FamilyManager = familyManager;
            Metadata = new ContentPropertyViewModel();
            Property = new FamilyPropertyViewModel(eventAggregator);
            SelectInstancesInProjectCommand = new RelayCommand(SelectInstancesInProject);
            SelectInstancesInActiveViewCommand = new RelayCommand(SelectInstancesInActiveView);
            SelectInstancesOfDefaultTypeInActiveViewCommand = new RelayCommand(SelectInstancesOfDefaultTypeInActiveView);
            SelectInstancesOfDefaultTypeInProjectCommand = new RelayCommand(SelectInstancesOfDefaultTypeInProject);
            // The async lambda hands RelayCommand a plain action, so the command's invoker cannot
            // await the returned Task or observe when loading finishes.
            LoadToProjectCommand = new RelayCommand(async void() => await LoadToProject());
            ShowThumbnailCommand = new RelayCommand(async void () => await ShowThumbnail()); 
            BrowseCustomThumbnailCommand = new RelayCommand(AssignCustomThumbnail);
            ToggleThumbnailsCommand = new RelayCommand(ToggleThumbnails);
            TagChangedCommand = new RelayCommand(AssignTags);
            FamilySymbolManager = familySymbolManager;
            DialogService = dialogService;
            ThumbnailCacher = thumbnailCacher;
            InitializePreviewImage();
            SubscribeToEventSystem();
           
        }

        /// <summary>
        /// Tries the family's stored custom thumbnail first, then a cached Revit thumbnail looked
        /// up by Name. If neither exists, no image is set and ThumbnailVisible stays false. This
        /// leaves the Revit thumbnail to be loaded later by ShowThumbnail or ToggleThumbnails.
        /// </summary>
        private void InitializePreviewImage()
        {
            var customThumbnail = FamilyManager.GetCustomThumbnail(this.Element).Return;

            if (customThumbnail is not null)
            {
                this.CustomThumbnailImage = (Bitmap)customThumbnail;
                this.PreviewImage = (Bitmap)customThumbnail;
                this.CustomThumbnailShown = true;
                this.ThumbnailVisible = true;
            }
            else
            {
                var cachedRevitNativeThumbnail = ThumbnailCacher.GetThumbnail(this.Name);

                if (cachedRevitNativeThumbnail is not null)
                {
                    this.PreviewImage = (Bitmap)cachedRevitNativeThumbnail;
                    this.RevitNativeThumbnailImage = (Bitmap)cachedRevitNativeThumbnail;
                    this.CustomThumbnailShown = false;
                    this.ThumbnailVisible = true;
                }
            }
        }

        
        
        /// <summary>
        /// Switches PreviewImage to whichever image is not shown now.
        /// </summary>
        private async void ToggleThumbnails()
        {
            // Going from custom to native checks the cache first and asks Revit only on a miss.
            // PreviewImage then takes whatever RevitNativeThumbnailImage holds, which can still be
            // null if loading was blocked or failed.
            if (CustomThumbnailShown)
            {
                RevitNativeThumbnailImage = (Bitmap)ThumbnailCacher.GetThumbnail(Name!);
                if (RevitNativeThumbnailImage is null)
                {
                    await LoadRevitThumbnail();
                }
                PreviewImage = RevitNativeThumbnailImage;
                CustomThumbnailShown = false; 
                ThumbnailVisible = true;
                return;
            }
            // Going from native to custom fetches the stored image only the first time and reuses
            // CustomThumbnailImage after that.
            if (CustomThumbnailImage is null)
            {
                CustomThumbnailImage = (Bitmap) FamilyManager.GetCustomThumbnail(Element).Return;
            }
            PreviewImage = CustomThumbnailImage;
            CustomThumbnailShown = true;
            ThumbnailVisible = true;
        }

        /// <summary>
        /// Assign a user selected custom thumbnail to the family.
        /// </summary> 
        public void AssignCustomThumbnail()
        { 
            // Allows a single existing file with one of five image extensions.
            VistaOpenFileDialog dialog = new VistaOpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                Filter = "Image Files (*.jpg; *.jpeg; *.gif; *.bmp; *.png)|*.jpg;*.jpeg;*.gif;*.bmp;*.png",
                FilterIndex = 0
            };

            bool? result = dialog.ShowDialog();
            // A cancelled or closed dialog returns false or null, and then nothing is assigned.
            if (result != true) return;
            this.FamilyManager.AssignCustomThumbnail(Element, dialog.FileName);
            // Reads the image back from the manager rather than from the chosen file, so the
            // preview shows what was actually stored for the family.
            CustomThumbnailImage = (Bitmap) FamilyManager.GetCustomThumbnail(Element).Return;
            PreviewImage = CustomThumbnailImage;
            CustomThumbnailShown = true;
            ThumbnailVisible = true;
        } 

        
        /// <summary>
        /// Assigns tags to the family and raises an event to notify the main view model.
        /// </summary>
        public async void AssignTags()
        {
            // Tags stays null until ReadTags has run, and then there is nothing to save.
            if (Tags == null)
            {
                return;
            }

            // Twenty tags is the limit. When the user adds a 21st, the last entry is removed,
            // bringing the count back to 20, and a dialog explains the limit instead of saving.
            if (Tags.Count > 20)
            {
                Tags.RemoveAt(Tags.Count - 1);
                var dialog = new OutOfBadgeBoundaryLimitViewModel();
                await DialogService.OpenDialogAsync(dialog);
                return;
            }

            // The progress indicator cannot be cancelled and starts with an empty status. The tag
            // write runs in the Revit context and is awaited, so TagsChangedEvent is raised only
            // after the write has finished.
            var progressService = GetMainWindowProgressService();
            progressService.CanCancel = false;
            progressService.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });
            await RevitWorkerService.DoWorkInRevitContext(() => FamilyManager.AssignTags(Element, Tags), false,
                progressService);
            EventAggregator.RaiseEvent(new TagsChangedEvent());
        }
        
        /// <summary>
        /// Asynchronously reads the tags assigned to the family.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task ReadTags()
        {
            // A failed read or a null result yields an empty collection rather than null, so
            // AssignTags does not return early after a read.
            var tagOperation = await FamilyManager.GetTags(Element);
            
            Tags = tagOperation.OperationSucceeded && tagOperation.Return != null
                ? new ObservableCollection<string>(tagOperation.Return)
                : new ObservableCollection<string>();
        }
        
        /// <summary>
        /// Updates the thumbnail blocked status for the family asynchronously.
        /// </summary>
        public async Task UpdateThumbnailBlockedStatus()
        {
            // When a thumbnail is already on screen, the blocked check is skipped.
            if (ThumbnailVisible)
            {
                return;
            }
            
            try
            {
                var progressService = GetMainWindowProgressService(); 
                progressService.CanCancel = false;
                // The blocked state is queried only while automatic thumbnails are on in the
                // application settings. Otherwise ThumbnailBlocked keeps its last value.
                if (ApplicationSettings.Current.AutomaticThumbnails) 
                { 
                    var blockedOperation = await RevitWorkerService.DoWorkInRevitContext(() => FamilyManager.IsThumbnailBlocked(Element), false,  progressService);
                    
                    ThumbnailBlocked = blockedOperation.Return;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while updating thumbnail blocked status");
            }
        }
        
        private IProgressService GetMainWindowProgressService()
        {
            // Progress service lookups are keyed by the MainViewModel type, so progress for these
            // operations appears in the main window.
            return ProgressServiceLocator.GetProgressService(typeof(MainViewModel));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Selects instances of the default family symbol in the active view and highlights them in the model.
        /// </summary>
        /// <remarks>
        /// This method checks if there are any instances of the default family symbol in the active view.
        /// If there are no instances found, it warns the user about this.
        /// </remarks>
        private async void SelectInstancesOfDefaultTypeInActiveView()
        {
            // Progress is reported in the main window and cannot be cancelled.
            var progressService = GetMainWindowProgressService(); 
            progressService.CanCancel = false;

            // The type flagged IsSelected is treated as the default type. With no type flagged
            // there is nothing to select.
            var defaultType = Property!.FamilyTypes!.FirstOrDefault(ft => ft.IsSelected);
            if (defaultType is null) return;
            progressService!.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });
            // The second argument is true here and false in the project-wide variant below, so
            // this call covers only the active view.
            var selectedInstanceIds = await RevitWorkerService.DoWorkInRevitContext(() => FamilySymbolManager.SelectInstancesOfType(defaultType.Element, true), false, progressService);
            
            // A non-empty id list means something was selected. Only an empty list leads to the
            // warning.
            if (selectedInstanceIds.Return!.Count != 0 ) return;
            
            // With both flags set, the caption reads "Family Type Instance Not Found" and the
            // message names the current view.
            WarnAboutNoInstance(defaultType.Element.Name ?? string.Empty, true, true);
        }
        
        /// <summary>
        /// Selects instances of the default family symbol in the project and highlights them in the model.
        /// </summary>
        /// <remarks>
        /// This method checks if there are any instances of the default family symbol in the project.
        /// If there are no instances found, it warns the user about this.
        /// </remarks>
        private async void SelectInstancesOfDefaultTypeInProject()
        {
            var progressService = GetMainWindowProgressService(); 
            progressService.CanCancel = false;
            
            // The same IsSelected lookup picks the default type. If no type is flagged, the method
            // returns without any message.
            var defaultType = Property!.FamilyTypes!.FirstOrDefault(ft => ft.IsSelected);
            if (defaultType is null) return;
            progressService!.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });
            var selectedInstanceIds = await RevitWorkerService.DoWorkInRevitContext(() => FamilySymbolManager.SelectInstancesOfType(defaultType.Element, false), false, progressService);

            if (selectedInstanceIds.Return!.Count != 0) return;
            // inActiveView is left at false, so the message names the current project.
            WarnAboutNoInstance(defaultType.Element.Name ?? string.Empty, true);
        }
        
        /// <summary>
        /// Select instances of the family in the model and highlight it..
        /// </summary>
        private async void SelectInstancesInProject()
        {
            var progressService = GetMainWindowProgressService(); 
            progressService.CanCancel = false;
            progressService!.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });
            // Selects instances of every type of the family across the project. The active-view
            // variant differs only in passing true.
            var selectedInstanceIds = await RevitWorkerService.DoWorkInRevitContext(() => FamilyManager.SelectInstancesOfFamily(this.Element, false), false, progressService);

            if (selectedInstanceIds.Return!.Count != 0) return;
            
            // Both flags keep their defaults, so the message refers to the family and the current
            // project.
            WarnAboutNoInstance(this.Element.Name ?? string.Empty);
        }
        
        /// <summary>
        /// Select instances of the family in the Active view and highlight it..
        /// </summary>
        private async void SelectInstancesInActiveView()
        {
            var progressService = GetMainWindowProgressService(); 
            progressService.CanCancel = false;
            progressService!.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });
            var selectedInstanceIds = await RevitWorkerService.DoWorkInRevitContext(() => FamilyManager.SelectInstancesOfFamily(this.Element, true), false, progressService);

            if (selectedInstanceIds.Return!.Count != 0) return;
            
            // typeInstance is false but inActiveView is true, so the caption reads "Family
            // Instance Not Found" and the message names the current view.
            WarnAboutNoInstance(this.Element.Name ?? string.Empty,false,true);
        }

        /// <summary>
        /// Builds the caption and message from the two flags. For example, title "Door" with
        /// typeInstance false and inActiveView true gives "There are no instances of “Door” in the
        /// current view." under the caption "Family Instance Not Found". Callers do not wait for
        /// the box to close.
        /// </summary>
        private async void WarnAboutNoInstance(string title, bool typeInstance = false, bool inActiveView = false)
        {
            string caption = typeInstance ? "Family Type Instance Not Found" : "Family Instance Not Found";
            string spaceToLookForIt = inActiveView ? "current view" : "current project";
            await MessageBoxDisplay.ShowAsync($"There are no instances of “" + title + $"” in the {spaceToLookForIt}.", $"{caption}", 
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.OK, 
                System.Windows.MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Returns the newly loaded family, or null when the file is missing, the load fails or the
        /// family is already present. Only an existing file path gets as far as the Revit work.
        /// </summary>
        public async Task<IFamily?> LoadToProject()
        {
            if (File.Exists(Element.Path))
            {
                var progressService = GetMainWindowProgressService(); 
                progressService.CanCancel = false;
                // The load options receive the dialog and window services and a loading view model
                // named after this family, for use during the load itself.
                var loadOptions = new FamilyStudioLoadingOptions(DialogService, WindowService, new FamilyLoadingViewModel("Family Already Exists")
                {
                    FamilyName = this.Name
                });
                
                // ConfigureAwait(true) resumes on the captured context, so the result checks and
                // message boxes below run back on the UI thread.
                var loadFamilyResult = await RevitWorkerService.DoWorkInRevitContext(
                    async () =>
                    {
                        // Only a family not already in the project is loaded. When it is already
                        // there, a message is shown and a successful result with no family is
                        // returned, which ends the load below with nothing to tag.
                        if (FamilyManager.RetrieveRevitFamily(Element) is null)
                        {
                            return await FamilyManager.LoadFamily(Element, loadOptions);
                        }
                        _ = MessageBoxDisplay.ShowAsync($"Family Studio was unable to load the following family file into Revit because it already exists in the project:\n{Element.Path}. Please reach out to Alreto Support for help at support@vendor.example or 555-0100.",
                            "Family File Not found", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.None,
                                    System.Windows.MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);
                        return new GenericDoableOperationResult<IFamily?>{OperationSucceeded = true};
                    },false, progressService).ConfigureAwait(true);
                
                // On failure, a specific access-denied message is shown only when an inner
                // exception is UnauthorizedAccessException. Any other failure returns null with no
                // message here.
                if (!loadFamilyResult.OperationSucceeded)
                {
                    if (loadFamilyResult.Exception!.InnerExceptions.Any(e => e is UnauthorizedAccessException))
                    {
                        _ = MessageBoxDisplay.ShowAsync($"Access is denied. Please ensure you have sufficient permissions to access the folder where the family is stored. Here is where the family is stored:{Element.Path}.\n And then please update your search library.",
                            "Family File Is Inaccessible", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand,
                            System.Windows.MessageBoxResult.None, System.Windows.MessageBoxOptions.DefaultDesktopOnly,
                            MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);
                    }
                    return null!;
                }
                var loadedFamily = loadFamilyResult.Return;
                // A null result is what the already-present branch returns, so nothing is tagged
                // or given a thumbnail.
                if (loadedFamily is null) return null;
                // Copies this entry's tags and icon path onto the newly loaded family, so the
                // project copy carries the same tags and custom image.
                if (Tags is not null && Tags.Count > 0)
                {
                    await FamilyManager.AssignTags(loadedFamily!, Tags);
                }
                if (Element.IconPath is not null)
                {
                    FamilyManager.AssignCustomThumbnail(loadedFamily!, Element.IconPath);
                }
                return loadedFamily;
            }
            // The box is not awaited, so the method returns null right after showing it.
            _ = MessageBoxDisplay.ShowAsync($"Family Studio was unable to load the following family file into Revit because it was not found:\n\n {Element.Path}\n\nThat family file may have been moved, renamed, or deleted since your Family Studio search or shared library were last updated.\n\nPlease use the tools in Family Studio's \"Folders to Search\" or \"Browse Shared Libraries\" windows to ensure your search libraries are pointing at the current locations of all the family files you want to work with.\n\nIf you need any help with this. Please reach out to Alreto Support for help at support@vendor.example or 555-0100.",
                "Family File Not found", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand,
                System.Windows.MessageBoxResult.None, System.Windows.MessageBoxOptions.DefaultDesktopOnly,
                MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel);
            return null;
        }

        /// <summary>
        /// Asynchronously retrieves and displays a preview thumbnail for the family.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns> 
        public async Task ShowThumbnail()
        {
            // Nothing to do when any image is already displayed.
            if (this.ThumbnailVisible || this.CustomThumbnailShown)
            {
                return;
            }
            // A custom image already held in memory is reused without asking the manager again.
            if (this.CustomThumbnailImage is not null)
            {
                this.PreviewImage = CustomThumbnailImage;
                this.ThumbnailVisible = true;
                this.CustomThumbnailShown = true;
                return;
            }
            // Next comes the stored custom thumbnail. It is kept in CustomThumbnailImage, so later
            // calls and toggles reuse it.
            var customThumbnail = FamilyManager.GetCustomThumbnail(this.Element).Return;
            if (customThumbnail is not null)
            {
                this.CustomThumbnailImage = (Bitmap)customThumbnail;
                this.PreviewImage = this.CustomThumbnailImage;
                this.ThumbnailVisible = true;
                this.CustomThumbnailShown = true;
                return;
            }

            // Falls back to the Revit thumbnail. If loading was blocked or failed, PreviewImage
            // ends up as null.
            await LoadRevitThumbnail();
            CustomThumbnailShown = false;
            PreviewImage = this.RevitNativeThumbnailImage;
        }
        

        /// <summary>
        /// Loads the Revit thumbnail into RevitNativeThumbnailImage, using the cache for loaded
        /// families. Failures are recorded in ThumbnailFailed instead of being thrown to the
        /// caller.
        /// </summary>
        private async Task LoadRevitThumbnail(bool showMessage = false)
        {
            
            // The guard returns when an image is already held or the previous attempt failed.
            // Clearing the failure flag means every other call retries: a first failure sets the
            // flag, the second call only clears it, and the third tries again.
            if (this.RevitNativeThumbnailImage != null || this.ThumbnailFailed)
            {
                if (this.ThumbnailFailed)
                {
                    this.ThumbnailFailed = false;
                }

                // When asked, the warning is shown from a background task, and the box itself is
                // not awaited.
                if (showMessage)
                {
                    await Task.Run(() => { MessageBoxDisplay.ShowAsync("An error was detected when uploading this thumbnail. Please try again or please contact Alreto support.",
                        "Warning", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.None, 
                        System.Windows.MessageBoxResult.None,
                        System.Windows.MessageBoxOptions.DefaultDesktopOnly,
                        MessageBoxType.Information, AlretoMessageBoxOptions.OkCancel); });
                }

                return;
            }

            // Virtual entities skip the blocked query and count as not blocked. Because the &&
            // short-circuits, IsThumbnailBlocked is never called for them.
            bool isBlocked = Element.Type != RevitEntityType.Virtual && (await FamilyManager.IsThumbnailBlocked(Element)).Return;
            
            this.ThumbnailBlocked = isBlocked;
            // A blocked thumbnail is never fetched. ThumbnailVisible and ThumbnailFailed are left
            // as they were.
            if (isBlocked) return;
            
            GenericDoableOperationResult<Image> thumbnailResult;
            // Loaded families go through the cacher under Name, the same key
            // InitializePreviewImage and ToggleThumbnails read. The cacher hands a file path to
            // FamilyManager.GetThumbnail. Other entity types are fetched directly with a null path
            // and are not cached.
            if (Element.Type == RevitEntityType.Loaded)
            {
                thumbnailResult = await ThumbnailCacher.CreateThumbnail(this.Name, (string filePath) => FamilyManager.GetThumbnail(Element, filePath), false);
                
            }
            else
            {
                thumbnailResult = await FamilyManager.GetThumbnail(Element, null);
            }
            
            // Success marks the thumbnail visible and keeps the image. Failure sets
            // ThumbnailFailed, which the guard above checks on the next call.
            if (thumbnailResult.OperationSucceeded)
            {
                ThumbnailVisible = true;
                this.RevitNativeThumbnailImage = (Bitmap)thumbnailResult.Return!; 
                
            }
            else
            {
                ThumbnailFailed = true;
            }
        }

        /// <summary>
        /// Fire-and-forget: the caller cannot await opening the family document.
        /// </summary>
        public async void OpenInRevit()
        {   await FamilyManager.LoadFamilyDocument(Element);
        }
        
        #endregion

        #region private Properties

        /// <summary>
        /// Starts enabled, while IsChecked starts false.
        /// </summary>
        private bool _isCheckboxEnabled = true;
        public bool IsCheckboxEnabled
        {
            get { return this._isCheckboxEnabled; }
            set { SetProperty(ref this._isCheckboxEnabled, value); }
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }

        private ContentPropertyViewModel _metadata;
        public ContentPropertyViewModel Metadata
        {
            get { return _metadata; }
            set { SetProperty(ref _metadata, value); }
        }

        /// <summary>
        /// Holds the family types list that selection, unsubscription and the symbol event handlers
        /// work on. Most of the class assumes both Property and its FamilyTypes are non-null.
        /// </summary>
        private FamilyPropertyViewModel _property;
        public FamilyPropertyViewModel Property
        {
            get { return _property; }
            set { SetProperty(ref _property, value); }
        }

        private Bitmap? _revitNativeThumbnailImage;
        public Bitmap? RevitNativeThumbnailImage
        {
            get { return _revitNativeThumbnailImage; }
            set { SetProperty(ref _revitNativeThumbnailImage, value); }
        }

        private string _image = string.Empty;
        public virtual string Image
        {
            get { return _image; }
            set { SetProperty(ref _image, value); }
        }

        

        /// <summary>
        /// The image actually displayed. Within this class it is only ever set to the custom image,
        /// the Revit image or null.
        /// </summary>
        private Bitmap? _previewImage;
        public Bitmap? PreviewImage
        {
            get { return _previewImage; }
            set { SetProperty(ref _previewImage, value); }
        }

        private Bitmap? _customThumbnailImage;
        public Bitmap? CustomThumbnailImage
        {
            get { return _customThumbnailImage; }
            set { SetProperty(ref _customThumbnailImage, value); }
        }

        /// <summary>
        /// Null until ReadTags runs, and kept to at most 20 entries by AssignTags.
        /// </summary>
        private ObservableCollection<string>? _tags;

        public ObservableCollection<string>? Tags
        {
            get { return _tags; }
            set { SetProperty(ref _tags, value); }
        }

        /// <summary>
        /// True once any image has been displayed. ShowThumbnail and UpdateThumbnailBlockedStatus
        /// both return early when it is set.
        /// </summary>
        private bool _thumbnailVisible;

        public virtual bool ThumbnailVisible
        {
            get { return _thumbnailVisible; }
            set { SetProperty(ref _thumbnailVisible, value); }
        }

        /// <summary>
        /// Set by a failed Revit thumbnail load and cleared by the next LoadRevitThumbnail call.
        /// </summary>
        private bool _thumbnailFailed;
        
        public bool ThumbnailFailed
        {
            get { return _thumbnailFailed; }
            set { SetProperty(ref _thumbnailFailed, value); }
        }

        /// <summary>
        /// Records which image PreviewImage holds, and so which way ToggleThumbnails switches next.
        /// </summary>
        private bool _customThumbnailShown;
        
        public bool CustomThumbnailShown
        {
            get { return _customThumbnailShown; }
            set { SetProperty(ref _customThumbnailShown, value); }
        }

        private bool _isVisible;

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }
        
        /// <summary>
        /// Updated by UpdateThumbnailBlockedStatus and LoadRevitThumbnail. Only LoadRevitThumbnail
        /// uses it to stop a fetch.
        /// </summary>
        private bool _thumbnailBlocked;
        public bool ThumbnailBlocked
        {
            get
            {
                return _thumbnailBlocked;
            }
            set
            {
                SetProperty(ref _thumbnailBlocked, value);
            }
        }

        #endregion

        #region public properties

        /// <summary>
        /// Property representing a Family Manager that is enriched by Revit's computational core.
        /// </summary>
        public IFamilyManagementService FamilyManager { get; set; }
        /// <summary>
        /// Property representing a Family Symbol Manager that is enriched by Revit's computational core.
        /// </summary>
        public IFamilySymbolManagementService FamilySymbolManager { get; set; }
        public IDialogService DialogService { get; set; }
        public ILoadableElementPropertiesCacher ThumbnailCacher { get; set; }
        public IPropertyNotifyingService<ObservableCollection<MaterialViewModel>?> MaterialService { get; private set; }
        public ICommand ShowThumbnailCommand { get; set; }
        public ICommand SelectInstancesInProjectCommand { get; set; }
        public ICommand SelectInstancesOfDefaultTypeInProjectCommand { get; set; }
        public ICommand SelectInstancesInActiveViewCommand { get; set; }
        public ICommand SelectInstancesOfDefaultTypeInActiveViewCommand { get; set; }
        public ICommand LoadToProjectCommand { get; set; }
        public ICommand TagChangedCommand { get; set; }
        public ICommand ToggleThumbnailsCommand { get; set; }
        public ICommand BrowseCustomThumbnailCommand { get; set; }

        
        #endregion

        #region AggregatedEvents

        /// <summary>
        /// Families that come from a shared source cannot be tagged.
        /// </summary>
        public bool CanAssignTags => !this.Element.SharedSource;
    
        /// <summary>
        /// Removes the types whose ids are listed. Each removed type is detached from the event
        /// system before it leaves the list. If any types remain, the first becomes the selected
        /// and flagged type, so the default-type commands still find one. For example, with types
        /// 11, 12 and 13, removing 11 makes 12 the selected type.
        /// </summary>
        private void RemoveFamilySymbols(List<long> targetSymbols)
        {
            // Identifier is converted to long to compare with the event's ids. ToList copies the
            // matches, so removing them inside the loop does not change the sequence being
            // enumerated.
            var existsTargetSymbolsInCollection = Property!.FamilyTypes!
                .Where(ft => targetSymbols.Contains(Convert.ToInt64(ft.Identifier))).ToList();
                
            foreach (var familySymbol in existsTargetSymbolsInCollection)
            {
                familySymbol.UnSubscribeFromEventSystem();
                Property.FamilyTypes!.Remove(familySymbol);
            }

            if (Property.FamilyTypes!.Count > 0)
            {
                Property.SelectedFamilySymbolVM = Property.FamilyTypes!.First();
                _property.FamilyTypes!.First().IsSelected = true;
            }
        }

        private void AddFamilySymbols(List<long> targetSymbols)
        {
            // Each long id is converted to an int ElementId and resolved to a FamilySymbol. The
            // query is lazy, so each view model is built only as the loop below reaches it.
            var familySymbolViewModels = from id in targetSymbols
                select FamilyFactory!.ToFamilyTypeViewModel(
                    new ElementId(Convert.ToInt32(id)).GetElementFromElementID<FamilySymbol>());
                
            foreach (var familySymbolViewModel in familySymbolViewModels)
            {
                try
                {
                    // A view model whose Identifier is already in the list is
                    // not added again. The catch discards any exception so that one bad id does
                    // not stop the rest from being added.
                    if (!Property!.FamilyTypes!.Any(ft => ft.Identifier == familySymbolViewModel.Identifier))
                    {
                        Property!.FamilyTypes.Add(familySymbolViewModel);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        
        /// <summary>
        /// Handles the event when a family symbol is modified,
        /// raising events to notify other ViewModels (which want to populate/refreshed their collections using FilteredFamilySymbolModifiedEvent).
        /// </summary>
        /// 
        public void Handle(FamilySymbolModifiedEvent @event)
        {
            // Only Add and Removed actions that mention this family's Identifier are processed.
            // Every other event returns early, before the filtered event is raised.
            if (@event.CollectionChangedAction
                    is not (CollectionChangedAction.Add or CollectionChangedAction.Removed) ||
                !@event.FamilyIdToFamilySymbolsId.ContainsKey(Identifier)) return;
            
            // The ids of the symbols added to or removed from this family.
            var targetSymbols = @event.FamilyIdToFamilySymbolsId[Identifier];
            switch (@event.CollectionChangedAction)
            {
                case CollectionChangedAction.Add:
                    AddFamilySymbols(targetSymbols);
                    break;
                case CollectionChangedAction.Removed:
                    RemoveFamilySymbols(targetSymbols);
                    break;
            }
            
            #region notifyAll
            
            // The filtered event is raised only after this family's list has been updated. It
            // carries the whole id map, not just this family's entry.
            EventAggregator.RaiseEvent(new FilteredFamilySymbolModifiedEvent
            {
                CollectionChangedAction = @event.CollectionChangedAction,
                FamilyIdToFamilySymbolsId = @event.FamilyIdToFamilySymbolsId
            });
            
            #endregion
        }
        
        /// <summary>
        /// Handles the event when a family is modified,
        /// raising events to notify other ViewModels (which want to populate/refreshed their collections using FilteredFamilyModifiedEvent).
        /// </summary>
        /// 
        public void Handle(FamilyViewModelModifiedEvent @event)
        {
            // The inverse filter of the symbol handler: Add and Removed actions are ignored. Only
            // other actions whose id list includes this family are handled.
            if (@event.CollectionChangedAction is CollectionChangedAction.Add or CollectionChangedAction.Removed
                || !@event.FamilyViewModelsIds.Contains(Identifier))
            {
                return;
            }
            
            // The element is refreshed before Name is read, so the displayed name reflects the
            // modified family.
            Element.Refresh();
            Name = Element.Name;
            
            #region notifyAll
            
            // Passes the same action and id list on to listeners of the filtered event.
            EventAggregator.RaiseEvent(new FilteredFamilyViewModelModifiedEvent
            {
                CollectionChangedAction = @event.CollectionChangedAction,
                FamilyViewModelsIds = @event.FamilyViewModelsIds
            });
            
            #endregion
        }

        #endregion
    }
}
