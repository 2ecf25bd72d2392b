/*
 * An HTTP use case run by Execute, with its input given through SetDataObject.
 */
using ClassControl.Domain.Models.Http;

namespace ClassControl.Domain.Contracts.Http;

public interface IHttpUseCase
{
    Task<HttpUseCaseResponse> Execute();
    void SetDataObject(object obj);
}
