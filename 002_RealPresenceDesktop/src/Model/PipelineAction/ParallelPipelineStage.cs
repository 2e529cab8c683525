using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.PipelineAction
{
    /// <summary>
    /// Runs its sub-stages side by side and waits for all of them; it succeeds only when every
    /// sub-stage succeeds. Undo reverses all sub-stages, last added first.
    /// </summary>
    public class ParallelPipelineStage : PipelineStageBase
    {
        private readonly List<IPipelineStage> _subStages = new List<IPipelineStage>();

        public ParallelPipelineStage(string name)
            : base(name)
        {
        }

        public void AddSubStage(IPipelineStage stage)
        {
            _subStages.Add(stage);
            ForwardNotifications(stage);
        }

        public override bool Do()
        {
            RaiseActionNotification(Name);

            List<Task<bool>> tasks = new List<Task<bool>>();
            foreach (IPipelineStage stage in _subStages)
            {
                IPipelineStage current = stage;
                tasks.Add(Task.Factory.StartNew(() => current.Do(), TaskCreationOptions.LongRunning));
            }

            WaitForAll(tasks.ToArray());

            bool result = true;
            foreach (Task<bool> task in tasks)
            {
                try
                {
                    if (!task.Result)
                    {
                        result = false;
                    }
                }
                catch (AggregateException e)
                {
                    LogManager.Exception(e.InnerException ?? e);
                    RaiseErrorNotification(string.Format("{0}: {1}", Name, (e.InnerException ?? e).Message));
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// On a thread with a dispatcher (the UI thread) the dispatcher keeps running while the
        /// sub-stages work, so a sub-stage that hands work to the UI thread does not wait forever.
        /// </summary>
        private static void WaitForAll(Task[] tasks)
        {
            Task all = Task.Factory.ContinueWhenAll(tasks, done => { });
            Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            if (dispatcher != null && !dispatcher.HasShutdownStarted)
            {
                DispatcherFrame frame = new DispatcherFrame();
                all.ContinueWith(done => frame.Continue = false);
                Dispatcher.PushFrame(frame);
            }
            all.Wait();
        }

        public override void Undo()
        {
            for (int i = _subStages.Count - 1; i >= 0; i--)
            {
                _subStages[i].Undo();
            }
        }
    }
}
