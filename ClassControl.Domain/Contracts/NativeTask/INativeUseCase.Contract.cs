/*
 * A typed native use case with a result that may be null, run on a separate thread by default.
 */
namespace ClassControl.Domain.Contracts.NativeTask;

public interface INativeUseCase<in TInput, TOutput>
{
    public Task<TOutput?>
        Execute(TInput data, bool OnSeprateThread = true);
}
