using FabApprovalWorkerService.Models;
using FabApprovalWorkerService.Services;
using Microsoft.Extensions.Logging;
using Moq;
using NUnit.Framework;

namespace FabApprovalWorkerServiceTests
{
    /// <summary>
    /// Checks that the importer rejects null input and keeps only the latest completion for each
    /// person and item.
    /// </summary>
    public class TrainingRecordServiceTests
    {
        /// <summary>
        /// One shared logger mock is enough because no test checks what gets logged.
        /// </summary>
        private static readonly ILogger<TrainingRecordService> MOCK_LOGGER = Mock.Of<ILogger<TrainingRecordService>>();

        private TrainingRecordService _trainingRecordService;

        [SetUp]
        public void Setup()
        {
            // A new service before each test means no state carries over between tests.
            _trainingRecordService = new TrainingRecordService(MOCK_LOGGER);
        }

        [Test]
        public void ScrapeTrainingRecordsWithNullCsvReaderShouldThrowException()
        {
            Assert.Throws<ArgumentNullException>(() => _trainingRecordService.ScrapeTrainingRecordsFromCsvFile(null));
        }

        [Test]
        public void SortAndFilterWithNullArgShouldThrowException()
        {
            Assert.Throws<ArgumentNullException>(() => _trainingRecordService.SortAndFilterTrainingRecordsByCompletionDate(null));
        }

        [Test]
        public void SortAndFilterShouldProduceExpectedResult()
        {
            // Two users times two items with several dates each, so 10 records should reduce to 4
            // pairs.
            var mockTrainingRecords = new List<TrainingRecord>()
            {
                new TrainingRecord { ItemId = "item1", UserId = "User1", LastName = "LastName1", FirstName = "FirstName1", CompletionDate = DateTime.Now },
                new TrainingRecord { ItemId = "item1", UserId = "User2", LastName = "LastName2", FirstName = "FirstName2", CompletionDate = DateTime.Now },
                new TrainingRecord { ItemId = "item1", UserId = "User1", LastName = "LastName1", FirstName = "FirstName1", CompletionDate = DateTime.Now.AddDays(-1) },
                new TrainingRecord { ItemId = "item1", UserId = "User2", LastName = "LastName2", FirstName = "FirstName2", CompletionDate = DateTime.Now.AddDays(-1) },
                new TrainingRecord { ItemId = "item1", UserId = "User1", LastName = "LastName1", FirstName = "FirstName1", CompletionDate = DateTime.Now.AddDays(-30) },
                new TrainingRecord { ItemId = "item1", UserId = "User2", LastName = "LastName2", FirstName = "FirstName2", CompletionDate = DateTime.Now.AddDays(-30) },
                new TrainingRecord { ItemId = "item2", UserId = "User1", LastName = "LastName1", FirstName = "FirstName1", CompletionDate = DateTime.Now },
                new TrainingRecord { ItemId = "item2", UserId = "User2", LastName = "LastName2", FirstName = "FirstName2", CompletionDate = DateTime.Now },
                new TrainingRecord { ItemId = "item2", UserId = "User1", LastName = "LastName1", FirstName = "FirstName1", CompletionDate = DateTime.Now.AddDays(-5) },
                new TrainingRecord { ItemId = "item2", UserId = "User2", LastName = "LastName2", FirstName = "FirstName2", CompletionDate = DateTime.Now.AddDays(-5) }
            };

            // The result is keyed by the first name joined to the last name, plus the item id, as
            // in ("FirstName1LastName1", "item1").
            var filteredRecords = _trainingRecordService.SortAndFilterTrainingRecordsByCompletionDate(mockTrainingRecords);

            // Should be left with only 4 records
            Assert.That(filteredRecords.Count, Is.EqualTo(4));

            // User1's item completion date should be most recent
            Assert.That(filteredRecords[("FirstName1LastName1", "item1")].CompletionDate, Is.GreaterThan(DateTime.Now.AddDays(-1)));

            // User2's item completion date should be most recent
            Assert.That(filteredRecords[("FirstName2LastName2", "item2")].CompletionDate, Is.GreaterThan(DateTime.Now.AddDays(-5)));
        }

    }
}
