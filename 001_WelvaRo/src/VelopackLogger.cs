using Microsoft.Extensions.Logging;
using Velopack.Logging;

namespace WelvaRo;

/// <summary>
/// Hands Velopack's log lines to the program's logger (Global.Logger). Velopack's levels have
/// the same order and values as LogLevel's.
/// </summary>
internal sealed class VelopackLogger : IVelopackLogger
{
    private readonly ILogger _logger;

    public VelopackLogger(ILogger logger)
    {
        _logger = logger;
    }

    public void Log(VelopackLogLevel logLevel, string message, Exception exception)
    {
        _logger.Log((LogLevel)logLevel, default(EventId), message, exception, (m, _) => m);
    }
}
