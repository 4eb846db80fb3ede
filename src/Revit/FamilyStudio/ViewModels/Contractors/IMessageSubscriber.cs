using System.Threading.Tasks;

namespace Alreto.Revit.FamilyStudio.ViewModels.Contractors;

/// <summary>
/// Represents the contract for view models which need to listen to events from other user controls and for such cases there should be 
/// appropriate method defined which should be called when events are raised.
/// </summary>
internal interface IMessageSubscriber
{
    /// <summary>
    /// Updates the message variable which is surfaced on the main view context
    /// </summary>
    /// <param name="message">Message</param>
    /// <returns>Awaitable Task</returns>
    Task UpdateMessage(string message);

    /// <summary>
    /// Must be called when the view model is disposed, so it stops getting messages.
    /// </summary>
    void UnsubscribeMessageBus();
}
