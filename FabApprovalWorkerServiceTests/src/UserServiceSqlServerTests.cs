/*
 * Seeds a fresh SqlServerStandIn from SQL files, connects UserService to it, and checks name-keyed
 * reads, saving certification flags, and the empty and missing-table cases.
 */
using FabApprovalWorkerService.Services;
using Microsoft.Extensions.Logging;
using Moq;
using NUnit.Framework;
using SqlServer;
using System.Data.SqlClient;
using System.Net;

namespace FabApprovalWorkerServiceTests
{
    /// <summary>
    /// UserService over DalService over a real SqlConnection, as Program.cs joins them, against the
    /// SQL Server stand-in started on a free loopback port.
    /// </summary>
    public class UserServiceSqlServerTests
    {
        /// <summary>
        /// Each call binds its own listener on port 0, so the OS picks a free port that is read
        /// back for the connection string; files are resolved against the test directory, and
        /// passing none leaves no Users table.
        /// </summary>
        private static UserService StartUserService(params string[] sqlFiles)
        {
            var directory = TestContext.CurrentContext.TestDirectory;
            var listener = SqlServerStandIn.Start(0, sqlFiles.Select(f => Path.Combine(directory, f)).ToArray());
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var connection = new SqlConnection($"Server=127.0.0.1,{port};Database=FabApproval;User Id=test;Password=test;Encrypt=false");
            var dalService = new DalService(connection, Mock.Of<ILogger<DalService>>());
            return new UserService(Mock.Of<ILogger<UserService>>(), dalService);
        }

        [Test]
        public async Task GetAllUsersShouldReturnRowsKeyedByName()
        {
            // Checks that rows are keyed by name and that the delegate id, manager flag and a
            // timestamp down to the second survive the read.
            var users = await StartUserService("Users.sql", "TwoUsers.sql").GetAllUsers();

            Assert.That(users.Keys, Is.EquivalentTo(new[] { "fredflintstone", "barneyrubble" }));
            Assert.That(users["barneyrubble"].DelegatedTo, Is.EqualTo(1));
            Assert.That(users["barneyrubble"].IsManager, Is.True);
            Assert.That(users["fredflintstone"].LastLogin, Is.EqualTo(new DateTime(2024, 5, 6, 7, 8, 9)));
        }

        [Test]
        public async Task UpdateUserCertificationDataShouldSaveChangedFlag()
        {
            var userService = StartUserService("Users.sql", "TwoUsers.sql");
            var users = await userService.GetAllUsers();
            // Only one flag changes but the whole list is saved, so the reload also shows the
            // other row stayed false and LastLogin was not overwritten.
            users["fredflintstone"].IsFqaCertified = true;

            Assert.True(await userService.UpdateUserCertificationData(users.Values.ToList()));

            var reloaded = await userService.GetAllUsers();
            Assert.That(reloaded["fredflintstone"].IsFqaCertified, Is.True);
            Assert.That(reloaded["barneyrubble"].IsFqaCertified, Is.False);
            Assert.That(reloaded["fredflintstone"].LastLogin, Is.EqualTo(new DateTime(2024, 5, 6, 7, 8, 9)));
        }

        [Test]
        public async Task GetAllUsersWithEmptyTableShouldReturnEmptyDictionary()
        {
            // With only Users.sql run, the table exists but holds no rows.
            var users = await StartUserService("Users.sql").GetAllUsers();

            Assert.That(users, Is.Empty);
        }

        [Test]
        public async Task MissingUsersTableShouldGiveEmptyDictionaryAndFalse()
        {
            // The first service only supplies real users to save; the second has no Users table,
            // so both calls must return empty and false rather than throw.
            var users = await StartUserService("Users.sql", "TwoUsers.sql").GetAllUsers();
            var userServiceWithoutTable = StartUserService();

            Assert.That(await userServiceWithoutTable.GetAllUsers(), Is.Empty);
            Assert.That(await userServiceWithoutTable.UpdateUserCertificationData(users.Values.ToList()), Is.False);
        }
    }
}
