/*
 * Runs as a hosted background loop that logs a timestamp about once a second until the host stops.
 * It uses no other service.
 */
using FabApprovalWorkerService.Services;

namespace FabApprovalWorkerService.Workers;

public class UserCertificationUpdateWorker : BackgroundService
{
    private readonly ILogger<UserCertificationUpdateWorker> _logger;

    public UserCertificationUpdateWorker(ILogger<UserCertificationUpdateWorker> logger)
    {
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("UserCertificationUpdateWorker running at: {time}", DateTimeOffset.Now);
            }
            // When the host stops, the token cancels this delay with an exception, which ends the
            // loop.
            await Task.Delay(1000, stoppingToken);
        }
    }
}
