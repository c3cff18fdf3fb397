using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PassiveTimer.Desktop;
using PassiveTimerUI;
using SOLRIFENEndpoints;
using Xunit;

namespace SOLRIFEN.Tests
{
    [Collection("Service")]
    public class PassiveTimerTests : IDisposable
    {
        private static readonly DateTime Nine = new DateTime(2024, 3, 4, 9, 0, 0, DateTimeKind.Utc);
        private readonly ServiceFixture _service;
        // Ends the recorders and workers a test starts, also when it fails.
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        public PassiveTimerTests(ServiceFixture service)
        {
            _service = service;
            Unsaved = new List<ActiveWindowInfo>();
        }

        /// <summary>
        /// Read only while no recorder is sending: a file the recorder holds reads as empty.
        /// </summary>
        private static List<ActiveWindowInfo> Unsaved
        {
            get => new PassiveTimerFileFactory().GetPassiveTimerFile().UnsavedData;
            set => new PassiveTimerFileFactory().GetPassiveTimerFile().UnsavedData = value;
        }

        public void Dispose() => _cancel.Cancel();

        private static ActiveWindowInfo Window(string title) => new ActiveWindowInfo { ProcessWindowTitle = title };

        private static string[] Spans() =>
            Unsaved.Select(l => $"{l.ProcessWindowTitle} {l.StartTime:HH:mm}-{l.EndTime:HH:mm}").ToArray();

        [Fact]
        public async Task ARecorderFedTwoWindowsSavesTheFirstWithItsSpanAndItsSendRoundDeliversIt()
        {
            _service.SignIn();
            var recorder = new Rig().RecorderFactory.CreateTimeRecorder(_cancel.Token, 20);
            recorder.Record(Window("Ledger - Solbenor"), Nine, default);
            recorder.Record(Window("Ledger - Solbenor"), Nine.AddMinutes(3), default);
            recorder.Record(Window("Budget - Solbenor"), Nine.AddMinutes(7), default);
            Assert.Equal(new[] { "Ledger - Solbenor 09:00-09:07" }, Spans());

            var sending = recorder.Start();
            string storedFile = Path.Combine(_service.DataFolder, "activities-company-1.json");
            Assert.True(SpinWait.SpinUntil(() => File.Exists(storedFile), 10000));
            _cancel.Cancel();
            Assert.Same(sending, await Task.WhenAny(sending, Task.Delay(10000)));

            Assert.Empty(Unsaved);
            var stored = JArray.Parse(File.ReadAllText(storedFile));
            Assert.Equal("Ledger - Solbenor", (string)stored.Single()["processWindowTitle"]);
            Assert.Equal(TimeSpan.FromMinutes(7), (DateTime)stored[0]["endTime"] - (DateTime)stored[0]["startTime"]);
        }

        [Fact]
        public async Task AFailedSendKeepsTheLogForTheNextRound()
        {
            _service.SignIn();
            RegistryAccessor.WriteToRegistry("TOKEN", "stale");
            var log = new RecordingLog();
            var recorder = new Rig(log).RecorderFactory.CreateTimeRecorder(_cancel.Token, 20);
            recorder.Record(Window("Ledger - Solbenor"), Nine, default);
            recorder.Record(Window("Budget - Solbenor"), Nine.AddMinutes(7), default);

            var sending = recorder.Start();
            Assert.True(SpinWait.SpinUntil(() => log.Exceptions > 0, 10000));
            _cancel.Cancel();
            Assert.Same(sending, await Task.WhenAny(sending, Task.Delay(10000)));

            Assert.Equal(new[] { "Ledger - Solbenor 09:00-09:07" }, Spans());
        }

        [Fact]
        public async Task TheWorkerRunsOnItsOwnThreadUntilItsTokenEndsAndKeepsTheOpenLog()
        {
            var rig = new Rig();
            var factory = new PassiveTimerWorkerTaskFactory(Log.Instance, rig.Clock, rig.Window, rig.Tracker, rig.RecorderFactory, rig.IsRecording);

            var task = factory.CreateWorkerTask(_cancel.Token, 10).Task;
            Assert.True(SpinWait.SpinUntil(() => rig.Window.Reads >= 2, 5000));
            Assert.True(rig.IsRecording.IsTimeMonitorEnabled);
            rig.Clock.UtcNow = Nine.AddMinutes(5);
            _cancel.Cancel();

            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            Assert.False(rig.IsRecording.IsTimeMonitorEnabled);
            Assert.Equal(new[] { "Ledger - Solbenor 09:00-09:05" }, Spans());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnIdleSpellKeptUnderAnotherDescriptionIsItsOwnLogAndDiscardedIsCutOff(bool keep)
        {
            var rig = new Rig();
            rig.Prompt.Answer = new IdleTrackerPromptResult { KeepLog = keep, LogDescription = "Meeting at Minerex Calleria" };

            rig.Cycle("Ledger - Solbenor", 0, 0);
            rig.Cycle("Ledger - Solbenor", 20, 900000);
            rig.Cycle("Ledger - Solbenor", 21, 100);
            rig.Cycle("Budget - Solbenor", 30, 0);

            Assert.Equal(new[] { "Ledger - Solbenor|15|0" }, rig.Prompt.Calls);
            var expected = keep
                ? new[] { "Ledger - Solbenor 09:00-09:06", "Meeting at Minerex Calleria 09:06-09:21", "Ledger - Solbenor 09:21-09:30" }
                : new[] { "Ledger - Solbenor 09:00-09:06", "Ledger - Solbenor 09:21-09:30" };
            Assert.Equal(expected, Spans());
        }

        [Fact]
        public void ALockedWorkstationsTimeIsOfferedOnceAfterUnlock()
        {
            var rig = new Rig();
            rig.Cycle("Ledger - Solbenor", 0, 0);
            rig.Events.Raise(SessionSwitchReason.SessionLock);
            rig.Cycle("Ledger - Solbenor", 30, 0);
            Assert.Empty(rig.Prompt.Calls);

            rig.Events.Raise(SessionSwitchReason.SessionUnlock);
            rig.Cycle("Ledger - Solbenor", 31, 0);
            rig.Cycle("Ledger - Solbenor", 32, 0);

            Assert.Equal(new[] { "<null>|0|250" }, rig.Prompt.Calls);
        }

        [Fact]
        public void WhilePausedNothingIsRecordedAndTheOpenLogEnds()
        {
            var rig = new Rig();
            rig.Cycle("Ledger - Solbenor", 0, 0);
            rig.IsRecording.DontRecordUntilUtc = Nine.AddHours(1);

            rig.Cycle("Ledger - Solbenor", 10, 0);
            rig.Cycle("Budget - Solbenor", 20, 0);
            rig.Cycle("Ledger - Solbenor", 30, 0);

            Assert.Equal(new[] { "Ledger - Solbenor 09:00-09:10" }, Spans());
        }

        [Fact]
        public void ThePreferencesCacheFollowsThePermissionAndTheMachinePreference()
        {
            var machine = new MachinePreferencesFileFactory();
            var cache = new PassiveTimerPreferencesCache(Log.Instance, machine, new AuthorizationFactory(), new SessionManagerWrapper());
            try
            {
                machine.GetPreferencesFile().EnableActivityLog = true;
                _service.SignIn("ada");
                Assert.True(cache.IsActivityLogEnabled);
                _service.SignIn("bob");
                Assert.False(cache.IsActivityLogEnabled);

                machine.GetPreferencesFile().EnableActivityLog = false;
                _service.SignIn("ada");
                Assert.False(cache.IsActivityLogEnabled);

                // Signed out there are no bindings, and the machine preference alone decides.
                machine.GetPreferencesFile().EnableActivityLog = true;
                AuthorizationSingleton.Instance.DeleteToken();
                Assert.True(cache.IsActivityLogEnabled);
            }
            finally
            {
                machine.GetPreferencesFile().EnableActivityLog = true;
            }
        }

        [Fact]
        public void GetNextHourIsTheStartOfTheFollowingHour()
        {
            Assert.Equal(new DateTime(2024, 4, 1, 0, 0, 0, DateTimeKind.Local), StaticDateUtils.GetNextHour(new DateTime(2024, 3, 31, 23, 40, 12, DateTimeKind.Local)));
            Assert.Equal(DateTimeKind.Local, StaticDateUtils.GetNextHour(new DateTime(2024, 3, 31, 23, 40, 12, DateTimeKind.Local)).Kind);
            Assert.Equal(new DateTime(2024, 3, 4, 11, 0, 0), StaticDateUtils.GetNextHour(new DateTime(2024, 3, 4, 10, 0, 0)));
        }

        /// <summary>
        /// The real tracker, recorder and worker, with the clock, user32's idle time, session events,
        /// the foreground window and the prompt replaced.
        /// </summary>
        private class Rig
        {
            public readonly FakeClock Clock = new FakeClock { UtcNow = Nine };
            public readonly FakeIdleTime Idle = new FakeIdleTime();
            public readonly FakeSystemEvents Events = new FakeSystemEvents();
            public readonly FakePrompt Prompt = new FakePrompt();
            public readonly FakeWindow Window = new FakeWindow { Title = "Ledger - Solbenor" };
            public readonly PassiveTimerIsRecording IsRecording;
            public readonly IdleTimeAndEventTracker Tracker;
            public readonly TimeRecorderFactory RecorderFactory;
            private readonly PassiveTimerWorkerTask _worker;

            public Rig(ILog log = null)
            {
                IsRecording = new PassiveTimerIsRecording(Clock);
                Tracker = new IdleTimeAndEventTracker(Log.Instance, Clock, Idle, Events, Prompt, new LockedWorkstationInfo(), IsRecording);
                RecorderFactory = new TimeRecorderFactory(new CoreServicesApi(), log ?? Log.Instance, Clock, new PassiveTimerFileFactory(),
                    new FavIconExtractor(new FavIconExtractorWebServices()));
                _worker = new PassiveTimerWorkerTask(Log.Instance, Clock, Window, Tracker, RecorderFactory.CreateTimeRecorder(CancellationToken.None, 60000),
                    IsRecording, CancellationToken.None, 1000);
            }

            public void Cycle(string title, int minute, uint idleMilliseconds)
            {
                Window.Title = title;
                Clock.UtcNow = Nine.AddMinutes(minute);
                Idle.Value = idleMilliseconds;
                _worker.RunCycle();
            }
        }

        private class FakeClock : IDateTimeUtils
        {
            public DateTime UtcNow { get; set; }
            public IStopwatch StartNewStopwatch() => new FakeStopwatch();
        }

        private class FakeStopwatch : IStopwatch
        {
            public TimeSpan Elapsed => TimeSpan.Zero;
            public void Stop() { }
        }

        private class FakeIdleTime : IIdleTime
        {
            public uint Value;
            public uint GetIdleTime() => Value;
        }

        private class FakeSystemEvents : ISystemEvents
        {
            public event SessionSwitchEventHandler SessionSwitch;
            public void Raise(SessionSwitchReason reason) => SessionSwitch?.Invoke(this, new SessionSwitchEventArgs(reason));
        }

        private class FakePrompt : IShowIdleTrackerPrompt
        {
            public IdleTrackerPromptResult Answer;
            public readonly List<string> Calls = new List<string>();

            public IdleTrackerPromptResult Show(string windowTitle, TimeSpan idleTime, IStopwatch stopwatch, int pauseBeforeShow)
            {
                Calls.Add($"{windowTitle ?? "<null>"}|{(int)idleTime.TotalMinutes}|{pauseBeforeShow}");
                return Answer;
            }
        }

        private class FakeWindow : IForegroundWindow
        {
            public volatile string Title;
            public int Reads;

            public ActiveWindowInfo GetActiveWindow()
            {
                Interlocked.Increment(ref Reads);
                return new ActiveWindowInfo { ProcessWindowTitle = Title };
            }
        }

        private class RecordingLog : ILog
        {
            private int _exceptions;
            public int Exceptions => _exceptions;
            public void WriteWithMethodName(string msg, string callerMemberName = "") { }
            public void LogException(Exception e, string callerMemberName = "") => Interlocked.Increment(ref _exceptions);
            public void VerboseWrite(string msg, string callerMemberName = "") { }
            public string Mask(string text, int visibleLength) => text;
        }
    }
}
