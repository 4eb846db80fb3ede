/*
 * Holds a bindable list of family tags and a loaded-content flag, and each setter raises a change
 * notification through SetProperty so bound views refresh when either value is replaced.
 */
using Alreto.Revit.FamilyStudio.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    public class ContentPropertyViewModel : ObservableObject
    {
        private ObservableCollection<FamilyTag> tags;
        private bool loadedContent;

        public ObservableCollection<FamilyTag> Tags
        {
            get { return tags; }
            set { SetProperty(ref tags, value); }
        }

        public bool LoadedContent
        {
            get { return loadedContent; }
            set { SetProperty(ref loadedContent, value); }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ContentPropertyViewModel()
        {
            Tags = new ObservableCollection<FamilyTag>();
        }

        /// <summary>
        /// True only when a tag list exists and holds at least one tag, so setting Tags to null
        /// gives false instead of throwing.
        /// </summary>
        public bool HasValue()
        {
            return Tags != null && Tags.Count > 0;
        }
    }
}
