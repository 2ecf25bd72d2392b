/*
 * Serves the signed-in user's data and tokens from a UserDataStore. It also keeps a per-instance
 * dictionary of user detail responses keyed by id, which is never handed to the data store.
 * UpdateUserToken reads the current UserInfo, overwrites its five token fields from a refresh
 * response, and writes the object back.
 */
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using Database.InMemoryStore;
using Database.SQLiteStore;
using System;
using System.Collections.Generic;

namespace Database.Repositories
{
    public class UserRepository : IUserRepository
    {
        private readonly UserDataStore _dataStore;

        // In-memory cache: userId id -> UserDetailResponse
        private readonly Dictionary<string, UserDetailResponse> _userDetailCache = new Dictionary<string, UserDetailResponse>();

        public UserRepository(UserDataStore dataStore)
        {
            _dataStore = dataStore ?? throw new ArgumentNullException(nameof(dataStore));
        }

        public UserInfo GetUserInfo()
        {
            return _dataStore.GetCurrentUserData();
        }

        public void SetUserInfo(UserInfo userInfo)
        {
            _dataStore.SetCurrentUserData(userInfo);
        }

        public void ClearUserInfo()
        {
            _dataStore.ClearCurrentUserData();
        }

        public string GetAuthToken()
        {
            return _dataStore.GetAuthToken();
        }

        public bool IsUserLoggedIn()
        {
            return _dataStore.IsUserLoggedIn();
        }

        public bool IsTokenExpired()
        {
            return _dataStore.IsTokenExpired();
        }

        public User GetCurrentUser() => _dataStore.GetCurrentUser();

        public UserDetailResponse GetUserDetailById(string userId)
        {
            // Empty or null ids, and ids never set, both yield null.
            if (string.IsNullOrEmpty(userId))
                return null;

            _userDetailCache.TryGetValue(userId, out var user);
            return user;
        }

        public void SetUserDetailById(string userId, UserDetailResponse userDetail)
        {
            // A null detail is ignored, so an entry cannot be cleared through this method; a
            // repeated id overwrites the earlier entry.
            if (string.IsNullOrEmpty(userId) || userDetail == null)
                return;

            _userDetailCache[userId] = userDetail;
        }

        public void UpdateUserToken(string id, RefreshTokenResponse refreshTokenResponse)
        {
            // Requires a stored UserInfo and a non-null response; if either is null, the first
            // field access throws a NullReferenceException.
            var userInfo = GetUserInfo();
            userInfo.RefreshTokenExpiresIn = refreshTokenResponse.RefreshTokenExpiresIn;
            userInfo.ExpiresIn = refreshTokenResponse.ExpiresIn;

            userInfo.AccessToken = refreshTokenResponse.AccessToken;
            userInfo.RefreshToken = refreshTokenResponse.RefreshToken;
            userInfo.TokenType = refreshTokenResponse.TokenType;
            // Writing back stores the updated object in the data store even if GetCurrentUserData
            // had returned a separate copy.
            SetUserInfo(userInfo);
        }
    }
}
