/*
 * Maps rows of the Users table so that Dapper can read users and Dapper.Contrib can write them
 * back in bulk. UserService keys these objects by first plus last name. The workflow flags, such
 * as out-of-office dates and delegation, sit alongside the certification flags that bulk updates
 * rewrite.
 */
using Dapper.Contrib.Extensions;
using System.Diagnostics.CodeAnalysis;

namespace FabApprovalWorkerService.Models
{
    /// <summary>
    /// Dapper.Contrib uses this table name when it builds UPDATE statements for User collections.
    /// </summary>
    [Table("Users")]
    public class User
    {
        /// <summary>
        /// Dapper.Contrib matches on this key in its WHERE clause and writes every other mapped
        /// property, so a user with a wrong UserID updates no row.
        /// </summary>
        [Key]
        public required int UserID { get; set; }
        public required string LoginID { get; set; }
        public required string FirstName { get; set; }
        public required string LastName { get; set; }
        public required string Email { get; set; }
        public required bool IsAdmin { get; set; }
        public DateTime LastLogin { get; set; }
        public required bool OOO { get; set; }
        public DateTime OOOStartDate { get; set; }
        public DateTime OOOExpirationDate { get; set; }
        public int DelegatedTo { get; set; }
        public required bool CanViewITAR { get; set; }
        public required bool IsManager { get; set; }
        public bool IsCleansCertified { get; set; }
        public bool IsAnyLevelCertified { get; set; }
        public bool IsPackagingLabelingCertified { get; set; }
        public bool IsEpiProCertified { get; set; }
        public bool IsFqaCertified { get; set; }
        public bool IsFqaAssessmentCertified { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Defaults to true for objects built in code, unless the caller sets it.
        /// </summary>
        public bool Notify { get; set; } = true;
    }
}
