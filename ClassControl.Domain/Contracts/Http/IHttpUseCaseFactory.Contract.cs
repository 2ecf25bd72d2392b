using ClassControl.Domain.Enums.Http;

namespace ClassControl.Domain.Contracts.Http;

/// <summary>
/// Counterpart of IHttpTaskFactory for use-cases, keyed by HttpUseCaseType.
/// </summary>
public interface IHttpUseCaseFactory
{
    /// <summary>
    /// Create a HTTP use-case instance based on the specified HttpUseCaseType.
    /// </summary>
    IHttpUseCase GetHttpUseCase(HttpUseCaseType taskType);
}
