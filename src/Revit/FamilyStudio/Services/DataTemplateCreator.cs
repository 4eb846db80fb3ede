/*
 * Builds WPF DataTemplates that each pair a view-model type with the view type given as the second
 * type argument, all produced through one DataTemplateManager.
 */
using Alreto.Common.WPFEssentials.FrameworkTemplates;
using Alreto.Revit.FamilyStudio.ViewModels;
using Alreto.Revit.FamilyStudio.Views;
using System.Collections.Generic;
using System.Windows;

namespace Alreto.Revit.FamilyStudio.Services
{
    public class DataTemplateCreator
    {
        /// <summary>
        /// The class holds no state, so constructing it does nothing beyond creating the instance.
        /// </summary>
        public DataTemplateCreator()
        {

        }

        /// <summary>
        /// Each call creates a fresh manager and a new list of nine templates, so callers never
        /// share instances; another view-model and view pairing is added as one more entry here.
        /// </summary>
        public List<DataTemplate> GetTemplates()
        {
            var manager = new DataTemplateManager();

            return new List<DataTemplate>
            {
                manager.CreateDataTemplate<OutOfLicenseViewModel, OutOfLicenseView>(),
                manager.CreateDataTemplate<OutOfBadgeBoundaryLimitViewModel, OutOfBadgeBoundaryLimitView>(),
                manager.CreateDataTemplate<ActiveDirectoriesViewModel, ActiveDirectoriesView>(),
                manager.CreateDataTemplate<FamilyLoadingViewModel, LoadFamilyView>(),
                manager.CreateDataTemplate<DatabaseSharedViewModel, BrowseDBView>(),
                manager.CreateDataTemplate<FamilySymbolPlacement, SelectFamilySymbolView>(),
                manager.CreateDataTemplate<FamilyBatchLoadingViewModel, FamilyBatchLoadView>(),
                manager.CreateDataTemplate<NoLoadedFamiliesForBatchLoadingVM, NoUnloadedFamiliesView>(),
                manager.CreateDataTemplate<AboutViewModel, AboutView>(),
            };
        }


    }
}
