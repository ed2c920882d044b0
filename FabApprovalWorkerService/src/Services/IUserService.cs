/*
 * Declares user loading, keyed by name, and bulk writing of certification data, which UserService
 * implements.
 */
using FabApprovalWorkerService.Models;
using System.Diagnostics.CodeAnalysis;

namespace FabApprovalWorkerService.Services;

public interface IUserService
{
    public Task<Dictionary<string, User>> GetAllUsers();
    public Task<bool> UpdateUserCertificationData([DisallowNull] ICollection<User> users);
}
