/*
 * Fetches a user's full details, or only their name, by user id.
 */
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Control;

public interface IUserDataService
{
    Task<UserDetailResponse> GetUserInfoAsync(string userId);
    Task<string> GetUserNameAsync(string userId);
}
