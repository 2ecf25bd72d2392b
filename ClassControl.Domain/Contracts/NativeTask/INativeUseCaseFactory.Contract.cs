/*
 * Looks up native use cases by ClassControlUseCaseType, with common input and output types or
 * caller-chosen ones; aliased enum names pick the same case.
 */
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.ClassControl;

namespace ClassControl.Domain.Contracts.NativeTask;

public interface INativeUseCaseFactory
{
    INativeUseCase<NativeUseCaseCommonInput, NativeUseCaseOutput> GetUseCase(ClassControlUseCaseType useCaseType);
    INativeUseCase<TInput, TOutput> GetUseCase<TInput, TOutput>(ClassControlUseCaseType useCaseType);
}
