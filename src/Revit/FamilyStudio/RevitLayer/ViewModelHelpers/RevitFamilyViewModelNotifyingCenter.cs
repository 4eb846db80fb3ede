/*
 * Combines two notifying centers, one for loaded and one for virtual families, behind one family
 * view model collection. The constructor builds both, hands each this center and the shared
 * services, and keeps them in NotifyingAgents. InitializeNotifiableObject initializes each agent
 * and then listens to it, passing any agent change on as a change of this center's own collection.
 * Pause and Unpause forward to every agent while detaching and reattaching that listener.
 */
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Persistence.AbstractDB;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    internal class RevitFamilyViewModelNotifyingCenter : ObservableObject, IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>
    {
        /// <summary>
        /// Holds the loaded-family center first and the virtual-family center second, which is the
        /// order in which initialization, pausing and unpausing run.
        /// </summary>
        public List<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>> NotifyingAgents { get; set; }
        private ObservableCollection<FamilyViewModel> familyViewModels;
        public event EventHandler<ObservableCollection<FamilyViewModel>> NotifiableObjectChanged;
        public ObservableCollection<FamilyViewModel> NotifiableObject
        {
            get => familyViewModels;
            set => SetProperty(ref familyViewModels, value);
        }
        public bool EditableOnly { get; set; } = true;
        public RevitFamilyViewModelNotifyingCenter(IEventAggregator eventAggregator,
            IRepository<IFamily, int> repo, IDatabaseManager<(List<IFamily>, List<IFamily>, List<IFamily>), object> databaseManager,
            IFamilyCollectionService familyCollector, IFamilySymbolManagementService familySymbolManager, IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> materialNotifier,
            IFamilyManagementService familyManager, IFamilyVMConverter familyVMFactory, IDialogService dialogService, IWindowService windowService)
        {
            NotifyingAgents = new List<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>>();
            // Created before the agents so that they receive a center whose collection already
            // exists.
            NotifiableObject = new ObservableCollection<FamilyViewModel>();
            var loadedFMNotificationCenter = new LoadedFamilyViewModelNotifyingCenter(this, materialNotifier, eventAggregator, familyCollector, familySymbolManager, familyManager, familyVMFactory, dialogService, windowService);
            var virtualFMNotificationCenter = new VirtualFamilyViewModelNotifyingCenter(this, materialNotifier, eventAggregator, repo, databaseManager, familySymbolManager, familyManager, familyVMFactory, windowService, dialogService);
            NotifyingAgents.Add(loadedFMNotificationCenter);
            NotifyingAgents.Add(virtualFMNotificationCenter);
        }
        public void InitializeNotifiableObject()
        {
            foreach (var agent in NotifyingAgents)
            {
                agent.InitializeNotifiableObject();
                // The handler is attached after the agent's initialization, so changes raised
                // while an agent is initializing are not forwarded.
                agent.NotifiableObjectChanged += Agent_NotifiableObjectChanged;
            }
        }

        private void Agent_NotifiableObjectChanged(object sender, ObservableCollection<FamilyViewModel> e)
        {
            // The agent stays the sender, but the payload is this center's collection rather than
            // the agent's, so listeners always receive the combined collection.
            NotifiableObjectChanged?.Invoke(sender, NotifiableObject);
        }
        public void Pause()
        {
            foreach (var agent in NotifyingAgents)
            {
                // The handler is removed before the agent pauses, so nothing the agent raises
                // while pausing reaches listeners.
                agent.NotifiableObjectChanged -= Agent_NotifiableObjectChanged;
                agent.Pause();
            }
        }
        public void Unpause()
        {
            foreach (var agent in NotifyingAgents)
            {
                // This reverses Pause: the handler is attached before the agent resumes.
                agent.NotifiableObjectChanged += Agent_NotifiableObjectChanged;
                agent.Unpause();
            }
        }
    }
}
