/*
 * Drives each ABBLinkObject command through to the link class's model, and checks the text the
 * command returns together with the model's state and command log. The constructor registers the
 * link's class factory first. Most tests create their object on a short-lived thread through
 * WithConnected or Client.OnThread, and failed assertions on that thread are thrown again on the
 * test's thread. The model raises completions ITSLinkInterface.CallbackDelay after logging a
 * command, 50 ms by default. One test sets it to 0 and restores it afterwards.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ITSLink;
using Xunit;

namespace IxsaTro.Tests {

    /// <summary>
    /// Each IABBLinkObject command on an object made as the class factory makes it, down to the
    /// link stand-in and the simulator model behind it.
    /// </summary>
    public class LinkObjectTests {
        const int E_FAIL = unchecked((int)0x80004005);
        static readonly DateTime Morning = new DateTime(2024, 5, 1, 10, 0, 0);

        public LinkObjectTests() {
            // Register returns at once after its first call in the process, so every test instance
            // can call it and the class factory stays registered across tests.
            ITSLinkInterface.Register();
        }

        /// <summary>
        /// Read anew on each use, since every newly constructed link object replaces Last. Read
        /// before the test's own ABBLinkObject exists, it would give an earlier test's model.
        /// </summary>
        static ITSLinkInterface Simulator {
            get {
                return ITSLinkInterface.Last;
            }
        }

        /// <summary>
        /// Runs body with a new, connected object, on a thread that ends with it, so the object is
        /// finalized once dropped and gives the server's lock back.
        /// </summary>
        static void WithConnected(Action<ABBLinkObject> body) {
            Client.OnThread(() => {
                ABBLinkObject linkObject = new ABBLinkObject();
                // Connect has to succeed first, because the model's CheckConnected refuses every
                // other command until Init has given it a host.
                Assert.Equal("Success", linkObject.Connect("simhost", 5000));
                body(linkObject);
            });
        }

        /// <summary>
        /// Polls the log every 10 ms for at most 500 tries, about 5 s. If the entry never comes it
        /// returns without failing, which leaves the check to the caller's next assertion.
        /// </summary>
        static void WaitFor(string entry) {
            for (int tries = 0; tries < 500 && !Simulator.Log.Contains(entry); tries++)
                Thread.Sleep(10);
        }

        [Fact]
        public void ConnectInitsTheLinkWithHostAndPort() {
            WithConnected(linkObject => Assert.Contains("Init simhost 5000", Simulator.Log));
        }

        [Fact]
        public void ConnectGivesTheLinksRefusal() {
            // An empty host fails Init's check in the model. Connect is expected to hand that
            // refusal back as text starting with Error: rather than throw.
            Client.OnThread(() => Assert.StartsWith("Error:", new ABBLinkObject().Connect("", 5000)));
        }

        [Fact]
        public void StartSimulationMarksTheSimulatorRunningOnlyOnceTheStartCompleted() {
            WithConnected(linkObject => {
                string result = null;
                // StartSimulation runs on its own thread because it is expected to block until
                // StartSimulationCompleted. The model raises that 50 ms after logging the command.
                // Once WaitFor has seen the command, the status read in that window must still say
                // not running.
                Thread start = new Thread(() => result = linkObject.StartSimulation());
                start.Start();
                WaitFor("StartSimulation");
                Assert.False(linkObject.Status.isSimulatorRunning);
                start.Join();
                Assert.Equal("Success", result);
                Assert.True(linkObject.Status.isSimulatorRunning);
                Assert.True(Simulator.Running);
            });
        }

        [Fact]
        public void StopSimulationStopsTheSimulation() {
            WithConnected(linkObject => {
                linkObject.StartSimulation();
                Assert.Equal("Success", linkObject.StopSimulation());
                Assert.False(Simulator.Running);
            });
        }

        [Fact]
        public void FreezeWaitsForAPendingResumeThenForFreezeCompleted() {
            WithConnected(linkObject => {
                // Resume leaves ResumeCompleted 50 ms away. The log order asserted below shows
                // that Freeze waited for it before the model logged Freeze 200.
                linkObject.Resume(Morning, 1f, false);
                Assert.Equal("Success", linkObject.Freeze(200));
                Assert.True(Simulator.Frozen);
                string[] log = Simulator.Log;
                Assert.True(Array.IndexOf(log, "ResumeCompleted") < Array.IndexOf(log, "Freeze 200"), "the freeze waited for the resume");
                // The model raises FreezeCompleted 200 ms after logging Freeze 200, and Freeze has
                // already returned here. Finding the entry therefore shows Freeze also waited for
                // its own completion.
                Assert.Contains("FreezeCompleted", log);
            });
        }

        [Fact]
        public void ResumeSetsTimeSpeedAndReplayAndIsPendingUntilResumeCompleted() {
            WithConnected(linkObject => {
                // Freeze passes its own delay to the model, so Freeze(0) raises FreezeCompleted
                // before the model's call returns.
                linkObject.Freeze(0);
                Assert.Equal("Success", linkObject.Resume(Morning, 2f, true));
                // Time, speed, replay and Frozen hold as soon as Resume returns, since the model
                // sets them before serving the command. Only isResumeCompleted has to wait for the
                // callback.
                Assert.Equal(Morning, Simulator.Time);
                Assert.Equal(2f, Simulator.Speed);
                Assert.True(Simulator.Replay);
                Assert.False(Simulator.Frozen);
                WaitFor("ResumeCompleted");
                Assert.True(linkObject.Status.isResumeCompleted);
            });
        }

        [Fact]
        public void StepExecutionMovesTheTimeOnByTheStepTimesTheSpeed() {
            WithConnected(linkObject => {
                linkObject.Resume(Morning, 1f, false);
                Assert.Equal("Success", linkObject.StepExecution(1000, 2f));
                // A 1000 ms step at speed 2 moves the model's clock 1000 × 2 = 2000 ms, from
                // 10:00:00 to 10:00:02.
                Assert.Equal(Morning.AddSeconds(2), Simulator.Time);
            });
        }

        [Fact]
        public void SaveSnapshotAndSaveSnapshotOnTheFlyReachTheSimulator() {
            WithConnected(linkObject => {
                Assert.Equal("Success", linkObject.SaveSnapshot("A"));
                Assert.Equal("Success", linkObject.SaveSnapshotOnTheFly("B"));
                Assert.Contains("SaveSnapshot A", Simulator.Log);
                Assert.Contains("SaveSnapshotOnTheFly B", Simulator.Log);
            });
        }

        [Fact]
        public void SaveICReachesTheSimulator() {
            WithConnected(linkObject => {
                Assert.Equal("Success", linkObject.SaveIC("IC1", true));
                Assert.Contains("SaveIC IC1 True", Simulator.Log);
            });
        }

        [Fact]
        public void LoadSnapshotBringsBackTheTimeSavedWithIt() {
            WithConnected(linkObject => {
                linkObject.Resume(Morning, 1f, false);
                linkObject.SaveSnapshot("A");
                // Moves the clock a minute past Morning, so getting Morning back can only come
                // from the load.
                linkObject.StepExecution(60000, 1f);
                Assert.Equal("Success", linkObject.LoadSnapshot("A"));
                Assert.Equal(Morning, Simulator.Time);
            });
        }

        [Fact]
        public void LoadICBringsBackTheTimeSavedWithIt() {
            WithConnected(linkObject => {
                linkObject.Resume(Morning, 1f, false);
                linkObject.SaveIC("IC1", false);
                linkObject.StepExecution(60000, 1f);
                Assert.Equal("Success", linkObject.LoadIC("IC1", false));
                Assert.Equal(Morning, Simulator.Time);
            });
        }

        [Fact]
        public void DeleteForgetsWhatIsSavedUnderTheId() {
            WithConnected(linkObject => {
                linkObject.SaveSnapshot("A");
                Assert.Equal("Success", linkObject.Delete("A"));
                // Delete removes the id from both the snapshot and the initial-condition tables.
                // Loading it afterwards is refused, and the refusal comes back as Error: text.
                Assert.StartsWith("Error:", linkObject.LoadSnapshot("A"));
            });
        }

        [Fact]
        public void AbortClearAcknowledgeAndSwitchCheckCommandsReachTheSimulator() {
            WithConnected(linkObject => {
                var commands = new Func<string>[] {
                    linkObject.SaveAbort, linkObject.LoadAbort, linkObject.ClearEvents, linkObject.ClearHistory,
                    linkObject.AckAllAlarms, linkObject.AckLatchedHardwareStatus, linkObject.ClearAlarmComments,
                    linkObject.ClearOperatorNotes, linkObject.StartSwitchCheck, linkObject.StopSwitchCheck };
                foreach (Func<string> command in commands) {
                    Assert.Equal("Success", command());
                    // A method group's Method.Name is the ABBLinkObject method's name. For each of
                    // these ten commands, that name is exactly the line the model logs.
                    Assert.Contains(command.Method.Name, Simulator.Log);
                }
            });
        }

        /// <summary>
        /// A command after Release is not tried: Mono 6.8 aborts the process on a call through a
        /// released COM wrapper, where .NET throws the InvalidComObjectException that ABBLink turns
        /// into "Error:" text.
        /// </summary>
        [Fact]
        public void ReleaseUnsubscribesFromTheLink() {
            WithConnected(linkObject => {
                Assert.Equal("Success", linkObject.Release());
                // An empty Sinks dictionary means every sink this object advised on the link has
                // been unadvised.
                Assert.Empty(Simulator.Sinks);
            });
        }

        [Fact]
        public void StatusPropertyKeepsItsOldValueWhenAHandlerCancels() {
            Client.OnThread(() => {
                ABBLinkObject linkObject = new ABBLinkObject();
                // The handler sets Cancel only for the value refused, so ready is taken and
                // refused is turned down.
                linkObject.StatusPropertyChanging += (string NewValue, ref bool Cancel) => Cancel = NewValue == "refused";
                linkObject.StatusProperty = "ready";
                linkObject.StatusProperty = "refused";
                Assert.Equal("ready", linkObject.StatusProperty);
            });
        }

        [Fact]
        public void EachMethodOfTheEventsInterfaceHasTheClassEventOfTheSameName() {
            foreach (var method in typeof(IABBLinkObjectEvents).GetMethods()) {
                // The null-conditional leaves handler null when the class has no event of that
                // name. The NotNull check then fails instead of a NullReferenceException.
                var handler = typeof(ABBLinkObject).GetEvent(method.Name)?.EventHandlerType.GetMethod("Invoke");
                Assert.NotNull(handler);
                Assert.Equal(method.GetParameters().Select(p => p.ParameterType), handler.GetParameters().Select(p => p.ParameterType));
            }
        }

        [Fact]
        public void GetProcessThreadIDGivesThisProcessAndTheCallingThread() {
            uint processId = 0, threadId = 0, otherThreadId = 0;
            // Each call runs on its own new thread, so the two thread ids are expected to differ.
            // The object is created in this process, so its process id must be the test process's.
            Client.OnThread(() => new ABBLinkObject().GetProcessThreadID(out processId, out threadId));
            Client.OnThread(() => new ABBLinkObject().GetProcessThreadID(out processId, out otherThreadId));
            Assert.Equal((uint)Process.GetCurrentProcess().Id, processId);
            Assert.NotEqual(threadId, otherThreadId);
        }

        /// <summary>
        /// A simulator that completes each command before its call returns.
        /// </summary>
        [Fact]
        public void ACompletionThatComesDuringTheCallIsKept() {
            // With CallbackDelay at 0, Serve raises each completion on the calling thread before
            // the model's method returns. ABBLinkObject must therefore keep a completion that
            // arrives during its own call. CallbackDelay is static and shared with every later
            // test, so finally restores the 50 ms default.
            ITSLinkInterface.CallbackDelay = 0;
            try {
                WithConnected(linkObject => {
                    linkObject.Resume(Morning, 1f, false);
                    linkObject.SaveSnapshot("A");
                    Assert.True(linkObject.Status.isSaveSnapshotCompleted);
                    linkObject.SaveSnapshotOnTheFly("A");
                    linkObject.SaveIC("IC1", false);
                    linkObject.LoadIC("IC1", false);
                    linkObject.LoadSnapshot("A");
                    SimulatorStatus status = linkObject.Status;
                    Assert.Equal(new[] { true, true, true, true, true }, new[] { status.isResumeCompleted, status.isSaveSnapshotCompleted, status.isSaveICCompleted, status.isLoadICCompleted, status.isLoadSnapshotCompleted });
                    // StartSimulation and Freeze, which wait for their completions, must still
                    // return Success when those completions already came during the call.
                    Assert.Equal("Success", linkObject.StartSimulation());
                    Assert.Equal("Success", linkObject.Freeze(0));
                });
            }
            finally {
                ITSLinkInterface.CallbackDelay = 50;
            }
        }

        [Fact]
        public void ARefusedCommandGivesErrorTextAndRaisesItsEventWithTheHResult() {
            // Without Connect, the model refuses StartSimulation and Freeze in CheckConnected, so
            // each command gives Error: text.
            Client.OnThread(() => Assert.StartsWith("Error:", new ABBLinkObject().StartSimulation()));
            Client.OnThread(() => Assert.StartsWith("Error:", new ABBLinkObject().Freeze(0)));
            ABBLink link = new ABBLink();
            link.Status = new SimulatorStatus();
            // raised stays 0 unless StartSimulationCompleted fires, so the E_FAIL check also shows
            // that the event was raised.
            int raised = 0;
            link.StartSimulationCompleted += lError => raised = lError;
            Assert.StartsWith("Error:", link.StartSimulation());
            Assert.Equal(E_FAIL, raised);
            Assert.True(link.Status.isStartSimulationCompleted, "a refused start is not left pending");
        }
    }
}
