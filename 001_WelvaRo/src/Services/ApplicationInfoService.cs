using System.Diagnostics;
using System.Reflection;
using WelvaRo.Contracts.Services;

namespace WelvaRo.Services;

public class ApplicationInfoService : IApplicationInfoService
{
    public ApplicationInfoService()
    {
    }

    /// <summary>
    /// Throws if the assembly has no file version or the version is not numeric.
    /// </summary>
    public Version GetVersion()
    {
        string assemblyLocation = Assembly.GetExecutingAssembly().Location;
        return new Version(FileVersionInfo.GetVersionInfo(assemblyLocation).FileVersion);
    }
}
