/*
 * Gives DetailElementModel a concrete subtype, which documents hold in their DetailViewModels
 * list; all state and logic stay in the base class.
 */
using Alreto.Revit.FamilyStudio.Models.Documents;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;

namespace Alreto.Revit.FamilyStudio.Models.DetailElements
{
    /// <summary>
    /// <para><see cref="DetailElementModel"/></para> View model container
    /// </summary>
    [Serializable]
    public class DetailViewModel : DetailElementModel
    {
        /// <summary>
        /// viewType is passed on as the category name, and the base constructor then derives the
        /// image path and hash from these values.
        /// </summary>
        public DetailViewModel(string viewType, 
                               string name, 
                               ReadOnlyDictionary<string, string> viewParameters, 
                               long revitId,
                               DocumentContainer documentOwner, DetailElementType detailElementType) : base(viewType, name, viewParameters, revitId, documentOwner, detailElementType)
        {
        }
        [JsonConstructor]
        public DetailViewModel()
        { 
        }
    }
}
