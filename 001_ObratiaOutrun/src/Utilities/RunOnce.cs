/*
 * Tells whether the app already runs: a mutex named with the user name catches a second copy for
 * the same user, a Global one catches a copy of another user; Stop gives back whichever mutexes
 * were opened.
 */
using System;
using System.Threading;

namespace Obratia.Outrun.Utilities.LocalSystem
{
    /// <summary>
    /// Single instance check through two named mutexes: one per user session and one machine wide.
    /// </summary>
    public class RunOnce
    {
        public enum Result
        {
            AppNotRunning,
            CurrentUserRunningApp,
            OtherUserRunningApp
        }

        private Mutex localMutex;
        private Mutex globalMutex;

        public Result Start(string name)
        {
            bool createdNew;
            localMutex = new Mutex(true, @"Local\" + name + "." + Environment.UserName, out createdNew);
            // Here the global mutex is not touched and stays null, which Release allows.
            if (!createdNew)
            {
                return Result.CurrentUserRunningApp;
            }

            globalMutex = new Mutex(true, @"Global\" + name, out createdNew);
            if (!createdNew)
            {
                return Result.OtherUserRunningApp;
            }

            return Result.AppNotRunning;
        }

        public void Stop()
        {
            Release(ref globalMutex);
            Release(ref localMutex);
        }

        private static void Release(ref Mutex mutex)
        {
            if (mutex == null)
            {
                return;
            }
            // A mutex opened but not created is not owned, and a call from a thread other than the
            // one that ran Start is refused too; both throw ApplicationException.
            try
            {
                mutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
                // not owned by this copy
            }
            mutex.Dispose();
            mutex = null;
        }
    }
}
