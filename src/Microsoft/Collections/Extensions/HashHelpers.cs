/*
 * Holds one static read-only field: a single-element int array shared by every caller.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Microsoft.Collections.Extensions;

internal static class HashHelpers
{
    public static readonly int[] SizeOneIntArray = new int[1];
}
