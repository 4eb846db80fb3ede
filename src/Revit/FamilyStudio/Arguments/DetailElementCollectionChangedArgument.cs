/*
 * EventArgs subclass carrying a DetailViewModel sequence and a CollectionChangedAction. They
 * default to an empty sequence and None, so an argument created without setting them holds no null
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alreto.Revit.FamilyStudio.Models.DetailElements;
using Alreto.Revit.FamilyStudio.Models.Enum;


namespace Alreto.Revit.FamilyStudio.Arguments
{
    public class DetailElementCollectionChangedArgument : EventArgs
    {
        public IEnumerable<DetailViewModel> UpdatedCollection { get; set; } = Enumerable.Empty<DetailViewModel>();

        public CollectionChangedAction CollectionChangedAction { get; set; } = CollectionChangedAction.None;

    }
}
