/*
 * Tests UserService against a mocked IDalService. Any user query returns the two fixed users, and
 * any user update reports success. The tests therefore see only how the service passes those
 * results through and how it guards against null input.
 */
using FabApprovalWorkerService.Models;
using FabApprovalWorkerService.Services;
using Microsoft.Extensions.Logging;
using Moq;
using NUnit.Framework;

namespace FabApprovalWorkerServiceTests
{
    public class UserServiceTests
    {
        private static readonly ILogger<UserService> MOCK_LOGGER = Mock.Of<ILogger<UserService>>();
        /// <summary>
        /// These two users are returned by every QueryAsync&lt;User&gt; call in these tests.
        /// </summary>
        private static readonly IEnumerable<User> MOCK_USERS = new List<User>()
        {
            new User { UserID = 1,  LoginID = "fred", FirstName = "fred", LastName = "flintstone", Email = "fred.flintstone@email.com", IsAdmin = true, OOO = false, CanViewITAR = true, IsManager = false },
            new User { UserID = 1,  LoginID = "barney", FirstName = "barney", LastName = "rubble", Email = "barney.rubble@email.com", IsAdmin = false, OOO = false, CanViewITAR = true, IsManager = false },
        };

        private Mock<IDalService> _mockDalService;
        public UserService _userService;

        [SetUp]
        public void Setup()
        {
            _mockDalService = new Mock<IDalService>();
            // It.IsAny matches any query string, so the tests do not depend on the query text.
            _mockDalService.Setup(d => d.QueryAsync<User>(It.IsAny<string>())).ReturnsAsync(MOCK_USERS);
            _mockDalService.Setup(d => d.UpdateAsync(It.IsAny<ICollection<User>>())).ReturnsAsync(true);
            _userService = new UserService(MOCK_LOGGER, _mockDalService.Object);
        }

        [Test]
        public async Task GetAllUsersShouldReturnMockUsers()
        {
            var users = await _userService.GetAllUsers();

            // The count of 2 matches the two entries in MOCK_USERS.
            Assert.True(users.Count() == 2);
        }

        [Test]
        public void UpdateUserCertificationDataWithNullListShouldThrowException()
        {
            // ThrowsAsync awaits the delegate, so the exception is caught whether it is thrown
            // before or after the first await.
            Assert.ThrowsAsync<ArgumentNullException>(async () => await _userService.UpdateUserCertificationData(null));
        }

        [Test]
        public async Task UpdateUserCertificationDataShouldReturnTrue()
        {
            // The update mock returns true for any collection, so this checks that the service
            // passes that result back.
            var result = await _userService.UpdateUserCertificationData(MOCK_USERS.ToList());

            Assert.True(result);
        }
    }
}
