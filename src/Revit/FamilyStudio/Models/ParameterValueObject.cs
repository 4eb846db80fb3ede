/*
 * Plain value snapshot filled by ParameterObject.GetValue; only the field matching StorageType
 * carries the parameter's typed value.
 */
using Alreto.Revit.FamilyStudio.Abstract;

namespace Alreto.Revit.FamilyStudio.Models
{
    public class ParameterValueObject : IParameterValue
    {
        public ParameterDisplayAs DisplayType { get; set; }
        public string StringValue { get; set; }
        public int ElementID { get; set; }
        public int IntegerValue { get; set; }
        public double DoubleValue { get; set; }
        public ParameterValueType StorageType { get; set; }

        public ParameterValueObject()
        {
            // -1 marks that no element id was read.
            ElementID = -1;
        }
    }
}
