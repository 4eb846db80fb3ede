/*
 * Describes one family type and its parameters, either built by hand as a virtual entry or copied
 * from a FamilySymbol in the open document. Loaded symbols keep the Revit element id, so Refresh
 * can reload their name and parameters from RevitCentral.Data.Doc.
 */
using Autodesk.Revit.DB;
using Alreto.Revit.FamilyStudio.Abstract;
using Serilog;
using System.Collections.Generic;

namespace Alreto.Revit.FamilyStudio.Models
{
    public class FamilySymbolObject : IFamilySymbol
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string DirectoryPath { get; set; }
        public long Id { get; set; }
        public List<IParameter> Parameters { get; set; }
        public IFamily Family { get; set; }
        public RevitEntityType Type { get; set; }

        public FamilySymbolObject(IFamily family)
        {
            Family = family;
            Type = RevitEntityType.Virtual;
            Parameters = new List<IParameter>();
        }

        /// <summary>
        /// Chains to the one-argument constructor with no owning family, which gives a virtual
        /// symbol with an empty parameter list.
        /// </summary>
        public FamilySymbolObject() : this(null)
        {
        }

        public FamilySymbolObject(IFamily family, FamilySymbol loadedSymbol, RevitEntityType type)
        {
            Family = family;
            Type = type;

            Name = loadedSymbol.Name;
            Id = loadedSymbol.Id.IntegerValue;
            // family must be non-null here. Only virtual symbols keep the family's file path;
            // loaded ones get an empty string.
            DirectoryPath = family.DirectoryPath;
            Path = type == RevitEntityType.Virtual ? family.Path : string.Empty;
            Parameters = new List<IParameter>();

            // If reading a parameter throws, the error is logged and the symbol keeps only the
            // parameters copied before the failure.
            try
            {
                foreach (Parameter parameter in loadedSymbol.Parameters)
                {
                    ParameterObject p = new ParameterObject(parameter, type);
                    Parameters.Add(p);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Cant append parameters to family symbol");
            }
        }

        public void Refresh()
        {
            if (Type == RevitEntityType.Virtual)
                return;

            var familySymbol = Common.RevitAPI.RevitCentral.Data.Doc.GetElement(new ElementId((int)Id)) as FamilySymbol;

            if (familySymbol is null)
                return;

            Name = familySymbol.Name;

            // No catch surrounds this copy, so an exception reaches the caller with Parameters
            // cleared or only partly refilled.
            Parameters.Clear();

            foreach (Parameter parameter in familySymbol.Parameters)
            {
                ParameterObject p = new ParameterObject(parameter, Type);
                Parameters.Add(p);
            }
        }
    }
}
