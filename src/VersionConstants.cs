/// <summary>
/// Holds the assembly, file and informational version strings, a commit hash, and milestone and
/// increment numbers as compile-time constants.
/// </summary>
internal class VersionConstants
{
  public const string AssemblyVersion = "2.88.0.0";
  public const string AssemblyFileVersion = "2.88.8.0";
  public const string AssemblyInformationalVersion = "2.88.8.0-7af1d0840a381c0ce7ef2877454a88dbb2949686";
  public const string GitSha = "-7af1d0840a381c0ce7ef2877454a88dbb2949686";
  public const int Milestone = 88;
  public const int Increment = 1;
}
