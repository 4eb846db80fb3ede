using Alreto.Common.RevitAPI.Interfaces;
using Alreto.Common.WPFEssentials.Common;
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Revit.FamilyStudio.Services;
using Alreto.Revit.FamilyStudio.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    /// <summary>
    /// Relays change notifications from several family-list agents as one source.
    /// </summary>
    internal class RevitFamilyViewModelNotifyingCenter : ObservableObject, IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>
    {
        private ObservableCollection<FamilyViewModel> familyViewModels;

        public List<IPropertyNotifyingService<ObservableCollection<FamilyViewModel>>> NotifyingAgents { get; set; }
        public event EventHandler<ObservableCollection<FamilyViewModel>>? NotifiableObjectChanged;
        public ObservableCollection<FamilyViewModel> NotifiableObject { get => familyViewModels; set => SetProperty(ref familyViewModels, value); }

        public bool EditableOnly { get;  set; }
        public void InitializeNotifiableObject()
        {
            // NotifyingAgents must be set before this runs; each agent is initialised before its
            // event is subscribed, so its first load is not relayed.
            foreach (var agent in NotifyingAgents)
            {
                agent.InitializeNotifiableObject();

                agent.NotifiableObjectChanged += Agent_NotifiableObjectChanged;

            }



        }

        private void Agent_NotifiableObjectChanged(object? sender, ObservableCollection<FamilyViewModel> e)
        {
            // Passes the original agent as sender but sends this hub's NotifiableObject, not the
            // agent's collection, which is ignored here.
            NotifiableObjectChanged?.Invoke(sender, NotifiableObject);
        }


        public void Pause()
        {
            foreach (var agent in NotifyingAgents)
            {
                
                // Unsubscribing before pausing keeps this hub's subscription count matched with
                // Unpause.
                agent.NotifiableObjectChanged -= Agent_NotifiableObjectChanged;
                agent.Pause();
            }
        }

        public void Unpause()
        {
            
            foreach (var agent in NotifyingAgents)
            {
                agent.NotifiableObjectChanged += Agent_NotifiableObjectChanged;
                agent.Unpause();
            }
        }

     
    }
}
