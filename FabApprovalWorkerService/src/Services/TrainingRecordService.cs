/*
 * Reads training records from a CSV reader and reduces them to one record per person and item. The
 * reduction keeps the most recent completion. Reading rethrows failures after logging them.
 * Sorting and filtering instead returns whatever it collected before the failure. The dictionary
 * it returns is keyed the same way as UserService.GetAllUsers, first name plus last name, so that
 * callers can match records to users.
 */
using CsvHelper;
using FabApprovalWorkerService.Models;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;

namespace FabApprovalWorkerService.Services;

public class TrainingRecordService : ITrainingRecordService
{
    private readonly ILogger<TrainingRecordService> _logger;

    public TrainingRecordService(ILogger<TrainingRecordService> logger)
    {
        _logger = logger;

        if (_logger is null)
        {
            throw new ArgumentNullException("ILogger not injected");
        }
    }

    public IEnumerable<TrainingRecord> ScrapeTrainingRecordsFromCsvFile([DisallowNull] CsvReader csvReader)
    {
        if (csvReader is null)
        {
            throw new ArgumentNullException("csvReader cannot be null");
        }

        try
        {
            _logger.LogInformation("Attempting to scrape training records from CSV file");

            // GetRecords is lazy, so ToList must read every row before the using block disposes
            // the reader. Otherwise enumeration would run against a closed reader.
            using (csvReader)
            {
                return csvReader.GetRecords<TrainingRecord>().ToList();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("An exception occurred when attempting to scrape training records from CSV file. Exception: {ex}", ex.Message);
            throw;
        }
    }

    public ConcurrentDictionary<(string, string), TrainingRecord> SortAndFilterTrainingRecordsByCompletionDate([DisallowNull]IEnumerable<TrainingRecord> trainingRecords)
    {
        if (trainingRecords is null)
        {
            throw new ArgumentNullException("trainingRecords cannot be null");
        }

        ConcurrentDictionary<(string, string), TrainingRecord> trainingRecordSorted = [];

        try
        {
            _logger.LogInformation("Attempting to sort and filter training records");

            // Within each user and item, sorting completion dates in descending order puts the
            // latest completion first. That is the one the loop below keeps.
            var trainingRecordsSortedByUserIdItemIdAndCompletionDate = trainingRecords
            .OrderByDescending(t => t.UserId)
            .ThenBy(t => t.ItemId)
            .ThenByDescending(t => t.CompletionDate);

            foreach (var trainingRecord in trainingRecordsSortedByUserIdItemIdAndCompletionDate)
            {
                // Only the first record in sort order is stored for each key. For example, two
                // completions of item X by Ann Lee share the key ("AnnLee", X), and only the later
                // one is kept.
                if (!trainingRecordSorted.TryGetValue((trainingRecord.FirstName + trainingRecord.LastName, trainingRecord.ItemId), out var _))
                {
                    trainingRecordSorted[(trainingRecord.FirstName + trainingRecord.LastName, trainingRecord.ItemId)] = trainingRecord;
                }
            }

            return trainingRecordSorted;
        }
        catch (Exception ex)
        {
            _logger.LogError("An exception occurred when attempting to sort and filter training records. Exception: {ex}", ex.Message);
            // On failure the caller gets the partial dictionary built so far rather than an
            // exception.
            return trainingRecordSorted;
        }
    }
}
