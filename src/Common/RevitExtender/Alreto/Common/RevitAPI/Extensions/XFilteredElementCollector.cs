/*
 * Adds to a collector a filter that keeps elements whose given built-in parameter has exactly the
 * given string value.
 */
using Autodesk.Revit.DB;

namespace Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions
{
    static internal class XFilteredElementCollector
    {
        public static FilteredElementCollector WhereParameterAsStringEquals(this FilteredElementCollector collector, BuiltInParameter parameter, string parameterValue)
        {
            // The built-in parameter's enum value, cast to int, serves as the parameter's element
            // id.
            var parameterValueProvider = new ParameterValueProvider(new ElementId((int)parameter));

            FilterStringRuleEvaluator evaluator = new FilterStringEquals();

            ElementParameterFilter filter = new ElementParameterFilter(new FilterStringRule(parameterValueProvider, evaluator, parameterValue));

            return collector.WherePasses(filter);
        }
    }
}
