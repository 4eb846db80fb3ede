/*
 * Routed event arguments that hand the search text to FocusOutOmnibox handlers.
 */
using System;
using System.Windows;


namespace Alreto.Revit.FamilyStudio
{
	public class FocusOutOmniboxRoutedEventArgs : RoutedEventArgs
	{
		public string SearchClause { get; set; }

		public FocusOutOmniboxRoutedEventArgs( String searchClause )
		{
			this.SearchClause = searchClause;

		}
	}
}
