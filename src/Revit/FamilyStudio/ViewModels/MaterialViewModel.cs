/*
 * Wraps a Revit material element with a display name and an integer id so views can bind to it,
 * raising change notifications through SetProperty. Equality and hashing use only ID, so two
 * instances with different elements or names but the same ID compare equal and collapse to one
 * entry in sets or dictionaries.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Autodesk.Revit.DB;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public class MaterialViewModel : ObservableObject, IEquatable<MaterialViewModel>
    {
        private Element? material;
        private string? name;
        private int id;

        public Element? Material 
        {
            get { return material; }
            set { SetProperty(ref material, value); }
        }

        public string? Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public int ID
        {
            get { return id; }
            set { SetProperty(ref id, value); }
        }

        public MaterialViewModel()
        {
        }

        public bool Equals(MaterialViewModel? other)
        {
            return other is not null && ID.Equals(other.ID);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        /// <summary>
        /// Gives the same answer as the typed Equals, so collections using either overload agree;
        /// null or a different type is unequal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is MaterialViewModel other && ID.Equals(other.ID);
        }
    }
}
