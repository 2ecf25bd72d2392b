/*
 * A class control step; UI updates and a separate thread are both on by default.
 */
namespace ClassControl.Domain.Contracts.NativeTask;

public interface IClassControlUseCase<in TInput, TOutput>
{
    Task<TOutput> Execute(TInput data, bool showUIUpdate = true, bool runOnSeprateThread = true);
}
