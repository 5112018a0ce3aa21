/*
 * Lists the overall states of a whole workflow.
 */
namespace Obratia.Ico.DataModel
{
    public enum WorkflowStatus
    {
        Idle,
        Running,
        Succeeded,
        Failed
        
    }
}
