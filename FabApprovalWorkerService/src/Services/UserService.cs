/*
 * Wraps IDalService for user data. It loads every user into a dictionary keyed by first name plus
 * last name and writes certification changes back in bulk. Both methods log failures and return a
 * fallback instead of throwing: an empty dictionary or false. Only a null argument to the update
 * reaches the caller as an exception.
 */
using FabApprovalWorkerService.Models;
using System.Diagnostics.CodeAnalysis;

namespace FabApprovalWorkerService.Services;

public class UserService : IUserService
{
    private readonly ILogger<UserService> _logger;
    private IDalService _dalService;

    public UserService(ILogger<UserService> logger,
        IDalService dalService)
    {
        _logger = logger;
        _dalService = dalService;
    }

    public async Task<Dictionary<string, User>> GetAllUsers()
    {
        Dictionary<string, User> users = [];

        try
        {
            _logger.LogInformation("Attempting to get all users");

            const string sql = "select * from users;";

            IEnumerable<User> query = await _dalService.QueryAsync<User>(sql);

            // Two users with the same first and last name make ToDictionary throw. The catch then
            // returns the still-empty initial dictionary.
            users = query.ToDictionary(u => u.FirstName + u.LastName, u => u);

            // An empty table is treated as an error, so the caller gets an empty dictionary and a
            // logged error.
            if (!users.Any())
            {
                throw new Exception("No users returned from the database");
            }

            _logger.LogInformation("Successfully retrieved the users");

            return users;
        }
        catch (Exception ex)
        {
            _logger.LogError("An exception occurred when attempting to get all users. Exception: {ex}", ex.Message);
            return users;
        }
    }

    public async Task<bool> UpdateUserCertificationData([DisallowNull] ICollection<User> users)
    {
        if (users is null)
        {
            throw new ArgumentNullException("users cannot be null");
        }

        try
        {
            _logger.LogInformation("Attempting to update user cert data");

            var result = await _dalService.UpdateAsync(users);

            _logger.LogInformation("User cert data updated successfully: {result}", result);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("An exception occurred when attempting to update user cert data. Exception: {ex}", ex.Message);

            // Query and update failures become false. The null check above runs outside the try
            // block, so a null argument still throws.
            return false;
        }
    }
}
