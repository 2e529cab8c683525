using System;
using System.Collections.Generic;
using System.Threading;
using RealPresenceDesktop.Model.PipelineAction;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// The undo-on-failure rule of the start-up pipeline, on a pipeline of StartupManager's shape:
    /// a first step, then two sequences run side by side, each stage with its own undo.
    /// </summary>
    public class PipelineTests : IDisposable
    {
        private readonly List<string> _log = new List<string>();

        public void Dispose()
        {
            // A failing stage is logged; the log is left closed as the other model tests leave it.
            ModelHarness.Finish();
        }

        private IPipelineStage Step(string name, bool succeeds = true, bool undoable = true)
        {
            return new RelayPipelineStage(name, () =>
            {
                lock (_log)
                {
                    _log.Add("do " + name);
                }
                return succeeds;
            }, undoable ? () => _log.Add("undo " + name) : (Action)null);
        }

        private static SequentialPipelineStage Sequence(string name, params IPipelineStage[] stages)
        {
            SequentialPipelineStage sequence = new SequentialPipelineStage(name);
            foreach (IPipelineStage stage in stages)
            {
                sequence.AddSubStage(stage);
            }
            return sequence;
        }

        [Fact]
        public void AFailedStageStopsItsSequenceFailsTheStartupAndOnlyDoneStagesAreUndone()
        {
            // Folder check, then P1 (ports, log server, service engine) beside P2 (database,
            // preferences, provision), as StartupManager.CreateStartupPipeline composes them.
            ParallelPipelineStage parallel = new ParallelPipelineStage("parallel");
            parallel.AddSubStage(Sequence("p1", Step("ports", undoable: false), Step("log"), Step("engine")));
            parallel.AddSubStage(Sequence("p2", Step("db", undoable: false), Step("preferences", succeeds: false), Step("provision")));
            SequentialPipelineStage main = Sequence("launch", Step("folder"), parallel, Step("after"));
            List<string> errors = new List<string>();
            main.ErrorNotification += (sender, args) => errors.Add(args.Message);

            // On a thread of its own: where the pairing manager's timer made a WPF dispatcher (the
            // model tests' threads), the parallel stage waits in Dispatcher.PushFrame, which Mono
            // does not leave when another thread ends the frame.
            bool done = true;
            Thread thread = new Thread(() => done = main.Do());
            thread.Start();
            Assert.True(thread.Join(10000));
            Assert.False(done);

            Assert.DoesNotContain("do provision", _log);
            Assert.DoesNotContain("do after", _log);
            // The other branch of the parallel part still ran to its end.
            Assert.Contains("do engine", _log);
            Assert.Equal(new[] { "preferences" }, errors);

            _log.Clear();
            main.Undo();

            Assert.Equal(new[] { "undo engine", "undo log", "undo folder" }, _log);
            // Undoing twice undoes nothing more.
            _log.Clear();
            main.Undo();
            Assert.Empty(_log);
        }
    }
}
