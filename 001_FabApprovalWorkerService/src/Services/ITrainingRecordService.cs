using CsvHelper.Configuration.Attributes;
using CsvHelper;
using FabApprovalWorkerService.Models;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;

namespace FabApprovalWorkerService.Services;

/// <summary>
/// TrainingRecordService does not implement this interface, and the scrape method here has a
/// different name from its own.
/// </summary>
public interface ITrainingRecordService
{
    public IEnumerable<TrainingRecord> ScrapeRecordsFromCsvFile(CsvReader csvReader);
    public ConcurrentDictionary<(string, string), TrainingRecord> SortAndFilterTrainingRecordsByCompletionDate(IEnumerable<TrainingRecord> trainingRecords);
}
