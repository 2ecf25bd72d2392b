/*
 * Returns the IHttpTask for an HttpTaskType; aliased names share a value and so select the same
 * task.
 */
using ClassControl.Domain.Enums.Http;

namespace ClassControl.Domain.Contracts.Http;

public interface IHttpTaskFactory
{
    IHttpTask GetHttpTask(HttpTaskType taskType);
}
