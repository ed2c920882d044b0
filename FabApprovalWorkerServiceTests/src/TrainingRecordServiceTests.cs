/*
 * Exercises the two stages of TrainingRecordService: reading TrainingRecord rows from a CsvReader,
 * then cutting records down to one per person and item by completion date. Each test gets a fresh
 * service built with a mocked logger. CSV input is built in memory from a shared header plus one
 * data row, so no files are read. The tests cover null arguments, field mapping, disposal of the
 * reader, failure on a blank completion date, and which record the filter keeps.
 */
using CsvHelper;
using CsvHelper.TypeConversion;
using FabApprovalWorkerService.Models;
using FabApprovalWorkerService.Services;
using Microsoft.Extensions.Logging;
using Moq;
using NUnit.Framework;
using System.Globalization;

namespace FabApprovalWorkerServiceTests
{
    public class TrainingRecordServiceTests
    {
        private static readonly ILogger<TrainingRecordService> MOCK_LOGGER = Mock.Of<ILogger<TrainingRecordService>>();

        /// <summary>
        /// The eleven column names here must match the service's CSV mapping. The trailing newline
        /// lets a data row be appended directly.
        /// </summary>
        private const string CSV_HEADER = "Item ID,Item Type,Revision Date,Title,User ID,Last Name,First Name,Middle Name,Completion Status ID,Completion Status,Completion Date\n";

        private TrainingRecordService _trainingRecordService;

        [SetUp]
        public void Setup()
        {
            // A new service per test keeps state from carrying over between tests.
            _trainingRecordService = new TrainingRecordService(MOCK_LOGGER);
        }

        [Test]
        public void ScrapeTrainingRecordsWithNullCsvReaderShouldThrowException()
        {
            Assert.Throws<ArgumentNullException>(() => _trainingRecordService.ScrapeTrainingRecordsFromCsvFile(null));
        }

        [Test]
        public void ScrapeTrainingRecordsShouldReadRowsAndDisposeReader()
        {
            // The single data row has an empty middle name and a completion date of 2024-03-02,
            // which should parse under the invariant culture.
            var csvReader = new CsvReader(new StringReader(CSV_HEADER + "item1,Course,2024-01-02,Safety,User1,LastName1,FirstName1,,C,Complete,2024-03-02\n"), CultureInfo.InvariantCulture);

            // ToList forces every row to be read, in case the method yields lazily.
            var records = _trainingRecordService.ScrapeTrainingRecordsFromCsvFile(csvReader).ToList();

            Assert.That(records, Has.Count.EqualTo(1));
            Assert.That((records[0].ItemId, records[0].UserId, records[0].FirstName, records[0].LastName), Is.EqualTo(("item1", "User1", "FirstName1", "LastName1")));
            Assert.That(records[0].CompletionDate, Is.EqualTo(new DateTime(2024, 3, 2)));
            // The test expects the service to dispose the reader it was given, so any further Read
            // must throw.
            Assert.Throws<ObjectDisposedException>(() => csvReader.Read());
        }

        [Test]
        public void ScrapeTrainingRecordsWithBlankCompletionDateShouldThrowException()
        {
            // The last field, the completion date, is empty in this row.
            var csvReader = new CsvReader(new StringReader(CSV_HEADER + "item1,Course,2024-01-02,Safety,User1,LastName1,FirstName1,,C,Incomplete,\n"), CultureInfo.InvariantCulture);

            // The assertion wraps only the call, with no enumeration, so the conversion failure
            // has to surface while the method itself runs.
            Assert.Throws<TypeConverterException>(() => _trainingRecordService.ScrapeTrainingRecordsFromCsvFile(csvReader));
        }

        [Test]
        public void SortAndFilterWithNullArgShouldThrowException()
        {
            Assert.Throws<ArgumentNullException>(() => _trainingRecordService.SortAndFilterTrainingRecordsByCompletionDate(null));
        }

        [Test]
        public void SortAndFilterShouldProduceExpectedResult()
        {
            // Two users each take two items, with dates of now, one day back and thirty days back
            // for item1, and now and five days back for item2. Keeping the newest per user and
            // item leaves 2 × 2 = 4 records.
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
