/*
 * Base view model for a single IElement that keeps the element and a converter and exposes a
 * bindable Name. Name is copied from the element once at construction, so later edits to
 * Element.Name or a new Element leave it unchanged. The id passed to DatabaseViewModel is the hash
 * of the element's path for Virtual elements and the element's Id for every other type.
 */
using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.RevitLayer;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;

using Alreto.Revit.FamilyStudio.Services;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public abstract class ElementViewModel<T> : DatabaseViewModel where T : IElement
    {
        private string _name;

        public T Element { get; set; }
        public IFamilyVMConverter FamilyFactory { get; set; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        protected ElementViewModel(T element, IFamilyVMConverter familyFactory, IEventAggregator eventAggregator, IWindowService windowService,
            IDispatcherService dispatcherService, IProgressServiceLocator progressServiceLocator,
            IRevitWorkerService workerService)
            : base(eventAggregator, windowService, dispatcherService, progressServiceLocator, workerService, 
                element.Type == RevitEntityType.Virtual ? element.Path.GetHashCode() : element.Id) 
        {
            Element = element;
            Name = Element.Name;
            FamilyFactory = familyFactory;
        }
    }
}
