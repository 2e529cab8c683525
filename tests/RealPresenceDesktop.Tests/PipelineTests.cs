using System;
using System.Collections.Generic;
using System.Threading;
using RealPresenceDesktop.Model.PipelineAction;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// The start-up pipeline as StartupManager composes it: a sequence holding a first step and
    /// then two sequences run side by side, each stage with its own undo.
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
            }, undoable ? () =>
            {
                lock (_log)
                {
                    _log.Add("undo " + name);
                }
            } : (Action)null);
        }

        /// <summary>
        /// The shape of StartupManager.CreateStartupPipeline: folder check, then P1 (ports, log
        /// server, service engine) beside P2 (database, preferences).
        /// </summary>
        private SequentialPipelineStage StartupLike(IPipelineStage lastOfP2, List<string> errors)
        {
            SequentialPipelineStage main = new SequentialPipelineStage("launch");
            main.AddSubStage(Step("folder"));
            ParallelPipelineStage parallel = new ParallelPipelineStage("parallel");
            SequentialPipelineStage p1 = new SequentialPipelineStage("p1");
            p1.AddSubStage(Step("ports", undoable: false));
            p1.AddSubStage(Step("log"));
            p1.AddSubStage(Step("engine"));
            SequentialPipelineStage p2 = new SequentialPipelineStage("p2");
            p2.AddSubStage(Step("db", undoable: false));
            p2.AddSubStage(lastOfP2);
            parallel.AddSubStage(p1);
            parallel.AddSubStage(p2);
            main.AddSubStage(parallel);
            main.ErrorNotification += (sender, args) => errors.Add(args.Message);
            return main;
        }

        private int At(string entry)
        {
            int index = _log.IndexOf(entry);
            Assert.True(index >= 0, entry + " missing from: " + string.Join(", ", _log));
            return index;
        }

        [Fact]
        public void StartupRunsStagesInOrderAndShutdownUndoesThemInReverse()
        {
            List<string> errors = new List<string>();
            List<string> progress = new List<string>();
            SequentialPipelineStage main = StartupLike(Step("preferences"), errors);
            main.ActionNotification += (sender, args) => { lock (progress) { progress.Add(args.Message); } };

            Assert.True(main.Do());

            Assert.Empty(errors);
            Assert.Equal(6, _log.Count);
            Assert.Equal("do folder", _log[0]);
            Assert.True(At("do ports") < At("do log") && At("do log") < At("do engine"));
            Assert.True(At("do db") < At("do preferences"));
            // Every stage is announced on the outer pipeline, its own name first.
            Assert.Equal("launch", progress[0]);
            Assert.Contains("engine", progress);
            Assert.Contains("preferences", progress);

            _log.Clear();
            main.Undo();

            // The parallel part is undone last added first, then the folder step; stages without
            // an undo action leave nothing.
            Assert.Equal(new[] { "undo preferences", "undo engine", "undo log", "undo folder" }, _log);
        }

        [Fact]
        public void AFailedStageStopsItsSequenceFailsTheStartupAndOnlyDoneStagesAreUndone()
        {
            List<string> errors = new List<string>();
            SequentialPipelineStage p2Tail = new SequentialPipelineStage("p2 tail");
            p2Tail.AddSubStage(Step("preferences", succeeds: false));
            p2Tail.AddSubStage(Step("provision"));
            SequentialPipelineStage main = StartupLike(p2Tail, errors);
            main.AddSubStage(Step("after"));

            Assert.False(main.Do());

            Assert.DoesNotContain("do provision", _log);
            Assert.DoesNotContain("do after", _log);
            // The other branch of the parallel part still ran to its end.
            Assert.Contains("do engine", _log);
            Assert.Equal(new[] { "preferences" }, errors);

            _log.Clear();
            main.Undo();

            Assert.DoesNotContain("undo preferences", _log);
            Assert.DoesNotContain("undo provision", _log);
            Assert.Equal(new[] { "undo engine", "undo log", "undo folder" }, _log);

            // Undoing twice undoes nothing more.
            _log.Clear();
            main.Undo();
            Assert.Empty(_log);
        }

        [Fact]
        public void AStageThatThrowsFailsWithItsMessageAndTheSequenceStopsThere()
        {
            SequentialPipelineStage sequence = new SequentialPipelineStage("post start-up");
            List<string> errors = new List<string>();
            sequence.ErrorNotification += (sender, args) => errors.Add(args.Message);
            sequence.AddSubStage(Step("login"));
            sequence.AddSubStage(new RelayPipelineStage("call server", () => { throw new InvalidOperationException("no route"); }, () => _log.Add("undo call server")));
            sequence.AddSubStage(Step("misc"));

            Assert.False(sequence.Do());

            Assert.Equal(new[] { "do login" }, _log);
            Assert.Equal(new[] { "call server: no route" }, errors);
            sequence.Undo();
            Assert.Equal(new[] { "do login", "undo login" }, _log);
        }

        [Fact]
        public void ParallelStagesRunSideBySide()
        {
            // Each branch waits for the other to start, which only finishes when they overlap.
            Barrier barrier = new Barrier(2);
            ParallelPipelineStage parallel = new ParallelPipelineStage("parallel");
            parallel.AddSubStage(new RelayPipelineStage("p1", () => barrier.SignalAndWait(5000), null));
            parallel.AddSubStage(new RelayPipelineStage("p2", () => barrier.SignalAndWait(5000), null));

            Assert.True(parallel.Do());
        }
    }
}
