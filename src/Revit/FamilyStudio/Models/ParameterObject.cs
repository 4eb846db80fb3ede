/*
 * Wraps one Revit parameter as a name, a read-only flag, an entity type and a value snapshot built
 * by GetValue. The Set overloads and SetElementId write to the wrapped parameter through
 * DoInRevitContextWithTransactionAsync on RevitCentral.Data.Doc. They change the snapshot only
 * when the write reports success. Objects made with the parameterless constructor have no wrapped
 * parameter, so their writes do nothing.
 */
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Alreto.Revit.FamilyStudio.Abstract;
using Autodesk.Revit.DB;
using System;

namespace Alreto.Revit.FamilyStudio.Models
{
    public class ParameterObject : IParameter
    {
        /// <summary>
        /// Null after the parameterless constructor; every write method checks for that and
        /// returns.
        /// </summary>
        private readonly Parameter parameter;

        /// <summary>
        /// Placeholder written into StringValue when Revit returns no value string, and one of the
        /// values HasEmptyValue treats as empty.
        /// </summary>
        public const string EmptyString = "<Empty>";
        public const string NoneString = "<None>";
        public string Name { get; set; }
        public IParameterValue Value { get; set; }
        public RevitEntityType Type { get; set; }
        public bool IsReadOnly { get; set; }
        // Check if Parameter have Empty value 
        public bool HasEmptyValue
        {
            get
            {
                return string.IsNullOrEmpty(Value.StringValue) ||
                       Value.StringValue.ToLower() == EmptyString.ToLower() ||
                       Value.StringValue.ToLower() == NoneString.ToLower();
            }
        }

        public ParameterObject()
        {
        }

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="parameter">Revit Api Parameter</param>
        public ParameterObject(Parameter parameter, RevitEntityType type)
        {
            //Get the name of the parameter
            Name = parameter.Definition.Name;

            this.parameter = parameter;
            IsReadOnly = parameter.IsReadOnly;
            // Type must be set before GetValue, which reads it to decide how ElementId parameters
            // are stored.
            Type = type;
            Value = GetValue(parameter);
        }

        /// <summary>
        /// Get Revit Api Parameter value as ParameterValueObject 
        /// </summary>
        /// <param name="parameter">Revit Api Parameter</param>
        /// <returns>Converted parameter</returns>
        private IParameterValue GetValue(Parameter parameter)
        {
            // Starts as text holding the value string or the placeholder. The storage-type
            // branches below then add the typed value, so StringValue keeps a readable form for
            // every type.
            var value = new ParameterValueObject()
            {
                StringValue = string.IsNullOrEmpty(parameter.AsValueString()) ? EmptyString : parameter.AsValueString(),
                DisplayType = ParameterDisplayAs.Text
            };

            switch (parameter.StorageType)
            {
                case StorageType.Integer:
                    // Yes/No parameters are stored as integers in Revit, so only the spec type
                    // marks them for display as Bool.
                    if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                    {
                        value.DisplayType = ParameterDisplayAs.Bool;
                    }
                    value.IntegerValue = parameter.AsInteger();
                    value.StorageType = ParameterValueType.Integer;
                    break;
                case StorageType.Double:
                    value.DoubleValue = parameter.AsDouble();
                    value.StorageType = ParameterValueType.Double;
                    break;
                case StorageType.String:
                    value.StringValue = string.IsNullOrEmpty(parameter.AsValueString()) ? EmptyString : parameter.AsValueString();
                    value.StorageType = ParameterValueType.String;
                    break;
                case StorageType.ElementId:
                    // Element ids are read only for loaded entities. Otherwise only the text form
                    // is kept, ElementID stays at -1, and StorageType keeps its default.
                    if (Type == RevitEntityType.Loaded)
                    {
                        if (parameter.Definition.GetDataType() == SpecTypeId.Reference.Material)
                        {
                            // Material references get their own display type so the value can be
                            // shown as a material.
                            value.DisplayType = ParameterDisplayAs.Material;
                        }
                        value.StorageType = ParameterValueType.ElementID;
                        value.ElementID = parameter.AsElementId().IntegerValue;
                    }
                    else
                    {
                        value.StringValue = string.IsNullOrEmpty(parameter.AsValueString()) ? EmptyString : parameter.AsValueString();
                    }
                    break;
                default:
                    value.StringValue = string.IsNullOrEmpty(parameter.AsValueString()) ? EmptyString : parameter.AsValueString();
                    break;
            }

            return value;
        }

        /// <summary>
        /// Set Value for Api Parameter
        /// </summary>
        /// <param name="value">New Str value</param>
        public async void Set(string value)
        {
            // Virtual entities and wrappers without a parameter never write, and the snapshot
            // stays as it is.
            if (Type == RevitEntityType.Virtual || parameter == null)
            {
                return;
            }

            // The call is awaited, so the snapshot below is updated only after the transaction
            // returns, and only when Parameter.Set returned true.
            var result = await RevitContextUtilities.DoInRevitContextWithTransactionAsync(() => new GenericDoableOperationResult<bool>
            {
                OperationSucceeded = parameter.Set(value)
            }, RevitCentral.Data.Doc, "paramSet");

            if (!result.OperationSucceeded) return;
            Value.StringValue = value;
        }

        /// <summary>
        /// Set Element id value for Api parameter
        /// </summary>
        /// <param name="id">id param</param>
        public async void SetElementId(int id)
        {
            if (Type == RevitEntityType.Virtual || parameter == null)
            {
                return;
            }
            // The int is wrapped in an ElementId. On success only ElementID in the snapshot
            // changes, while StringValue and DisplayType keep their old values.
            var result = await RevitContextUtilities.DoInRevitContextWithTransactionAsync(() => new GenericDoableOperationResult<bool>
            {
                OperationSucceeded = parameter.Set(new ElementId(id))
            }, RevitCentral.Data.Doc, "paramSet");
            if (!result.OperationSucceeded) return;
            Value.ElementID = id;
        }

        /// <summary>
        /// Set Value for Api Parameter
        /// </summary>
        /// <param name="value">New Double value</param>
        public async void Set(double value)
        {
            if (Type == RevitEntityType.Virtual || parameter == null)
            {
                return;
            }
            var result = await RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
            {
                // The double is the number shown and typed in the grid, so it is written through
                // SetValueString in the document's display units; the snapshot keeps the internal
                // value Revit then holds, as GetValue reads it.
                var isSet = parameter.SetValueString(value.ToString());
                return new GenericDoableOperationResult<double> { OperationSucceeded = isSet, Return = parameter.AsDouble() };
            }, RevitCentral.Data.Doc, "paramSet");
            if (!result.OperationSucceeded) return;
            Value.DoubleValue = result.Return;
        }

        /// <summary>
        /// Set Value for Api Parameter
        /// </summary>
        /// <param name="value">New Int value</param>
        public async void Set(int value)
        {
            if (Type == RevitEntityType.Virtual || parameter == null)
            {
                return;
            }
            // Writes the integer as is, with no unit conversion, unlike the double overload.
            var result = await RevitContextUtilities.DoInRevitContextWithTransactionAsync(() => new GenericDoableOperationResult<bool>
            {
                OperationSucceeded = parameter.Set(value)
            }, RevitCentral.Data.Doc, "paramSet");
            if (!result.OperationSucceeded) return;
            // Only IntegerValue is refreshed; StringValue still holds the text read when the
            // object was built.
            Value.IntegerValue = value;
        }

    }
}
