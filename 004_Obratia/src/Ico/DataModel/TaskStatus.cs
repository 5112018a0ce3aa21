/*
 * Lists the lifecycle states a single task can be in.
 */
namespace Obratia.Ico.DataModel
{
    public enum TaskStatus
    {
        Idle,
        Queued,
        Submitted,
        PreStartFail,
        Running,
        Cancelled,
        Succeeded,
        Failed,
        InvalidPreReqs,
    }
}
