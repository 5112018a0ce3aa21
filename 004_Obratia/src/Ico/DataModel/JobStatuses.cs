/*
 * Nine named job states as plain values; this enum defines no transitions between them.
 */
namespace Obratia.Ico.DataModel
{
    public enum JobStatuses
    {
        not_ready,
        queued,
        submitted,
        pre_start_fail,
        running,
        cancelled,
        succeeded,
        failed,
        invalid_pre_reqs
    }
}
