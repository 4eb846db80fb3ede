/*
 * Exposes one Revit parameter to the UI as a string, a bool and a material, and writes edits back
 * through IParameter. Each setter checks the parameter's storage or display type and ignores
 * values that do not fit, so only the matching view writes to the parameter. ReadOnly combines the
 * parameter's own read-only flag with its virtual type and an empty storage type.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers;
using System;
using System.Collections.ObjectModel;
using Alreto.Common.RevitAPI;
using Autodesk.Revit.DB;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public class ParameterViewModel : ObservableObject
    {
        private string? valueAsString;
        private MaterialViewModel valueAsMaterial = null!;
        private bool valueAsBool;
        private bool isSelected;
        private bool isVisible;
        private Guid guid;

        public string? ValueAsString
        {
            get { return valueAsString; }
            set 
            {
                // "<None>" and "<Empty>" are stored for display only and are never written to the
                // parameter.
                if(value is "<None>" or "<Empty>")
                {
                    SetProperty<string>(ref valueAsString, value);
                    return;
                }
                // Identical text writes nothing to the parameter.
                if(valueAsString == value)
                {
                    return;
                }
                // Integer and double values are stored and written only when the text parses; for
                // example "12.5" on an integer parameter fails int.TryParse, so the old text and
                // the parameter value both stay. Other storage types match no case and are
                // ignored.
                switch (RevitParameter.Value.StorageType)
                {
                    case ParameterValueType.Integer when int.TryParse(value, out var _):
                        SetProperty<string>(ref valueAsString, value);
                        RevitParameter.Set(Convert.ToInt32(value));
                        break;
                    case ParameterValueType.Double when double.TryParse(value, out var _):
                        SetProperty<string>(ref valueAsString, value);
                        RevitParameter.Set(Convert.ToDouble(value));
                        break;
                    // Strings need no parse check; the parameter is written before the field is
                    // updated.
                    case ParameterValueType.String:
                        RevitParameter.Set(value);
                        SetProperty<string>(ref valueAsString, value);
                        break;
                }
            }
        }

        public MaterialViewModel ValueAsMaterial
        {
            get => valueAsMaterial;
            set
            {
                // Returns when the parameter is not a material, the chosen view model has no
                // element, or that element's id already equals the parameter's element id.
                if (RevitParameter.Value.DisplayType != ParameterDisplayAs.Material ||
                    value.Material is null || value.Material.Id.IntegerValue == RevitParameter.Value.ElementID) return;
                SetProperty(ref valueAsMaterial, value);
                RevitParameter.SetElementId(value.Material.Id.IntegerValue);
                // Assigns the field rather than the setter, so the material name is not written
                // into the parameter as text.
                valueAsString = value.Material.Name;
            }
        }

        public bool ValueAsBool 
        { 
            get { return valueAsBool; }
            set 
            {
                // The bool is stored as integer 1 or 0; setting true when IntegerValue is already
                // 1 does nothing, as does any value on a non-bool parameter.
                if (RevitParameter.Value.DisplayType != ParameterDisplayAs.Bool || RevitParameter.Value.IntegerValue == (value ? 1 : 0)) return;
                SetProperty(ref valueAsBool, value);
                RevitParameter.Set(value ? 1 : 0);
                valueAsString = value ? "Yes" : "No";
            } 
        }

        /// <summary>
        /// Example: a parameter with StorageType None is read-only unless it is displayed as a
        /// material.
        /// </summary>
        public bool ReadOnly => RevitParameter.IsReadOnly ||
                                RevitParameter.Type == RevitEntityType.Virtual ||
                                (RevitParameter.Value.StorageType == ParameterValueType.None &&
                                 RevitParameter.Value.DisplayType != ParameterDisplayAs.Material);
        
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty<bool>(ref isSelected, value); }
        }
        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty<bool>(ref isVisible, value); }
        }
        public IParameter RevitParameter { get; set; }
        public IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> MaterialCollector { get; set; }

        public Guid GUID
        {
            get { return this.guid; }
            set { SetProperty<Guid>(ref guid, value); }
        }

        public ParameterViewModel(IParameter parameter, IPropertyNotifyingService<ObservableCollection<MaterialViewModel>> materialService)
        {
            this.RevitParameter = parameter;
            // Set through the fields so the constructor does not write the initial values back to
            // the parameter.
            this.valueAsString = RevitParameter.Value.StringValue;
            // True only for a bool parameter whose integer value is exactly 1.
            this.valueAsBool = this.RevitParameter.Value.DisplayType == ParameterDisplayAs.Bool && this.RevitParameter.Value.IntegerValue == 1;
            if(RevitParameter.Value.DisplayType == ParameterDisplayAs.Material)
            {
                // Fetches the element at the parameter's element id from RevitCentral.Data.Doc and
                // reuses the parameter's string value as the material name.
                this.valueAsMaterial = new()
                {
                    Material = RevitCentral.Data.Doc.GetElement(new ElementId(RevitParameter.Value.ElementID)),
                    Name = valueAsString,
                    ID = RevitParameter.Value.ElementID
                };
            }
            else ValueAsMaterial = new MaterialViewModel();
            MaterialCollector = materialService;
        }
    }
}
