namespace Alreto.Revit.FamilyStudio;

/// <summary>
///     Handles the routed event raised when the focus leaves the omnibox
/// </summary>
public delegate void FocusOutOmniboxRoutedEventHandler(object sender, FocusOutOmniboxRoutedEventArgs e);
