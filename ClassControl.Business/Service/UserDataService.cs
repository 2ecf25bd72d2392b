using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.Http.Request;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// Details of other users (e.g. the participant sharing the screen): from the repository's cache, else fetched
    /// from the server with the user-by-id task, which caches them.
    /// </summary>
    public class UserDataService : IUserDataService
    {
        private readonly IRepository _repository;
        private readonly IHttpTaskFactory _httpTaskFactory;

        public UserDataService(IRepository repository, IHttpTaskFactory httpTaskFactory)
        {
            _repository = repository;
            _httpTaskFactory = httpTaskFactory;
        }

        public async Task<UserDetailResponse> GetUserInfoAsync(string userId)
        {
            var cached = _repository.GetUserDetailById(userId);
            if (cached != null) return cached;

            var response = await _httpTaskFactory.GetHttpTask(HttpTaskType.GET_USER_BY_ID).Execute(new GetUserByIdTaskRequest { UserId = userId });
            if (!response.IsSuccess)
            {
                Logger.W($"[UserDataService] user {Logger.MaskId(userId)} not fetched: {response.StatusCode} {response.Error}");
            }
            return _repository.GetUserDetailById(userId);
        }

        public async Task<string> GetUserNameAsync(string userId)
        {
            return (await GetUserInfoAsync(userId))?.GetName() ?? string.Empty;
        }
    }
}
