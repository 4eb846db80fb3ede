using System;
using System.CodeDom.Compiler;

/// <summary>
/// Extracts version information from the current Git repository.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.3.37.35081"), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The version of the assembly.
    /// </summary>
    internal const string AssemblyVersion = "7.1.0.0";

    /// <summary>
    /// The version of the assembly file.
    /// </summary>
    internal const string AssemblyFileVersion = "7.1.2.1";

    /// <summary>
    /// The informational version of the assembly.
    /// </summary>
    internal const string AssemblyInformationalVersion = "7.1.2+a10204e648";

    /// <summary>
    /// The value of the <c>AssemblyName</c> MSBuild property.
    /// </summary>
    internal const string AssemblyName = "CommunityToolkit.Mvvm";

    /// <summary>
    /// The value of the <c>AssemblyTitle</c> MSBuild property.
    /// </summary>
    internal const string AssemblyTitle = "CommunityToolkit.Mvvm";

    /// <summary>
    /// The value of the <c>Configuration</c> MSBuild property.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The full Git commit hash.
    /// </summary>
    internal const string GitCommitId = "a10204e648c372f6a6837c5aa40065761847132e";

    /// <summary>
    /// The date of the Git commit.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637728686920000000, System.DateTimeKind.Utc);

    /// <summary>
    /// The public key of the signed assembly.
    /// </summary>
    internal const string PublicKey = "002400000480000094000000060200000024000052534131000400000100010041753af735ae6140c9508567666c51c6ab929806adb0d210694b30ab142a060237bc741f9682e7d8d4310364b4bba4ee89cc9d3d5ce7e5583587e8ea44dca09977996582875e71fb54fa7b170798d853d5d8010b07219633bdb761d01ac924da44576d6180cdceae537973982bb461c541541d58417a3794e34f45e6f2d129e2";

    /// <summary>
    /// The public key token of the signed assembly.
    /// </summary>
    internal const string PublicKeyToken = "4aff67a105548ee2";

    /// <summary>
    /// <c>true</c> when the first line of the commit message line starts with <c>"Tag: v"</c>.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// <c>true</c> when the gitversion.yml <c>pre-release-tag</c> property is something other than <c>""</c>.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// The name prefix for embedded resources produced in this project.
    /// </summary>
    internal const string RootNamespace = "CommunityToolkit.Mvvm";
}
