using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using Alreto.Common.RevitExtender;
using Serilog;

namespace Alreto.Revit.FamilyStudio.Services.DetailElements;

/// <summary>
///     Provides methods for retrieving and updating information related to detail views.
/// </summary>
public static class DetailViewService
{
    /// <summary>
    /// Stands in for parameters that have a value but format to an empty string, so every kept
    /// parameter shows some text.
    /// </summary>
    private const string NoValueParameter = "<Empty>";

    /// <summary>
    /// Gets the values of all parameters of the view that have a value.
    /// </summary>
    /// <param name="view">An instance of the <see cref="View"/>.</param>
    /// <returns>The dictionary in which the key is a parameter name, and the value is a parameter value.</returns>
    public static ReadOnlyDictionary<string, string> GetViewParameters(this View view)
    {
        Dictionary<string, string> requiredParameters = new();
        try
        {
            foreach (Parameter parameter in view!.Parameters)
            {
                if (parameter != null && parameter.HasValue)
                {
                    requiredParameters[parameter.Definition.Name] =
                        string.IsNullOrEmpty(parameter.AsValueString()) ? NoValueParameter : parameter.AsValueString();
                }
            }

            return new ReadOnlyDictionary<string, string>(requiredParameters);
        }
        catch (Exception e)
        {
            Log.Error(e, "Cant get Sheet on Title Parameter");
            return new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());
        }
    }

}
