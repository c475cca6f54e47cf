/*
 * Tests TaskThreadPool scheduling and the task lifecycle: ending DONE, FAILED or CANCELLED, being
 * held BLOCKED by a type-based dependency, and firing OnSuccess, TaskComplete and TaskCanceled. It
 * also covers TaskGroup's aggregate progress and remaining time, and the rate computed by
 * BytesIOTask. Run and Completion turn TaskComplete into an event the test can wait on, each wait
 * bounded by Timeout, so a stuck pool fails the test instead of hanging it.
 */
namespace VALMELOR.Logical.Tests;

public class TaskTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    private static void Run(Task t)
    {
        // The hook is attached before Sched, since the task may finish before the next line runs
        // and its completion would otherwise be missed.
        var done = Completion(t);
        TaskThreadPool.Sched(t);
        Assert.True(done.Wait(Timeout));
    }

    private static ManualResetEventSlim Completion(Task t)
    {
        var done = new ManualResetEventSlim();
        // This is an assignment, so it replaces any TaskComplete handler set earlier on the task.
        t.TaskComplete = _ => done.Set();
        return done;
    }

    /// <summary>
    /// GateTask and AfterGateTask differ only by type; AfterGateTask names GateTask in Depends, so
    /// dependencies are matched on types, not instances.
    /// </summary>
    private sealed class GateTask : ActionTask { }

    private sealed class AfterGateTask : ActionTask
    {
        public override IList<Type> Depends { get; } = new List<Type> { typeof(GateTask) };
    }

    private sealed class CopyTask : BytesIOTask
    {
        /// <summary>
        /// Execute does nothing; the test drives BytesTransferred by hand.
        /// </summary>
        public override bool CanTriggerAutoSave => false;
        public override void Execute() { }
    }

    [Fact]
    public void Sched_RunsActionAndFuncTasks_ToDone()
    {
        var ran = false;
        var action = new ActionTask { Action = () => ran = Thread.CurrentThread.IsBackground }; // workers must not keep a process alive
        var func = new FuncTask<int> { Func = () => 42 };
        Task? succeeded = null;
        func.OnSuccess = t => succeeded = t;

        Run(action);
        Run(func);

        Assert.Equal((true, TaskState.DONE, TaskState.DONE), (ran, action.State, func.State));
        Assert.Equal(42, func.Result);
        Assert.Same(func, succeeded);
    }

    [Fact]
    public void FailingTask_EndsFailedWithItsException_AndNoOnSuccess()
    {
        var boom = new InvalidOperationException("boom");
        var succeeded = false;
        var task = new ActionTask { Action = () => throw boom, OnSuccess = _ => succeeded = true };

        Run(task);

        Assert.Equal((TaskState.FAILED, false), (task.State, succeeded));
        Assert.Same(boom, task.Exc);
    }

    [Fact]
    public void DependentTask_StaysBlockedWhileItsDependencyRuns_ThenRuns()
    {
        var started = new ManualResetEventSlim();
        var release = new ManualResetEventSlim();
        // The gate signals that it started, then holds its worker until release, so it is still
        // running when after is scheduled.
        var gate = new GateTask { Action = () => { started.Set(); release.Wait(Timeout); } };
        var ranAfterGate = false;
        // Records whether the gate had already finished when after ran, which shows it really
        // waited.
        var after = new AfterGateTask { Action = () => ranAfterGate = gate.IsFinished() };
        var afterDone = Completion(after);
        gate.TaskComplete = _ => throw new InvalidOperationException("callback"); // logged; blocked tasks still run
        TaskThreadPool.Sched(gate);
        Assert.True(started.Wait(Timeout));

        // With its dependency still running, Sched returns false and leaves the task BLOCKED
        // rather than queued.
        Assert.False(TaskThreadPool.Sched(after));
        Assert.Equal(TaskState.BLOCKED, after.State);
        release.Set();

        Assert.True(afterDone.Wait(Timeout));
        Assert.Equal((TaskState.DONE, true), (after.State, ranAfterGate));
    }

    [Fact]
    public void IsDependOn_MatchesSubtypes_ExceptionsWin_NeverItself()
    {
        var gate = new GateTask();
        var onActions = new ActionTask();
        onActions.Depends.Add(typeof(ActionTask));
        // Depending on the ActionTask type matches any subtype, such as GateTask.
        Assert.True(onActions.IsDependOn(gate));
        // A task never depends on itself, even though its own type matches.
        Assert.False(onActions.IsDependOn(onActions));
        onActions.DependsExcept.Add(typeof(GateTask));
        // DependsExcept overrides Depends for GateTask, while AfterGateTask, also a subtype, still
        // matches.
        Assert.False(onActions.IsDependOn(gate));
        Assert.True(onActions.IsDependOn(new AfterGateTask()));
    }

    [Fact]
    public void Cancel_WhileRunning_EndsCancelledAndTellsTheContext()
    {
        var started = new ManualResetEventSlim();
        // Declared first so the lambda can read task.Ctx once the object is assigned.
        ActionTask task = null!;
        bool sawCancel = false, succeeded = false;
        task = new ActionTask
        {
            // Returns as soon as it sees the flag, as a task should: it must still end CANCELLED, without OnSuccess.
            Action = () => { started.Set(); sawCancel = SpinWait.SpinUntil(() => task.Ctx.IsCancelled, Timeout); },
            OnSuccess = _ => succeeded = true,
        };
        Task? canceled = null;
        task.TaskCanceled = t => canceled = t;
        var done = Completion(task);
        TaskThreadPool.Sched(task);
        Assert.True(started.Wait(Timeout));

        task.Cancel();

        Assert.True(done.Wait(Timeout));
        // sawCancel shows the action returned because it saw the flag, not because the spin timed
        // out.
        Assert.Equal((true, true, false), (sawCancel, task.Ctx.IsCancelled, succeeded));
        Assert.Equal(TaskState.CANCELLED, task.State);
        Assert.Same(task, canceled);
    }

    [Fact]
    public void Cancel_KeepsAFinishedOutcome_AndAQueuedOrBlockedTaskNeverRuns()
    {
        var finished = new ActionTask { Action = () => { } };
        Run(finished);
        var fired = false;
        finished.TaskCanceled = _ => fired = true;
        finished.Cancel();
        // Cancelling a task that is already DONE keeps its outcome and does not fire TaskCanceled.
        Assert.Equal((TaskState.DONE, false), (finished.State, fired));

        // Every worker busy, so the next task waits in the queue; a gate keeps the last one blocked.
        var workers = Math.Max(1, Environment.ProcessorCount - 1);
        // This count is taken as the pool's worker count: for example, 8 processors give 7 tasks,
        // each signalling the countdown and then waiting on release.
        var release = new ManualResetEventSlim();
        var started = new CountdownEvent(workers);
        var gate = new GateTask { Action = () => { started.Signal(); release.Wait(Timeout); } };
        TaskThreadPool.Sched(gate);
        // The gate occupies one worker itself, so the loop starts at 1.
        for (var i = 1; i < workers; i++)
            TaskThreadPool.Sched(new ActionTask { Action = () => { started.Signal(); release.Wait(Timeout); } });
        Assert.True(started.Wait(Timeout));
        var ran = new ManualResetEventSlim();
        // Both tasks set the same event, so one wait shows whether either of them ran.
        var queued = new ActionTask { Action = ran.Set };
        var blocked = new AfterGateTask { Action = ran.Set };
        var queuedDone = Completion(queued);
        TaskThreadPool.Sched(queued);
        Assert.False(TaskThreadPool.Sched(blocked));
        queued.Cancel();
        blocked.Cancel();
        // Releasing the workers only after both cancels lets the queued task be picked up already
        // cancelled.
        release.Set();

        // A cancelled queued task still raises TaskComplete.
        Assert.True(queuedDone.Wait(Timeout));
        Assert.False(ran.Wait(TimeSpan.FromSeconds(1)));
        Assert.Equal((TaskState.CANCELLED, TaskState.CANCELLED), (queued.State, blocked.State));
    }

    [Fact]
    public void TaskGroup_LowestProgressAndLongestTimeLeft()
    {
        var group = new TaskGroup();
        long pos = 0, left = 0;
        (long, long, string?) Times() { group.GetMinPos64(ref pos, ref left); group.UpdateTimes(); return (pos, left, group.EstimateRemainTime); }
        // An empty group reports position 100, nothing left, and an empty estimate.
        Assert.Equal((100L, 0L, ""), Times());

        foreach (var (p, l) in new[] { (70L, 5L), (30L, 3725L), (90L, 60L) })
        {
            var t = new ActionTask();
            t.StopTimer(); // its timer would recompute LeftTimeSeconds
            t.Ctx.Pos64 = p;
            t.LeftTimeSeconds = l;
            group.Tasks.Add(t);
        }
        // The lowest of 70, 30 and 90 is 30, and the longest of 5, 3725 and 60 is 3725, which is 1
        // h 2 m 5 s.
        Assert.Equal((30L, 3725L, "01:02:05"), Times());
        group.Tasks[0].LeftTimeSeconds = 90061; // hours go past a day
        // The position and the time left come from different tasks; 90061 s is 25 h 1 m 1 s, shown
        // without rolling over into days.
        Assert.Equal((30L, 90061L, "25:01:01"), Times());

        var slow = new ActionTask();
        slow.StopTimer();
        slow.Start = DateTime.Now.AddHours(-1);
        slow.LastUpdateProgressTime = DateTime.MinValue;
        slow.Ctx.Pos64 = 1; // 99 more hours at this rate
        // One unit of progress in an hour leaves 99 hours for the remaining 99; the seconds digit
        // is left open to allow for elapsed time.
        Assert.StartsWith("99:00:0", slow.FinishedTime);

        group.Tasks[0].LeftTimeSeconds = long.MaxValue; // no TimeSpan of that many seconds
        group.UpdateTimes();
        // The overflowing value yields zeros instead of throwing.
        Assert.Equal("00:00:00", group.EstimateRemainTime);
    }

    [Fact]
    public void BytesTransferred_GivesARateOnlyAfterMoreThanASecond()
    {
        var task = new CopyTask();
        task.StopTimer();
        var changed = new List<string?>();
        task.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        task.BytesTransferred = 1000; // baseline
        task.BytesTransferred = 2000;
        // A second update inside the same second gives no rate yet.
        Assert.Equal(0, task.BytesPerSecond);

        Thread.Sleep(1100); // the rule under test: more than a second since the baseline
        task.BytesTransferred = 5000;

        // Counted from either the 1000 or the 2000 mark, at most 4000 bytes moved over more than a
        // second, so the rate must be nonzero and at most 4000.
        Assert.InRange(task.BytesPerSecond, 1, 4000);
        Assert.Contains(nameof(BytesIOTask.BytesPerSecond), changed);
    }
}
