/*
 * Fetches room data by running the Room HTTP task without a request body and passing its status,
 * data and error straight through; any exception is returned as an InternalServerError response
 * carrying its message instead of being thrown.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.Http;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    public class RoomsUseCase : HttpUseCase
    {
        public RoomsUseCase(IHttpTaskFactory httpTaskFactory)
            : base(httpTaskFactory)
        {
        }

        public override async Task<HttpUseCaseResponse> Execute()
        {
            try
            {
                var task = _httpTaskFactory.GetHttpTask(HttpTaskType.Room);
                var response = await task.Execute();

                return new HttpUseCaseResponse(response.StatusCode, response.Data, response.Error);
            }
            catch (Exception e)
            {
                return new HttpUseCaseResponse(HttpStatusCode.InternalServerError, null, e.Message);
            }
        }
    }
}
