/*
 * An untyped native task: named, taking and returning object, and not run on a separate thread by
 * default.
 */
namespace ClassControl.Domain.Contracts.NativeTask;

public interface INativeTask
{
    string TaskName { get; }
    object? Execute(object data, bool OnSeprateThread = false);
}
