/*
 * Builds an in-memory description of a Revit family and its types, either from a family loaded in
 * the open document or, as a virtual entry, from a FamilyManager and a file path. Each
 * FamilySymbolObject it creates points back to this object and copies its Type, and virtual
 * entries also pass on their Path. Loaded entries keep the Revit element id, which Refresh uses to
 * read the current name and types back from RevitCentral.Data.Doc. Virtual entries are never
 * refreshed.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitAPI.Extensions;
using Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions;
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.PluginsInfo;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

namespace Alreto.Revit.FamilyStudio.Models
{
    public class FamilyObject : IFamily
    {
        public string Category { get; set; }
        public List<IFamilySymbol> FamilyTypes { get; set; }

        public string Name { get; set; }
        public long Id { get; set; }
        public RevitEntityType Type { get; set; }
        public string Path { get; set; }
        public string DirectoryPath { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string Version { get; set; }
        public List<string> Tags { get; set; }
        public string IconPath { get; set; }
        public bool SharedSource { get; set; }

        /// <summary>
        /// Leaves the scalar properties at their defaults but makes sure FamilyTypes and Tags are
        /// never null.
        /// </summary>
        public FamilyObject()
        {
            FamilyTypes = new List<IFamilySymbol>();
            Tags = new List<string>();
        }

        public FamilyObject(Family loadedFamily, RevitEntityType type)
        {
            Type = type;
            FamilyTypes =
                loadedFamily
                    .GetFamilySymbols()
                    .Select(fs => new FamilySymbolObject(this, fs, type))
                    .Cast<IFamilySymbol>()
                    .ToList();
            Category = loadedFamily.FamilyCategory.Name;
            Name = loadedFamily.Name;
            Version = RevitCentral.Data.RevitVersion;
            Tags = new List<string>();
            // Stores the Revit element id, which Refresh later casts back to int to find the
            // element.
            Id = loadedFamily.Id.IntegerValue;
        }

        public FamilyObject(FamilyManager familyManager, string name, string category, string path)
        {
            Name = name;
            Category = category;
            Path = path;
            // Name, Path and Type must be set before GetFamilySymbols runs, because each symbol
            // copies them.
            Type = RevitEntityType.Virtual;

            FamilyTypes = GetFamilySymbols(familyManager);

            // The id is a string hash of the name plus the path, so two entries with the same name
            // and path share an id.
            Id = (Name + Path).GetHashCode();
            Tags = new List<string>();
        }

        private List<IFamilySymbol> GetFamilySymbols(FamilyManager familyManager)
        {
            List<IFamilySymbol> result = new List<IFamilySymbol>();

            foreach (FamilyType familyType in familyManager.Types)
            {
                // A type whose name is empty or a single space takes the family name, so an
                // unnamed type in family "Door" becomes "Door". Its Id still hashes the raw type
                // name together with the path.
                FamilySymbolObject familySymbol = new FamilySymbolObject()
                {
                    Family = this,
                    Path = this.Path,
                    Type = this.Type,
                    Name = familyType.Name == string.Empty || familyType.Name == " " ? this.Name : familyType.Name,
                    Id = (familyType.Name + this.Path).GetHashCode(),
                    Parameters = GetParameterValues(familyType, familyManager.Parameters)
                };

                result.Add(familySymbol);
            }

            return result;
        }

        private List<IParameter> GetParameterValues(FamilyType type, FamilyParameterSet parameterSet)
        {
            List<IParameter> result = new List<IParameter>();

            foreach (FamilyParameter param in parameterSet)
            {
                // Yes/No parameters are shown as a switch and also carry their integer value.
                // Every parameter keeps its text form, using an empty string when Revit returns
                // none.
                var isBool = param.Definition.GetDataType() == SpecTypeId.Boolean.YesNo;

                ParameterValueObject pvo = new ParameterValueObject()
                {
                    StorageType = ParameterValueType.String,
                    DisplayType = isBool ? ParameterDisplayAs.Switch : ParameterDisplayAs.Text,
                    StringValue = type.AsValueString(param) ?? string.Empty,
                };

                if (isBool)
                {
                    if (type.AsInteger(param) is not null)
                    {
                        pvo.IntegerValue = type.AsInteger(param).Value;
                    }
                }

                ParameterObject parameterObject = new ParameterObject()
                {
                    Name = param.Definition.Name,
                    Type = this.Type,
                    IsReadOnly = true,
                    Value = pvo
                };

                result.Add(parameterObject);
            }

            return result;
        }

        /// <summary>
        /// Virtual entries, and ids that no longer resolve to a Family, leave the object unchanged.
        /// </summary>
        public void Refresh()
        {
            if (Type == RevitEntityType.Virtual)
                return;

            var family = RevitCentral.Data.Doc.GetElement(new ElementId((int)Id)) as Family;

            if (family is null)
                return;

            Name = family.Name;
            // The list is cleared and refilled rather than replaced, so anything holding the
            // FamilyTypes reference sees the new types. Category is not read again.
            FamilyTypes.Clear();

            foreach (var item in family
                        .GetFamilySymbols()
                        .Select(familyType => new FamilySymbolObject(this, familyType, Type)))
            {
                FamilyTypes.Add(item);
            }
        }
    }
}
