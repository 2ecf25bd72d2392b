/*
 * An HTTP call, run with or without data, whose body can be set through SetBodyObject.
 */
namespace ClassControl.Domain.Contracts.Http;

public interface IHttpTask
{
    Task<Models.Http.HttpTaskResponse> Execute(object data);
    Task<Models.Http.HttpTaskResponse> Execute();
    void SetBodyObject(object obj);
}
