namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Declared locally so nullable annotations build on .NET Framework, which lacks this
    /// attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
    internal sealed class NotNullIfNotNullAttribute : Attribute
    {
        public NotNullIfNotNullAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        /// <summary>Gets the name of the parameter that the return value will be conditional on.</summary>
        public string ParameterName { get; }
    }
}
