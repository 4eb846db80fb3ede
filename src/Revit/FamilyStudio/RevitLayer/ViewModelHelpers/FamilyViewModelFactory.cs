/*
 * Builds WPF view models for Revit families, family types and parameters, handing each one the
 * shared services and this factory as its converter. The Family overload of ToFamilyViewModel
 * wraps the family as a loaded FamilyObject and starts a background tag lookup. It then passes the
 * wrapped family to the IFamily overload, which builds the metadata and property view models. That
 * overload converts each family type through ToFamilyTypeViewModel(IFamilySymbol). Each type's
 * Parameters are filled by GetParameterViewModels, which drops duplicate names and four fixed
 * names and sets each row's visibility.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Alreto.Common.Utilities.Extensions;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.ViewModels;
using IParameter = Alreto.Revit.FamilyStudio.Abstract.IParameter;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Abstract;
using System.Threading.Tasks;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    internal class FamilyViewModelFactory : IFamilyVMConverter
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IFamilyManagementService _familyManagementService;
        private readonly IFamilySymbolManagementService _familySymbolManagementService;
        private readonly IWindowService _windowService;
        private readonly IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> _materialService;
        private readonly IDialogService _dialogService;
        private readonly IDispatcherService _dispatcherService;
        private readonly IProgressServiceLocator _progressServiceLocator;
        private readonly ILoadableElementPropertiesCacher _thumbnailCacher;
        private readonly IRevitWorkerService _revitWorkerService;

        public FamilyViewModelFactory(
            IEventAggregator eventAggregator,
            IFamilyManagementService familyManagementService,
            IFamilySymbolManagementService familySymbolManagementService,
            IWindowService windowService,
            IDispatcherService dispatcherService,
            IProgressServiceLocator progressServiceLocator,
            IRevitWorkerService revitWorkerService,
            ILoadableElementPropertiesCacher thumbnailCacher,
            IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> materialService,
            IDialogService dialogService)
        {
            _eventAggregator = eventAggregator;
            _familyManagementService = familyManagementService;
            _familySymbolManagementService = familySymbolManagementService;
            _windowService = windowService;
            _materialService = materialService;
            _dialogService = dialogService;
            _thumbnailCacher = thumbnailCacher;
            _dispatcherService = dispatcherService;
            _progressServiceLocator = progressServiceLocator;
            _revitWorkerService = revitWorkerService;
        }

        public FamilySymbolViewModel ToFamilyTypeViewModel(FamilySymbol familySymbol)
        {
            // Wraps the symbol together with its own Family, and marks both wrappers as loaded
            // content.
            FamilySymbolObject familySymbolObject = new(new FamilyObject(familySymbol.Family, RevitEntityType.Loaded), familySymbol,
                RevitEntityType.Loaded);
            return ToFamilyTypeViewModel(familySymbolObject);
        }

        /// <summary>
        /// The caller must have set Element, because the rows come from Element.Parameters, and
        /// HideEmptyParameters is read once to decide each row's initial visibility.
        /// </summary>
        public List<ParameterViewModel> GetParameterViewModels(FamilySymbolViewModel familySymbol)
        {
            List<ParameterViewModel> parameterViewModels = new();
            foreach (IParameter parameter in familySymbol.Element.Parameters)
            {
                // The first parameter with a given name wins and later ones with that name are
                // skipped, for example two "Width" parameters give one row; each check scans the
                // rows already built.
                if (parameterViewModels.Any(p => p.RevitParameter.Name == parameter.Name))
                    continue;

                // These four names are compared exactly and case-sensitively and never get a row.
                if (parameter.Name == "Type IfcGUID" || parameter.Name == "Family Name" || parameter.Name == "Type Name" || parameter.Name == "Category")
                    continue;

                ParameterViewModel parameterViewModel = ToParameterViewModel(parameter);
                // A row is shown unless the type hides empty parameters and this one is empty.
                parameterViewModel.IsVisible = !familySymbol.HideEmptyParameters || !parameter.HasEmptyValue;
                parameterViewModels.Add(parameterViewModel);
            }
            return parameterViewModels;
        }

        public FamilyViewModel ToFamilyViewModel(Family family)
        {
            var familyObject = new FamilyObject(family, RevitEntityType.Loaded);

            // Tags are filled in on a background task that is not awaited, so the view model built
            // below is handed them once the lookup has finished; the tag search reads the
            // family's own Tags, which the lookup sets.
            var tagsLookup = Task.Run(async () =>
            {
                familyObject.Tags = (await _familyManagementService.GetTags(familyObject)).Return;
            });

            var viewModel = ToFamilyViewModel(familyObject);
            // Replaces the whole Tags collection instead of adding to it, so anything bound to
            // Tags sees a new instance.
            tagsLookup.ContinueWith(_ => viewModel.Tags = new ObservableCollection<string>(familyObject.Tags),
                TaskContinuationOptions.OnlyOnRanToCompletion);
            return viewModel;
        }

        public FamilySymbolViewModel ToFamilyTypeViewModel(IFamilySymbol familySymbol)
        {
            // Passing this factory as the converter lets the type view model build parameter view
            // models with the same services.
            FamilySymbolViewModel viewModel = new(_eventAggregator,
                _windowService,
                _dispatcherService,
                _progressServiceLocator,
                _familyManagementService,
                _familySymbolManagementService,
                _revitWorkerService,
                _materialService,
                this,
                familySymbol)
            {
                Name = familySymbol.Name,
                Parameters = new ObservableCollection<ParameterViewModel>()
            };

            // GetParameterViewModels reads viewModel.Element and HideEmptyParameters, so it runs
            // only after the object initializer has finished.
            foreach (ParameterViewModel parameter in GetParameterViewModels(viewModel))
            {
                viewModel.Parameters.Add(parameter);
            }

            return viewModel;
        }

        public ParameterViewModel ToParameterViewModel(IParameter parameter)
        {
            return new ParameterViewModel(parameter, _materialService);
        }

        public FamilyViewModel ToFamilyViewModel(IFamily family)
        {
            // Metadata's tag list holds exactly one FamilyTag, named after the family's category.
            FamilyViewModel viewModel = new(
                _eventAggregator, _familyManagementService, _familySymbolManagementService, this, _dialogService,
                _windowService, _dispatcherService, _progressServiceLocator, _revitWorkerService, _thumbnailCacher, family)
            {
                Tags = new ObservableCollection<string>(family.Tags),
                Name = family.Name,
                Metadata = new ContentPropertyViewModel
                {
                    LoadedContent = family.Type == RevitEntityType.Loaded,
                    Tags = new ObservableCollection<FamilyTag>()
                    {
                        new FamilyTag()
                        {
                            Name = family.Category
                        }
                    }
                },
                Property = new FamilyPropertyViewModel(_eventAggregator)
                {
                    Category = family.Category,
                    LoadedContent = family.Type == RevitEntityType.Loaded,
                    Units = RevitCentral.Data.Doc.DisplayUnitSystem.ToString().FirstCharToUpper()
                }
            };

            // A family without types keeps FamilyTypes and SelectedFamilySymbolVM unset.
            if (family.FamilyTypes.Count == 0)
            {
                return viewModel;
            }
            viewModel.Property.FamilyTypes = new ObservableCollection<FamilySymbolViewModel>(
                family.FamilyTypes.Select(ToFamilyTypeViewModel));
            // The first type is marked selected in two places: as the property's selected view
            // model and through its own IsSelected flag.
            viewModel.Property.SelectedFamilySymbolVM = viewModel.Property.FamilyTypes.First();
            viewModel.Property.FamilyTypes.First().IsSelected = true;
            return viewModel;
        }
    }
}
