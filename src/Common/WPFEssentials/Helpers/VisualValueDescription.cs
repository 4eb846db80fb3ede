/*
 * Pairs an enum value with the text shown for it.
 */
using System.Runtime.CompilerServices;

namespace Alreto.Common.WPFEssentials.Helpers;

internal class VisualValueDescription
{
    public object? Value { get; set; }

    public string? Description { get; set; }
}
