/*
 * Simulates job status reporting for testing. A dispatcher timer ticks every 100 ms. Each tick may
 * add a job (up to 25) or raise a removal notification. It then advances every unfinished job's
 * progress and sends a property bag with progress, a timestamp and a stage message to the
 * callbacks registered for that job's id in the inherited jobUpdatedDelegates map.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    using Properties = Obratia.Outrun.Properties;
    public class MockJobStatusProvider : JobStatusProvider
    {
        private class Job
        {
            public string id;
            public double progress;
            public DateTime startDate;
            public string status;

            public Job(string id)
            {
                this.id = id;
                this.status = "active";
                this.startDate = DateTime.Now;
            }
        }

        private List<Job> jobs;
        private Random rand;
        private DispatcherTimer timer;

        public MockJobStatusProvider()
        {
            rand = new Random();
            jobs = new List<Job>();

            // Background priority lets ticks run after input and rendering work on the dispatcher
            // of the thread that creates this provider.
            timer = new DispatcherTimer(DispatcherPriority.Background);
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += (sender, e) => JobUpdate();
            timer.Start();
        }

        public void JobUpdate()
        {
            // Next(30) yields 0 to 29, so adding and removing each have a 1-in-30 chance per tick.
            // With no jobs, adding is forced.
            int action = rand.Next(30);
            if (jobs.Count == 0)
                action = 0;

            switch (action)
            {
                case 0:
                    if (jobs.Count < 25)
                    {
                        // The id comes from the count before the add, so the first job is job_0
                        // and the second is job_1.
                        var job = new Job("job_" + jobs.Count);
                        jobs.Add(job);
                        InvokeJobAdded(job.id, new Properties());
                    }
                    break;
                case 1:
                    if (jobs.Count > 0)
                    {
                        InvokeJobRemoved("job_" + jobs.Count);
                    }
                    break;
            }

            foreach (var j in jobs)
            {
                if (j.progress < 100)
                {
                    // At 0.3 per tick, a job passes 100 after about 334 ticks, roughly 33 seconds,
                    // and then stops being updated.
                    j.progress += 0.3;

                    Properties props = new Properties();
                    props.set("progress", j.progress);
                    props.set("last-modified", Obratia.Outrun.Utilities.Time.Convert.ConvertToTimestamp(DateTime.Now));
                    // Below 10 the message is Localizing, from 10 to below 75 Encoding, and from
                    // 75 to below 100 Uploading. Done is sent only on the tick that lifts progress
                    // to 100 or more.
                    var msg = "Done";
                    if (j.progress < 10)
                        msg = "Localizing";
                    else
                        if (j.progress < 75)
                        msg = "Encoding";
                    else
                            if (j.progress < 100)
                        msg = "Uploading";
                    var sub = new Properties();
                    sub.set("msg", msg);
                    props.set("history", sub);

                    // Jobs without registered callbacks still advance but notify no one.
                    if (jobUpdatedDelegates.ContainsKey(j.id) == true)
                    {
                        List<JobUpdated> delegates = jobUpdatedDelegates[j.id];
                        if (delegates != null)
                        {
                            foreach (var d in delegates)
                            {
                                d(props);
                            }
                        }
                    }
                }
            }
        }
    }
}
