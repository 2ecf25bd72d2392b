/*
 * Template base for event use cases: subclasses supply ExecuteEvent, and Execute either runs it on
 * a thread-pool task or awaits it directly on the caller's context.
 */
using ClassControl.Domain.Contracts.NativeTask;

namespace ClassControl.Business.UseCase.EventUseCase
{
    public abstract class BaseEvent<T, U> : IClassControlUseCase<T, U>
    {
        protected abstract Task<U> ExecuteEvent(T data, bool showUIUpdate);

        /* Used for device control events*/
        public async Task<U> Execute(T data, bool showUIUpdate = true, bool runOnSeprateThread = true)
        {
            if (runOnSeprateThread)
            {
                // Task.Run unwraps the Task<U> returned by ExecuteEvent, so the await yields U
                // rather than a nested task.
                return await Task.Run(() => ExecuteEvent(data, showUIUpdate));
            }
            else
            {
                return await ExecuteEvent(data, showUIUpdate);
            }
        }

    }
}
