/// <summary>
/// Exposes the fixed version numbers 13 (major) and 14 (build) as read-only properties.
/// </summary>
internal class BuildVersionInfo
{
    public int MajorVersion { get { return 13; } }

    public int BuildVersion { get { return 14; } }
}
