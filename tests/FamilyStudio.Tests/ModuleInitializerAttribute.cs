namespace System.Runtime.CompilerServices
{
    /// <summary>net48 has no ModuleInitializerAttribute; the compiler only needs the name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
