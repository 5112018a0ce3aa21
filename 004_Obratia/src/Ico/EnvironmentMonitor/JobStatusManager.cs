/*
 * Holds one process-wide JobStatusViewModel reference. The private constructor and the static
 * readonly instance make Instance the only object; the current view model is a plain get/set slot
 * with no notification.
 */
namespace Obratia.Ico.EnvironmentMonitor
{
    sealed public class JobStatusManager
    {
        private JobStatusManager()
        {
        }

        static readonly JobStatusManager instance = new JobStatusManager();

        public static JobStatusManager Instance { get { return instance; } }

        JobStatusViewModel currentJobStatusViewModel;

        public JobStatusViewModel CurrentJobStatusViewModel
        {
            get { return currentJobStatusViewModel; }
            set { currentJobStatusViewModel = value; }
        }
    }

}
