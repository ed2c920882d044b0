/*
 * Declares the two training-record steps: reading every row from a CSV reader into records, then
 * reducing those records to one per name-and-item key.
 */
using CsvHelper.Configuration.Attributes;
using CsvHelper;
using FabApprovalWorkerService.Models;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;

namespace FabApprovalWorkerService.Services;

public interface ITrainingRecordService
{
    public IEnumerable<TrainingRecord> ScrapeTrainingRecordsFromCsvFile(CsvReader csvReader);
    public ConcurrentDictionary<(string, string), TrainingRecord> SortAndFilterTrainingRecordsByCompletionDate(IEnumerable<TrainingRecord> trainingRecords);
}
