/*
 * Starts the certification worker for real against a mocked logger, then checks that it logged its
 * running-at heartbeat more than once and that its execution task finished after stopping.
 */
using FabApprovalWorkerService.Workers;
using Microsoft.Extensions.Logging;
using Moq;
using NUnit.Framework;

namespace FabApprovalWorkerServiceTests
{
    public class UserCertificationUpdateWorkerTests
    {
        [Test]
        public async Task WorkerShouldLogHeartbeatUntilStopped()
        {
            var mockLogger = new Mock<ILogger<UserCertificationUpdateWorker>>();
            // A loose Moq mock returns false from IsEnabled by default, so this lets a level check
            // before logging pass.
            mockLogger.Setup(l => l.IsEnabled(LogLevel.Information)).Returns(true);
            var worker = new UserCertificationUpdateWorker(mockLogger.Object);

            await worker.StartAsync(CancellationToken.None);
            await Task.Delay(1500);
            await worker.StopAsync(new CancellationTokenSource(5000).Token);

            mockLogger.Verify(l => l.Log(LogLevel.Information, It.IsAny<EventId>(),
                It.Is<It.IsAnyType>((v, _) => v.ToString().StartsWith("UserCertificationUpdateWorker running at: ")),
                null, It.IsAny<Func<It.IsAnyType, Exception, string>>()), Times.AtLeast(2));
            // StopAsync's token caps the wait at five seconds, so completion here shows the loop
            // ended rather than the wait timing out.
            Assert.That(worker.ExecuteTask.IsCompleted, Is.True);
        }
    }
}
