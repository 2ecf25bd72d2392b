/*
 * Holds the signed-in UserInfo and its auth token, with login and expiry checks, token updates
 * from a refresh response by id, and cached user details per user id that may be null.
 */
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Repository;

public interface IUserRepository
{
    UserInfo GetUserInfo();
    void SetUserInfo(UserInfo userInfo);
    void UpdateUserToken(string id, RefreshTokenResponse refreshTokenResponse);
    void ClearUserInfo();
    string GetAuthToken();
    bool IsUserLoggedIn();
    bool IsTokenExpired();
    User? GetCurrentUser();
    UserDetailResponse? GetUserDetailById(string userId);
    void SetUserDetailById(string userId, UserDetailResponse userDetail);
}
