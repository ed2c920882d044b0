/*
 * Defines one row of a training-record CSV export, read by CsvHelper into objects that
 * TrainingRecordService sorts and filters. Each property maps to one CSV column through its header
 * name and its zero-based position.
 */
using CsvHelper.Configuration.Attributes;
using System.Diagnostics.CodeAnalysis;

namespace FabApprovalWorkerService.Models;

public class TrainingRecord
{
    [Index(0)]
    [Name("Item ID")]
    public string ItemId { get; set; }

    [Index(1)]
    [Name("Item Type")]
    public string ItemType { get; set; }

    [Index(2)]
    [Name("Revision Date")]
    public DateTime? RevisionDate { get; set; }

    [Index(3)]
    [Name("Title")]
    public string Title { get; set; }

    [Index(4)]
    [Name("User ID")]
    public string UserId { get; set; }

    [Index(5)]
    [Name("Last Name")]
    public string LastName { get; set; }

    [Index(6)]
    [Name("First Name")]
    public string FirstName { get; set; }

    [Index(7)]
    [Name("Middle Name")]
    public string MiddleName { get; set; }

    [Index(8)]
    [Name("Completion Status ID")]
    public string CompletionStatusId { get; set; }

    [Index(9)]
    [Name("Completion Status")]
    public string CompletionStatus { get; set; }

    /// <summary>
    /// RevisionDate is nullable, so a blank cell can become null, but CompletionDate is not, so
    /// every row needs a date that CsvHelper can parse.
    /// </summary>
    [Index(10)]
    [Name("Completion Date")]
    public DateTime CompletionDate { get; set; }
}
