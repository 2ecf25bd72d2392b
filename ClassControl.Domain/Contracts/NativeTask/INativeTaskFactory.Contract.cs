/*
 * Looks up native tasks by NativeTaskType: typed by input and output, typed by output only with
 * object input, or fixed to window operation input and output.
 */
using ClassControl.Domain.Enums.NativeTask;
using ClassControl.Domain.Models.NativeTask.LockScreen;

namespace ClassControl.Domain.Contracts.NativeTask;

public interface INativeTaskFactory
{
    INativeTask<TInput, TOutput> GetNativeTask<TInput, TOutput>(NativeTaskType taskType);
    INativeTask<object, TOutput> GetNativeTask<TOutput>(NativeTaskType taskType);
    INativeTask<WindowOperationInput, WindowOperationOutput> GetNativeTask(NativeTaskType taskType);
}
/// <summary>
/// The typed Execute is async, may yield null, and hides the untyped one.
/// </summary>
public interface INativeTask<TInput, TOutput> : INativeTask
{
    new Task<TOutput?> Execute(TInput data, bool OnSeprateThread = false);
}
