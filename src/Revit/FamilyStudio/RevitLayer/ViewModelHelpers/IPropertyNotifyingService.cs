/*
 * Contract that holds one notifiable object and raises NotifiableObjectChanged with it, plus Pause
 * and Unpause calls.
 */
namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    public interface IPropertyNotifyingService<T>
    {
        T NotifiableObject { get; set; }

        event EventHandler<T> NotifiableObjectChanged;

        void InitializeNotifiableObject();

        void Pause();
        void Unpause();
    }
}
