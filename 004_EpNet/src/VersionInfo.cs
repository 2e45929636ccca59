/// <summary>
/// Holds three internal constant version strings; as consts, their values are compiled into each
/// caller that uses them.
/// </summary>
internal class VersionInfo
{
    internal const string EPLUS_VERSION = "6.9.2.0";
    internal const string SchemaVersion = "1.9.1.0";
    internal const string ModelVersion = "2.1.0.0";
}
