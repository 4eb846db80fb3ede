/*
 * Places, validates, renames, duplicates, deletes and selects family types in the active Revit
 * document. It takes IFamilySymbol models and turns loaded ones into Revit FamilySymbol objects
 * through IFamilyUtilities.GetLoadedFamilySymbol. Each operation branches on the model's
 * RevitEntityType: Loaded types go to Revit, while other types either return early with a result
 * that needs no document change or, for placement, are first loaded from their family file on
 * disk. Duplicate and SelectInstancesOfType run inside named RevitContextUtilities transactions,
 * and the async operations report back through GenericDoableOperationResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Alreto.Common.RevitExtender;
using Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitAPI.Extensions.OperationsResults;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.ViewModels;

namespace Alreto.Revit.FamilyStudio.RevitLayer
{
    internal class FamilySymbolManager : IFamilySymbolManagementService, IElementRenamingService<IFamilySymbol>
    {
        /// <summary>
        /// Loaded types are placed straight away. Any other type needs its family file on disk, and
        /// gets a failed result with nothing loaded when that path does not exist.
        /// </summary>
        public async Task<GenericDoableOperationResult> PlaceFamilyTypeAsync(IFamilySymbol familyType)
        {
            switch (familyType.Type)
            {
                case RevitEntityType.Loaded:
                    return await IFamilyUtilities.GetLoadedFamilySymbol(familyType).PromptPlacement();
                default:
                    if (File.Exists(familyType.Family.Path))
                    {
                        var loadingOptions = new FamilyStudioLoadingOptions(Host.Instance.GetService<IDialogService>(), Host.Instance.GetService<IWindowService>(), new FamilyLoadingViewModel("Family Already Exists") { FamilyName = familyType.Family.Name });
                        // Reuse the type if it is already in the document, so the file is only
                        // loaded when the family or the type is absent.
                        var family = Host.Instance.GetService<IFamilyManagementService>().RetrieveRevitFamily(familyType.Family);
                        FamilySymbol familySymbol = null;

                        // Either the family is absent or none of its types carries the requested
                        // name. For example, the family is loaded with types A and B but type C is
                        // requested. In that case only that type is loaded from the file, using
                        // the loading options built above with the dialog and window services.
                        if (family == null || ((Family)family).GetFamilySymbols().All(fs => fs.Name != familyType.Name))
                        {
                            var fs = await XDocumentLoading.LoadFamilySymbol(RevitCentral.Data.Doc, familyType.Family.Path, familyType.Name, loadingOptions);
                            familySymbol = fs.Return;
                        }
                        else
                            familySymbol = ((Family)family).GetFamilySymbols().FirstOrDefault(fs => fs.Name == familyType.Name);
                        // A null symbol, from a failed load or a lookup miss, ends in a failed
                        // result instead of a placement prompt.
                        return familySymbol != null ? await familySymbol.PromptPlacement() : new GenericDoableOperationResult() { OperationSucceeded = false };
                    }
                    
                    return new GenericDoableOperationResult() { OperationSucceeded = false };
            }
        }

        /// <summary>
        /// Answers whether the active view can take an instance of the type, putting a user-facing
        /// message in reason when it cannot. The checks run in a fixed order, and the first one
        /// that matches decides the message.
        /// </summary>
        public bool CanPlaceFamilySymbol(IFamilySymbol familySymbol, out string reason)
        {
            // These are matched as case-insensitive substrings of the category name, so a category
            // containing "grid heads" or "spot elevation" is refused in every view.
            var typesCategoriesToAvoidForPlacement = new List<string>(6) { "Section Marks", "Elevation Marks", "View Titles", "Grid Heads", "Callout Heads", "Spot Elevation" };
            var modelIncompatibleCategories = new List<BuiltInCategory>(3)
            {
                BuiltInCategory.OST_DetailComponents,
                (BuiltInCategory)(-2009514),
                (BuiltInCategory)(-2005028)
            };

            const string placementImpossibleForModelFamilyType = "Placement Impossible: Model-type families cannot be inserted in draft, detail, section, elevation, or sheet views.";
            const string placementImpossibleForProjectsType = "Placement Impossible: Mark-type families and profiles cannot be inserted directly in a project.";
            const string viewTypeImpossiblityReason = "Placement Impossible: View and annotation type families cannot be inserted in 3D views.";
            const string placementImpossibility = "Placement Impossible: Revit cannot place this family. Check that your active view or settings allow placement of this family.";
            const string genericValidationReason = "Placement Impossible: Generic model-type families cannot be inserted in drafting views.";

            // Virtual types have no Revit element to inspect, so they pass without any view
            // checks.
            if (familySymbol.Type == RevitEntityType.Virtual)
            {
                reason = string.Empty;
                return true;
            }

            var loadedSymbol = IFamilyUtilities.GetLoadedFamilySymbol(familySymbol);
            var activeView = RevitCentral.Data.UiDoc.Application?.ActiveUIDocument?.ActiveGraphicalView;

            var canPlaceTypeWithViews = RevitCentral.Data.UiDoc.CanPlaceElementType(loadedSymbol);

            // No graphical view, a type without a category, or a refusal from CanPlaceElementType
            // all give the general message. The later checks dereference Category, so this guard
            // has to stay ahead of them.
            if (activeView == null || loadedSymbol.Category == null || !canPlaceTypeWithViews)
            {
                reason = placementImpossibility;
                return false;
            }

            var categoryIsModelInCompatible = modelIncompatibleCategories.Contains((BuiltInCategory)loadedSymbol.Category.Id.IntegerValue);
            var isGenericModelType = (loadedSymbol.Category.Id.IntegerValue == (long)BuiltInCategory.OST_GenericModel);
            var isModelType = (loadedSymbol.Category.CategoryType == CategoryType.Model);
            var isAnnotationType = loadedSymbol.Category.CategoryType == CategoryType.Annotation;

            if (typesCategoriesToAvoidForPlacement.Any(c => loadedSymbol.Category.Name.ToLower().Contains(c.ToLower())))
            {
                reason = placementImpossibleForProjectsType;
                return false;
            }

            // In a 3D view, annotation types and types whose category is in
            // modelIncompatibleCategories are refused.
            if (activeView is View3D && (categoryIsModelInCompatible || isAnnotationType))
            {
                reason = viewTypeImpossiblityReason;
                return false;
            }

            // This runs before the section/drafting/sheet rule, which exempts generic models. As a
            // result, a generic model is refused in a drafting view but allowed in a section or on
            // a sheet.
            if (isGenericModelType && activeView is ViewDrafting)
            {
                reason = genericValidationReason;
                return false;
            }

            // Example: a furniture type (a model category, not generic) in a section view reaches
            // this point and is refused with the model-type message.
            if (activeView is ViewSection || activeView is ViewDrafting || activeView is ViewSheet)
            {
                if (isModelType && !isGenericModelType)
                {
                    reason = placementImpossibleForModelFamilyType;
                    return false;
                }
            }

            reason = string.Empty;
            return true;
        }

        /// <summary>
        /// Virtual types report success without any Revit call. Loaded types report the boolean
        /// returned by the Rename extension.
        /// </summary>
        public async Task<GenericDoableOperationResult> Rename(IFamilySymbol familySymbol, string value)
        {
            if(familySymbol.Type == RevitEntityType.Virtual)
                return new GenericDoableOperationResult { OperationSucceeded = true, };
            
            var status = await IFamilyUtilities.GetLoadedFamilySymbol(familySymbol).Rename(value);
            return new GenericDoableOperationResult { OperationSucceeded = status };
        }

        /// <summary>
        /// Virtual types come back unchanged as a successful result, and no new type is made.
        /// </summary>
        public Task<GenericDoableOperationResult<IFamilySymbol>> Duplicate(IFamilySymbol familySymbol, string name)
        {
            if (familySymbol.Type == RevitEntityType.Virtual)
                return Task.Run(() => new GenericDoableOperationResult<IFamilySymbol>
                {
                    OperationSucceeded = true,
                    Return = familySymbol,
                });

            return RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
                {
                    var symbol = IFamilyUtilities.GetLoadedFamilySymbol(familySymbol);
                    var familyType = symbol.Duplicate(name);
                    // The duplicate is looked up again by exact name in the family's type list, so
                    // the returned model wraps a FamilySymbol. Success itself depends only on
                    // Duplicate having returned an element.
                    var duplicatedSymbol = symbol.Family.GetFamilySymbols().FirstOrDefault(fs => fs.Name.Equals(name));
                    var fSymbol = new FamilySymbolObject(familySymbol.Family, duplicatedSymbol, RevitEntityType.Loaded);
                    return new GenericDoableOperationResult<IFamilySymbol> { OperationSucceeded = familyType is not null, Return = fSymbol };
                },
                RevitCentral.Data.Doc, $"Duplicate {familySymbol.Name}");
        }

        /// <summary>
        /// Non-loaded types are skipped because they have no element to delete. The result is
        /// marked successful, and any per-element exceptions travel in Exception alongside the
        /// deletion result.
        /// </summary>
        public async Task<GenericDoableOperationResult<ElementsDeletionResult>> DeleteFamilySymbols(List<IFamilySymbol> symbols)
        {
            var result = await symbols.Where(f => f.Type == RevitEntityType.Loaded).
                Select(f => IFamilyUtilities.GetLoadedFamilySymbol(f)).Delete();
            return new GenericDoableOperationResult<ElementsDeletionResult> { Exception = result.Exceptions, OperationSucceeded = true, Return = result };
        }
        
        /// <summary>
        /// For loaded types, this collects instances in the active view or in the whole project and
        /// selects them in the active UI document. Other types get a successful result with Return
        /// left unset.
        /// </summary>
        public Task<GenericDoableOperationResult<List<ElementId>>> SelectInstancesOfType(IFamilySymbol symbol, bool inActiveViewOnly = false) =>
                symbol.Type == RevitEntityType.Loaded
                    ? RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
                    {
                        var fSymbol = IFamilyUtilities.GetLoadedFamilySymbol(symbol);
                        var collector = inActiveViewOnly ? fSymbol.GetElementsInCurrentView() : fSymbol.GetElementsInProject();
                        // A failed collection returns a failed result holding an empty list and
                        // leaves the selection untouched.
                        if (!collector.OperationSucceeded)
                        {
                            return new GenericDoableOperationResult<List<ElementId>>()
                            {
                                OperationSucceeded = false,
                                Return = new()
                            };
                        }
                        
                        var elements = collector.Return.Select(elem => elem.Id).ToList();
                        // When nothing matches, the current selection is left as it is instead of
                        // being cleared.
                        if (elements.Count != 0)
                        {
                            RevitCentral.Data.UiApp.ActiveUIDocument.Selection.SetElementIds(elements);
                            RevitCentral.Data.Doc.Regenerate();
                        }

                        return new GenericDoableOperationResult<List<ElementId>>
                        {
                            OperationSucceeded = true,
                            Return = elements
                        };
                    }, RevitCentral.Data.Doc, $"Select Instance {symbol.Name}")
                    : Task.Run(() =>
                    {
                        return new GenericDoableOperationResult<List<ElementId>>() { OperationSucceeded = true };
                    });
        
        /// <summary>
        /// Gathers every instance of a loaded type across the project without opening a
        /// transaction. Non-loaded types get a successful result with no list.
        /// </summary>
        public Task<GenericDoableOperationResult<List<Autodesk.Revit.DB.Element>>> GetInstances(IFamilySymbol symbol) =>
            symbol.Type == RevitEntityType.Loaded
                ? RevitContextUtilities.DoInRevitContextAsync(() =>
                {
                    var fSymbol = IFamilyUtilities.GetLoadedFamilySymbol(symbol);
                    var elements = fSymbol.GetElementsInProject();
                    return new GenericDoableOperationResult<List<Autodesk.Revit.DB.Element>>
                    {
                        Return = elements.Return,
                        OperationSucceeded = true
                    };
                })
                : Task.Run(() => new GenericDoableOperationResult<List<Autodesk.Revit.DB.Element>>()
                {
                    OperationSucceeded = true,
                });
    }
}
