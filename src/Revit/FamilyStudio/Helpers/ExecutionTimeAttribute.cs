using System;

namespace Alreto.Revit.FamilyStudio.Helpers
{
    /// <summary>
    /// Marks a method whose running time is shown in the named property of T. Only a marker:
    /// nothing reads it, the method sets that property itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExecutionTimeAttribute<T> : Attribute
    {
        public ExecutionTimeAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
