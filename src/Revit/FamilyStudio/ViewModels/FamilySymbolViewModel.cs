/*
 * View model for one family type of a Revit document, holding its parameters, selection and edit
 * state and the commands that place, delete, select, duplicate and rename it. Most commands follow
 * one pattern: take the progress service registered for MainViewModel, turn off cancelling, clear
 * the status message, then await RevitWorkerService.DoWorkInRevitContext and inspect the result's
 * Return or OperationSucceeded. Message boxes ask before deleting and report empty selections or a
 * failed duplicate. Events keep it current: a view change makes bindings re-read IsPlaceable, and
 * an update to its family reloads the name and parameters and passes on a filtered event.
 */
#region Using Directives

using Autodesk.Revit.DB;

using Alreto.Common.RevitExtender;
using Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitAPI.Extensions.OperationsResults;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.AggregatedEvents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.Services.Settings;
using Alreto.Revit.FamilyStudio.Views.Controls;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxOptions = System.Windows.MessageBoxOptions;
using MessageBoxResult = System.Windows.MessageBoxResult;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Abstract = Alreto.Revit.FamilyStudio.Abstract;

#endregion

namespace Alreto.Revit.FamilyStudio.ViewModels
{
	/// <summary>
	/// Element, Name, EventAggregator, RevitWorkerService, ProgressServiceLocator, FamilyFactory
	/// and MessageBoxDisplay used below come from the ElementViewModel base and its imports.
	/// </summary>
	public class FamilySymbolViewModel : ElementViewModel<Abstract.IFamilySymbol>,
										 ICanHandle<FamilySymbolModifiedEvent>,
										 ICanHandle<ViewChangedEvent>
	{
        #region Public Properties 

        public ObservableCollection<ParameterViewModel> Parameters { 
			get => parameters; 
			set { SetProperty(ref parameters , value); } 
		}

		public bool IsSelected { 
			get => isSelected;
			set => SetProperty(ref isSelected , value); 
		}

		public bool IsEditing { 
			get => isEditing; 
			set => SetProperty(ref isEditing , value); 
		}

		public bool MinimizeDisplay { 
			get => minimizeDisplay; 
			set => SetProperty(ref minimizeDisplay , value); 
		}

        public string PlacementComment { 
            get => placementComment;
            set => SetProperty(ref placementComment , value); 
		}

		/// <summary>
		/// Only items already in Parameters are shown or hidden; the constructor writes the backing
		/// field directly, so nothing is filtered at construction.
		/// </summary>
		public bool HideEmptyParameters { 
			get => hideEmptyParameters; 
			set {
				SetProperty(ref hideEmptyParameters , value); 
				if (value) { 
					// All with a lambda that always returns true visits every item, so it acts as
					// a foreach; the bool result is thrown away.
					Parameters.All(p => { p.IsVisible = !p.RevitParameter.HasEmptyValue; return true; }); 
				}
                else { 
					Parameters.All(p => { p.IsVisible = true; return true; }); 
				}
			} 
		}

		/// <summary>
		/// Each read calls the manager again and, as a side effect, overwrites PlacementComment.
		/// </summary>
		public bool IsPlaceable => CanBePlacedInModel();

		/// <summary>
		/// Only types whose entity type is Loaded can have their instances selected.
		/// </summary>
		public bool CanBeSelectedInModel => Element.Type == Abstract.RevitEntityType.Loaded;

		#endregion

        #region Public Commands

        public ICommand PlaceInModelCommand { get; set; }
		public ICommand DeleteFromModelCommand { get; set; }
		public ICommand SelectInstancesInProjectCommand { get; set; }
		public ICommand SelectFamilyInstancesInProjectCommand { get; set; }
		public ICommand SelectInstancesInActiveViewCommand { get; set; }
		public ICommand SelectFamilyInstancesInActiveViewCommand { get; set; }
		public ICommand DuplicateCommand { get; set; }
		public ICommand RenameCommand { get; set; }
		public ICommand AllowEditingCommand { get; set; }
		public ICommand FinishEditingCommand { get; set; }

        #endregion

        #region Constructors 

        public FamilySymbolViewModel(IEventAggregator eventAggregator, 
                                     IWindowService windowService,
                                     IDispatcherService dispatcherService,
                                     IProgressServiceLocator progressServiceLocator,
                                     IFamilyManagementService familyService,
                                     IFamilySymbolManagementService familySymbolManager,
                                     IRevitWorkerService revitWorkerService,
                                     IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> materialService,
                                     IFamilyVMConverter familyVMFactory,
                                     Abstract.IFamilySymbol familySymbol)
		: base(familySymbol,
			   familyVMFactory,
			   eventAggregator,
			   windowService,
			   dispatcherService,
			   progressServiceLocator,
			   revitWorkerService)
		{
			Parameters 		      = new ObservableCollection<ParameterViewModel>();
			_familySymbolManager  = familySymbolManager;
			_familyManagementService = familyService;
			_materialService      = materialService;
			// Placing and hiding empty parameters start from the application settings.
			minimizeDisplay       = ApplicationSettings.Current.MinimizeDisplay;
			hideEmptyParameters   = ApplicationSettings.Current.HideEmptyParameters;

            #region Commands initialization 

            // The bool command parameter is passed to PlaceInModel as minimizeDisplay, which
            // becomes the second argument of DoWorkInRevitContext.
            PlaceInModelCommand                = new RelayCommand<bool>(PlaceInModelFromCommand);
			DeleteFromModelCommand             = new RelayCommand(DeleteFromRevit);
			SelectInstancesInProjectCommand    = new RelayCommand(SelectInstancesInProject);
			SelectFamilyInstancesInProjectCommand = new RelayCommand(SelectFamilyInstancesInProject);
			SelectInstancesInActiveViewCommand = new RelayCommand(SelectInstancesInActiveView);
			SelectFamilyInstancesInActiveViewCommand = new RelayCommand(SelectFamilyInstancesInActiveView);
			DuplicateCommand                   = new RelayCommand(DuplicateFamilyType);
			RenameCommand                      = new RelayCommand<string>(Rename);
			AllowEditingCommand                = new RelayCommand(AllowEditing);
			FinishEditingCommand               = new RelayCommand(FinishEditing);

            #endregion

            // Called last, after all fields and commands are set, so any handler call that follows
            // finds them ready.
            SubscribeToEventSystem();
		}

        #endregion

        #region Public Methods

        /// <summary>
        /// Makes two Revit-context calls: the first only counts instances for the warning text, and
        /// the second deletes, reached only if the user answers Yes.
        /// </summary>
        public async void DeleteFromRevit()
        {
	        IProgressService progressService = GetMainWindowProgressService();
	        
			progressService.CanCancel = false;

			int countOfToBeDeletedInstance = (await RevitWorkerService.DoWorkInRevitContext(() => _familySymbolManager.GetInstances(Element), false, progressService))
											.Return.Count;

			// ShowSync waits for an answer; any result other than Yes, including closing the
			// dialog, ends the method before anything is deleted.
			if (MessageBoxDisplay.ShowSync(GetFamilyTypeInquiryString(countOfToBeDeletedInstance), "Family Type Deletion Warning",
										   MessageBoxButton.YesNo, MessageBoxImage.Exclamation,
										   MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
										   AlretoMessageBoxOptions.OkCancel, 500) != MessageBoxResult.Yes)
			{	
				return;
			}

			// The status is cleared only after confirmation, right before the delete.
			progressService.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });

			// The delete API takes a list, so this one type is wrapped in a single-item list.
			await RevitWorkerService.DoWorkInRevitContext(() =>  _familySymbolManager.DeleteFamilySymbols(new List<Abstract.IFamilySymbol> { Element }), false, progressService);
        }


        /// <summary>
        /// Asks the manager whether the type can be placed and copies the reason it gives into
        /// PlacementComment for display. Any exception is caught: a DocumentChangedEvent is raised,
        /// false is returned and PlacementComment keeps its previous value.
        /// </summary>
        public bool CanBePlacedInModel()
		{
			try
			{
                string placementComment;
				bool canPlaceFamilySymbol = _familySymbolManager.CanPlaceFamilySymbol(Element, out placementComment);

                PlacementComment = placementComment;
                return canPlaceFamilySymbol;
			}
			catch
			{
				EventAggregator.RaiseEvent(new DocumentChangedEvent());
				return false;
			}
		}


		/// <summary>
		/// Unlike the other calls, which pass false, this forwards minimizeDisplay (default false)
		/// as the second DoWorkInRevitContext argument, and it returns a Task so callers can await
		/// placement.
		/// </summary>
		public async Task PlaceInModel(bool minimizeDisplay = false)
		{
            IProgressService progressService = GetMainWindowProgressService();
			progressService.CanCancel = false;
			progressService.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });
			await RevitWorkerService.DoWorkInRevitContext(() => _familySymbolManager.PlaceFamilyTypeAsync(Element), minimizeDisplay, progressService);
		}
		
        #endregion

        #region Private Methods 

        /// <summary>
        /// Every command reports progress to the one service registered for MainViewModel.
        /// </summary>
        private IProgressService GetMainWindowProgressService() 
        {
	        return ProgressServiceLocator.GetProgressService(typeof(MainViewModel));
        }

		private void AllowEditing()
		{
			IsEditing = true;
		}


		private void FinishEditing()
		{
			IsEditing = false;
		}


		/// <summary>
		/// Bridges the bool RelayCommand to the Task-returning PlaceInModel.
		/// </summary>
		private async void PlaceInModelFromCommand(bool minimizeDisplay)
		{
			await PlaceInModel(minimizeDisplay);
		}


		private async void SelectInstancesInProject()
		{
			IProgressService progressService = GetMainWindowProgressService();

			progressService.CanCancel = false;
			progressService.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });

			// The false flag means the whole project; SelectInstancesInActiveView passes true,
			// matching the "current project" and "current view" wording chosen in
			// WarnAboutNoInstance.
			if ((await RevitWorkerService.DoWorkInRevitContext(() => _familySymbolManager.SelectInstancesOfType(Element, false), false, progressService))
				.Return.Count == 0)
			{
				// A null type name becomes an empty string in the message; true picks the
				// family-type caption.
				WarnAboutNoInstance(Element.Name ?? "", true);
			}
		}


		private async void SelectFamilyInstancesInProject()
		{
            IProgressService progressService = GetMainWindowProgressService();

            progressService.CanCancel = false;
			progressService.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });

			// Goes through the family service, so it selects instances of every type in the
			// family, not just this one.
			if ((await RevitWorkerService.DoWorkInRevitContext(() => _familyManagementService.SelectInstancesOfFamily(Element.Family, false), false, progressService))
				.Return.Count == 0)
			{
				WarnAboutNoInstance(Element.Family.Name ?? "");
			}
		}


		private async void SelectInstancesInActiveView()
		{
			IProgressService progressService = GetMainWindowProgressService();

			progressService.CanCancel = false;
			progressService.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });

			if ((await RevitWorkerService.DoWorkInRevitContext(() => _familySymbolManager.SelectInstancesOfType(Element, true), false, progressService)).Return.Count == 0)
			{
				WarnAboutNoInstance(Element.Name ?? "", true, true);
			}
		}


		private async void SelectFamilyInstancesInActiveView()
		{
			IProgressService progressService = GetMainWindowProgressService();

			progressService.CanCancel = false;
			progressService.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });

			if ((await RevitWorkerService.DoWorkInRevitContext(() => _familyManagementService.SelectInstancesOfFamily(Element.Family, true), false, progressService))
				.Return.Count == 0)
			{
				WarnAboutNoInstance(Element.Family.Name ?? "", false, true);
			}
		}


		private async void Rename(string name)
		{
			IProgressService progressService = GetMainWindowProgressService();

			progressService.CanCancel = false;

			// Renaming is skipped when the name is unchanged or another type of the same family
			// already has it, and edit mode simply ends with no message. For example, with types
			// "A" and "B", renaming "A" to "B" does nothing.
			if (Name == name || Element.Family.FamilyTypes.Select(ft => ft.Name).Contains(name))
			{
				IsEditing = false;
				return;
			}

			progressService.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });

			await RevitWorkerService.DoWorkInRevitContext(() => (_familySymbolManager.Rename(Element, name)), false, progressService);

			// Edit mode ends after the awaited rename; the operation result is not checked.
			IsEditing = false;
		}


		/// <summary>
		/// The two flags choose the caption and scope. For example, typeInstance true and
		/// inActiveView true give "Family Type Instance Not Found" and "There are no instances of
		/// “X” in the current view."
		/// </summary>
		private async void WarnAboutNoInstance(string title, bool typeInstance = false, bool inActiveView = false)
		{
			string caption = typeInstance ? "Family Type Instance Not Found" : "Family Instance Not Found";
			string scope = inActiveView ? "current view" : "current project";

			await MessageBoxDisplay.ShowAsync($"There are no instances of “{title}” in the {scope}.",
											  caption, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK,
											  MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
											  AlretoMessageBoxOptions.OkCancel);
		}


		private async void DuplicateFamilyType()
		{
			IProgressService progressService = GetMainWindowProgressService();

            progressService.CanCancel = false;
			progressService.GetReporter().Report(new UpdatableProgress { StatusMessage = string.Empty });

			// The new name is the current name plus "-01", so "Door 900" becomes "Door 900-01".
			// Duplicating the same type again asks for that same name. ConfigureAwait(false) lets
			// the code after the await, including the message box call, run off the original
			// synchronization context.
			GenericDoableOperationResult<Abstract.IFamilySymbol> result = await RevitWorkerService.DoWorkInRevitContext(() =>
																   _familySymbolManager.Duplicate(Element, Element.Name + "-01"), false, progressService).ConfigureAwait(false);
            if (!result.OperationSucceeded)
            {
            	// Any failed result shows this message. It is not awaited, so the method returns
            	// without waiting for the dialog.
            	MessageBoxDisplay.ShowAsync("Family type with that name already exists", "Family Type Duplication Error",
            								MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None,
            								MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
            								AlretoMessageBoxOptions.OkCancel);
            }
        }

		#endregion

		#region Private Fields & Methods 

        private ObservableCollection<ParameterViewModel> parameters;
		private bool                                     isSelected, 
													     isEditing;
		public bool                                      minimizeDisplay;
        private string                                   placementComment;
        private bool hideEmptyParameters;

		private readonly IFamilySymbolManagementService _familySymbolManager;
		private readonly IFamilyManagementService       _familyManagementService;
		private readonly IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> _materialService;

        /// <summary>
        /// Builds the delete warning in one of three forms by count: 0 gives "zero (0) instances",
        /// 1 gives "one (1) instance", and larger counts use #,###0, so 1234 shows as "1,234".
        /// </summary>
        private string GetFamilyTypeInquiryString(int countOfToBeDeletedInstance)
        {
            string inquiryString;
            string baseString = $"of the family type \"{Name}\" (family \"{Element.Family.Name}\") in your active project";
            
            if (countOfToBeDeletedInstance == 0)
            {
	            inquiryString =
		            $"We detected zero (0) instances {baseString}.\n\n" +
		            $"Are you sure you want to delete the \"{Name}\" family type from your active project?";
            }
            else if (countOfToBeDeletedInstance == 1)
            {
	            inquiryString =
		            $"We detected one (1) instance {baseString}. Deleting this family type will also delete this instance " +
		            $".\n\nAre you sure you want to delete the \"{Name}\" family type and its one instance from your active project?";
            }
            else
            {
	            inquiryString =
		            $"We detected {countOfToBeDeletedInstance:#,###0} instances {baseString}. Deleting this family type will " +
		            $"also delete those instances.\n\nAre you sure you want to delete the \"{Name}\" family type and its " +
		            $"{countOfToBeDeletedInstance:#,###0} instances from your active project?";
            }

            return inquiryString;
        }

		#endregion

        #region Event Handling Methods 

        public void Handle(ViewChangedEvent @event)
        {
            // Raising the change makes bindings read IsPlaceable again, which re-runs
            // CanBePlacedInModel and refreshes PlacementComment for the new view.
            OnPropertyChanged(nameof(IsPlaceable));
        }

        public void Handle(FamilySymbolModifiedEvent @event)
        {
	        // Only Updated events whose map contains this type's family id pass this check, so
	        // every type view model of that family reloads, not only the changed type.
	        if (@event.CollectionChangedAction != CollectionChangedAction.Updated ||
	            !@event.FamilyIdToFamilySymbolsId.ContainsKey(Element.Family.Id))
	        {
		        return;
	        }

            // The element is refreshed first so that Name and the new parameter view models read
            // current data.
            Element.Refresh();
            Name = Element.Name;

            // The list is rebuilt from the factory; this method does not apply HideEmptyParameters
            // to the new items.
            Parameters.Clear();

            foreach (ParameterViewModel parameterViewModel in FamilyFactory.GetParameterViewModels(this))
            {
                Parameters.Add(parameterViewModel);
            }

            // Each view model that passes the check raises its own filtered event with the same
            // action and map, so a family with three shown types yields three events.
            EventAggregator.RaiseEvent(new FilteredFamilySymbolModifiedEvent
                                       {
                                           CollectionChangedAction   = @event.CollectionChangedAction, 
                                           FamilyIdToFamilySymbolsId = @event.FamilyIdToFamilySymbolsId
                                       });
        }

        #endregion
    }
}
