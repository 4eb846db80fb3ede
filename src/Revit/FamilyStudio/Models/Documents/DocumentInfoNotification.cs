using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System;

namespace Alreto.Revit.FamilyStudio.Models.Documents
{
    /// <summary>
    /// Creates a notification container  <see cref="DocumentInfoNotification"/>
    /// </summary>
    public class DocumentInfoNotification : ObservableObject
    {
        /// <summary>
        /// Notification message
        /// </summary>
        [JsonProperty]
        public string Message { get; set; }

        /// <summary>
        /// Actual date time document in revit project or from extract method <see cref="RevitDocumentReceiver.GetDocumentByTitle(DetailElements.DetailElementModel)"/>
        /// </summary>
        [JsonProperty]
        public DateTime ActualDataTime { get; set; }

        /// <summary>
        /// Date document saved in cache local DB
        /// </summary>
        [JsonProperty]
        public DateTime CachedDataTime { get; set; }

        /// <summary>
        /// Document title name
        /// </summary>
        [JsonProperty]
        public string DocumentTitle { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="actualDataTime"><see cref="ActualDataTime"/></param>
        /// <param name="cachedDocumentContainer"><see cref="CachedDataTime"/></param>
        public DocumentInfoNotification(DateTime actualDataTime, DocumentContainer cachedDocumentContainer)
        {
            // Fills the message from the live and cached timestamps and the cached document's
            // title.
            ActualDataTime = actualDataTime;
            CachedDataTime = cachedDocumentContainer.SavedDateStamp;
            DocumentTitle = cachedDocumentContainer.TitleName;
            Message = $"This document: {DocumentTitle} is not actual. " +
                      $"Please update the library\n" +
                      $"Saved date: {ActualDataTime}\n" +
                      $"Cached date: {CachedDataTime}";
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        [JsonConstructor]
        public DocumentInfoNotification()
        {

        }
    }
}
