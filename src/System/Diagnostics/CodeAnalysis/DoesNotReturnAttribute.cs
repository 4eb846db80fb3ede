/*
 * Defines a method-only, non-inherited marker that the compiler's nullable analysis reads as
 * "never returns".
 */
namespace System.Diagnostics.CodeAnalysis
{
  [AttributeUsage(AttributeTargets.Method, Inherited = false)]
  internal sealed class DoesNotReturnAttribute : Attribute
  {
  }
}
