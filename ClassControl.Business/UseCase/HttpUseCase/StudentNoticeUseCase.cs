/*
 * Sends the value from GetData as the body of the StudentNotice HTTP task and returns the task's
 * status, data and error unchanged, while exceptions are turned into InternalServerError responses
 * with their message.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums.Http;
using ClassControl.Domain.Models.Http;

namespace ClassControl.Business.UseCase.HttpUseCase
{
    internal class StudentNoticeUseCase : HttpUseCase
    {
        public StudentNoticeUseCase(IHttpTaskFactory httpTaskFactory)
            : base(httpTaskFactory)
        {
        }

        public override async Task<HttpUseCaseResponse> Execute()
        {
            try
            {
                var task = _httpTaskFactory.GetHttpTask(HttpTaskType.StudentNotice);
                var data = GetData();
                // The body's value and runtime type are written to the console before it is
                // attached; a null body prints an empty type.
                System.Console.WriteLine($"StudentId: {data}");
                System.Console.WriteLine($"StudentId Type: {data?.GetType()}");
                task.SetBodyObject(data);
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
