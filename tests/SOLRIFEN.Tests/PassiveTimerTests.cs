using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using PassiveTimer.Desktop;
using PassiveTimerUI;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.SecurityServices.DTOs;
using Xunit;

namespace SOLRIFEN.Tests
{
    public class PassiveTimerTests
    {
        private static readonly DateTime Nine = new DateTime(2024, 3, 4, 9, 0, 0, DateTimeKind.Utc);

        public PassiveTimerTests()
        {
            Unsaved = new List<ActiveWindowInfo>();
        }

        private static List<ActiveWindowInfo> Unsaved
        {
            get => new PassiveTimerFileFactory().GetPassiveTimerFile().UnsavedData;
            set => new PassiveTimerFileFactory().GetPassiveTimerFile().UnsavedData = value;
        }

        private static string[] Spans() =>
            Unsaved.Select(l => $"{l.ProcessWindowTitle} {l.StartTime:HH:mm}-{l.EndTime:HH:mm}").ToArray();

        [Fact]
        public async System.Threading.Tasks.Task TheWorkerRunsOnItsOwnThreadUntilItsTokenEndsAndKeepsTheOpenLog()
        {
            var rig = new Rig();
            var cancel = new CancellationTokenSource();
            var factory = new PassiveTimerWorkerTaskFactory(Log.Instance, rig.Clock, rig.Window, rig.Tracker, rig.RecorderFactory, rig.IsRecording);

            var task = factory.CreateWorkerTask(cancel.Token, 10).Task;
            Assert.True(SpinWait.SpinUntil(() => rig.Window.Reads >= 2, 5000));
            Assert.True(rig.IsRecording.IsTimeMonitorEnabled);
            rig.Clock.UtcNow = Nine.AddMinutes(5);
            cancel.Cancel();

            Assert.Same(task, await System.Threading.Tasks.Task.WhenAny(task, System.Threading.Tasks.Task.Delay(5000)));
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
        public void ThePreferencesCacheFollowsThePermissionAndTheMachinePreferenceOnAUserChange()
        {
            var session = new FakeSessionManager { Bindings = new FakeBindings(), Granted = true };
            var authorization = new FakeAuthorization { UserId = "calleria-1" };
            var machine = new FakeMachinePreferences { EnableActivityLog = true };
            var cache = new PassiveTimerPreferencesCache(Log.Instance, machine, authorization, session);
            Assert.True(cache.IsActivityLogEnabled);

            session.Granted = false;
            Assert.True(cache.IsActivityLogEnabled);
            authorization.UserId = "calleria-2";
            Assert.False(cache.IsActivityLogEnabled);

            session.Bindings = null;
            authorization.UserId = "calleria-3";
            Assert.True(cache.IsActivityLogEnabled);

            machine.EnableActivityLog = false;
            authorization.UserId = "calleria-4";
            Assert.False(cache.IsActivityLogEnabled);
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

        private class FakeBindings : ISessionBindings
        {
            public string CompanyId => "minerex";
            public string ContactId => null;
        }

        private class FakeSessionManager : ISessionManager
        {
            public ISessionBindings Bindings;
            public bool Granted;
            public ISessionBindings GetSessionBindings() => Bindings;
            public bool IsFeatureResourcePermissionGranted(string feature, string resource) =>
                Granted && feature == "TimeAndBilling" && resource == ResourcePermissionTypes.AutoTimer;
        }

        private class FakeAuthorization : IAuthorizationFactory, IAuthorization
        {
            public string UserId { get; set; }
            public string AuthorizationToken => null;
            public IAuthorization GetAuthorization() => this;
            public System.Threading.Tasks.Task<bool> IsTokenValid(string linkedAcctID = null) => System.Threading.Tasks.Task.FromResult(true);
            public void DeleteToken() { }
        }

        private class FakeMachinePreferences : IMachinePreferencesFileFactory, IMachinePreferencesFile
        {
            public bool EnableActivityLog { get; set; }
            public IMachinePreferencesFile GetPreferencesFile() => this;
        }
    }
}
