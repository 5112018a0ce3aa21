/*
 * Lists the kinds of source a workflow can take.
 */
namespace Obratia.Ico.DataModel
{
    public enum WorkflowSourcetype
    {
        file,
        monitor,
        edl,
        iseq
        
    }
}
