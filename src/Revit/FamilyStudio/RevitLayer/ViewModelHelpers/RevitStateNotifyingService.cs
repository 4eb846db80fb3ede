/*
 * Tracks whether Revit has no open model by setting a flag on UI application status changes and
 * reporting the shared state object to listeners.
 */
using Autodesk.Revit.DB.Events;
using Alreto.Common.RevitAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    public class RevitState : ObservableObject
    {
        private bool emptyModel;
        public bool EmptyModel { get => emptyModel; set => SetProperty(ref emptyModel, value); }
    }
    public class RevitStateNotifyingService : ObservableObject, IPropertyNotifyingService<RevitState>
    {
        RevitState revitState;
        public event EventHandler<RevitState> NotifiableObjectChanged;
        public RevitState NotifiableObject { get => revitState; set => SetProperty(ref revitState, value); }
        public RevitStateNotifyingService()
        {
            RevitCentral.Data.UIAppStatusChanged += Data_UIAppStatusChanged;
            NotifiableObject = new RevitState();
        }

        private void Data_UIAppStatusChanged(object sender, EventArgs e)
        {
            // Only a DocumentClosingEventArgs sets EmptyModel to true, and any other status change
            // sets it back to false. The existing instance is changed in place, so RevitState
            // raises PropertyChanged for EmptyModel while NotifiableObject stays the same object.
            NotifiableObject.EmptyModel = e is DocumentClosingEventArgs ? true : false;
            NotifiableObjectChanged?.Invoke(this, NotifiableObject);
        }

        public void InitializeNotifiableObject()
        {
            // Replaces the state with a fresh instance whose EmptyModel is false; later status
            // changes update whichever instance is current.
            NotifiableObject = new RevitState();
        }

        public void Pause()
        {
            RevitCentral.Data.UIAppStatusChanged -= Data_UIAppStatusChanged;
        }
        public void Unpause()
        {
            RevitCentral.Data.UIAppStatusChanged += Data_UIAppStatusChanged;
        }
    }
}
