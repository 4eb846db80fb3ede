/*
 * Holds one recorded Revit warning: its description text, the failure definition Guid, the UTC
 * time the value was built, and an element name that defaults to "Family".
 */
using System;

namespace Alreto.Common.RevitExtender.Discards
{
    internal struct RevitWarning
    {
        public string ElementName { readonly get; set; } = "Family";
        public string Message { get; set; }
        public DateTime CreateDateTime { get; }
        public Guid ErrorGuid { get; }

        public RevitWarning(string message, Guid errorGuid)
        {
            Message = message;
            CreateDateTime = DateTime.Now.ToUniversalTime();
            ErrorGuid = errorGuid;
        }
    }
}
