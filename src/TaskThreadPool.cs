/*
 * Schedules Task objects onto a fixed set of background worker threads that block on a shared
 * queue. Sched either queues a task or parks it as BLOCKED when an unfinished task matches its
 * IsDependOn rules; both cases add it to _allTasks, the list every dependency check reads. A
 * worker sets Start, progress and RUNNING, runs Execute, promotes a still-RUNNING task to DONE and
 * records any exception. It then stops the task's timer, raises TaskComplete and retries the
 * blocked tasks. displock guards the lists, while _pendings is thread-safe by itself.
 */
using VALMELOR.Foundation.Logging;
using System.Collections.Concurrent;
namespace VALMELOR.Logical
{
    public static class TaskThreadPool
    {
        /// <summary>
        /// Sched adds to this under displock and the workers take from it; Take blocks while it is
        /// empty.
        /// </summary>
        static BlockingCollection<Task> _pendings = new BlockingCollection<Task>();
        static readonly List<Task> _allTasks = new List<Task>();
        static readonly List<Task> _blocked = new List<Task>();
        static readonly List<Thread> _workers = new List<Thread>();

        /// <summary>
        /// Reads _allTasks under the lock; finished tasks are never removed from that list.
        /// </summary>
        public static List<Task> GetActiveTask() { lock (displock) return _allTasks.Where(x => x.State != TaskState.CANCELLED && x.State != TaskState.FAILED && x.State != TaskState.DONE).ToList(); }

        /// <summary>
        /// activeTasks holds every task not DONE, CANCELLED or FAILED, so queued, running and
        /// blocked tasks all hold back a dependant.
        /// </summary>
        private static bool _CanDispatch(Task task, List<Task> activeTasks)
        {
            foreach (Task t in activeTasks)
            {
                if (task.IsDependOn(t))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false both for null and for a task parked as BLOCKED; true means the task was
        /// queued. Workers start on the first queued task.
        /// </summary>
        public static bool Sched(Task task)
        {
            if (task is null)
                return false;
            lock (displock)
            {
                var activeTasks = GetActiveTask();
                if (!_CanDispatch(task, activeTasks))
                {
                    task.State = TaskState.BLOCKED;
                    _blocked.Add(task);
                    _allTasks.Add(task);
                    return false;
                }
                task.State = TaskState.QUEUED;
                _allTasks.Add(task);
                _pendings.Add(task);
                // Checked here under displock and again under the _workers lock in _StartWorkers,
                // so concurrent first calls create only one set of threads.
                if (_workers.Count == 0)
                {
                    _StartWorkers();
                }
            }
            return true;
        }

        /// <summary>
        /// Runs on a worker after each dequeued task. Sched and GetActiveTask re-enter displock,
        /// which Monitor allows on the same thread.
        /// </summary>
        private static void _SchedBlockedTasks()
        {
            lock (displock)
            {
                foreach (var x in _blocked)
                {
                    var actives = GetActiveTask();
                    if (x.State == TaskState.BLOCKED && _CanDispatch(x, actives))
                    {
                        Sched(x);
                    }
                }
                // Tasks that are now QUEUED, or were cancelled while waiting, leave the blocked
                // list; the rest wait for the next completion.
                _blocked.RemoveAll(x => x.State != TaskState.BLOCKED);
            }
        }
        private static void _StartWorkers()
        {
            lock (_workers)
            {
                if (_workers.Count == 0)
                {
                    // Leaves one processor free, with a floor of one: 8 processors give 7 workers,
                    // and 1 gives 1.
                    var processorCount = Environment.ProcessorCount;
                    processorCount--;
                    if (processorCount <= 0)
                        processorCount = 1;
                    for (int i = 0; i < processorCount; ++i)
                    {
                        var thread = new Thread(_Loop);
                        thread.Name = $"TaskThreadPool-{i}";
                        // Background threads do not keep the process alive when it exits.
                        thread.IsBackground = true;
                        _workers.Add(thread);
                        thread.Start();
                    }
                }
            }
        }

        private static readonly object displock = new object();

        private static void _Loop()
        {
            while (true)
            {
                var task = _pendings.Take();
                if (task == null)
                    break; // 任务不会为空，如果为空代表对象管理系统退出
                else
                {
                    Log.d(task.Name + " starts");
                    try
                    {
                        // A task cancelled while queued is not run; finally still completes it.
                        if (task.State == TaskState.CANCELLED)
                            continue;
                        task.Start = DateTime.Now;
                        // Progress is reset and Start refreshed before RUNNING, so the
                        // remaining-time estimate measures from the actual run.
                        task.Ctx.Pos64 = 0;
                        task.State = TaskState.RUNNING;
                        task.Execute();
                        // Execute may leave a different state, such as CANCELLED from Cancel. Only
                        // a task still RUNNING becomes DONE and gets OnSuccess, and exceptions
                        // from OnSuccess are logged without failing the task.
                        if (task.State == TaskState.RUNNING)
                        {
                            task.State = TaskState.DONE;
                            try
                            {
                                task.OnSuccess?.Invoke(task);
                            }
                            catch (Exception ex)
                            {
                                Log.e(ex);
                            }
                        }
                        // Progress is forced to 100 and the estimate to 0 for cancelled runs as
                        // well as completed ones; a thrown exception skips these lines.
                        task.Ctx.Pos64 = 100;
                        task.LeftTimeSeconds = 0;
                        task.End = DateTime.Now;
                    }
                    catch (Exception e)
                    {
                        // An exception from Execute or from any step before it lands here and
                        // marks the task FAILED, with the exception kept in Exc.
                        task.Exc = e;
                        task.State = TaskState.FAILED;

                        Log.e(e);
                    }
                    finally
                    {
                        // Runs for every dequeued task, including one skipped because it was
                        // cancelled while queued. TaskComplete therefore fires once per dequeue,
                        // and the blocked tasks are re-examined after each one.
                        task.StopTimer();
                        Log.d(task.Name + " complete, TaskComplete will be called.");
                        try
                        {
                            task.TaskComplete?.Invoke(task);
                        }
                        catch (Exception ex)
                        {
                            Log.e(ex);
                        }
                        Log.d(task.Name + " complete callback done.");
                        _SchedBlockedTasks();
                    }
                }
            }
        }
    }
}
