/*
 * Base for units of work run by TaskThreadPool. It holds state, timing, result and error fields
 * that raise change notifications, and it estimates remaining time from the Pos64 percentage of
 * its ProgressWithCancel context. From construction, a one-second timer and the context's Pos64
 * changes both feed _UpdateProgressInfo, which refreshes LeftTimeSeconds and FinishedTime at most
 * once a second until progress reaches 100. The pool sets Start, State and Pos64, calls Execute,
 * then stops the timer; Cancel marks the task CANCELLED before flagging the context. Depends and
 * DependsExcept decide, through IsDependOn, which active tasks hold this one back.
 */
using VALMELOR.Logical.Attributes;
namespace VALMELOR.Logical
{
    public abstract class Task : VALMELOR.Foundation.MVVM.ObservableModel
    {
        /// <summary>
        /// Callback fields invoked with the task itself: the pool calls TaskComplete after each
        /// dequeue, Cancel calls TaskCanceled, and every timer tick calls TaskProgressChange.
        /// </summary>
        public TaskCompleteHandler? TaskComplete;
        public TaskCanceledHandler? TaskCanceled;
        public TaskProgressChangeHandler? TaskProgressChange;

        private bool _isPausable = false;
        /// <summary>
        /// Starts at construction time, so the first throttled progress update comes about a second
        /// later unless progress reaches 100 first.
        /// </summary>
        private DateTime _lastUpdateProgressTime = DateTime.Now;

        private bool _hiddenOnUI;

        private long _leftTimeSeconds;
        private TimeSpan _duration;

        /// <summary>
        /// Construction time. The pool overwrites it when a worker picks up the task, and
        /// CalcLeftSeconds measures elapsed time from it.
        /// </summary>
        private DateTime _start = DateTime.Now;
        private DateTime _end = DateTime.Now;
        private string _finishedTime = string.Empty;

        /// <summary>
        /// Copy of Ctx.Pos64, kept current by the handler in the constructor. A value of 100 or
        /// more lets _UpdateProgressInfo skip its one-second throttle.
        /// </summary>
        private long _lastPos64;
        private ProgressWithCancel _ctx = new();
        private object? _result;
        private bool _isSuccess;
        private string? _icon;
        private string? _name;
        private TaskState _state;
        public bool IsScanLVM;

        /// <summary>
        /// Each concrete task declares this; ActionTask and FuncTask return false.
        /// </summary>
        public abstract bool CanTriggerAutoSave { get; }
        /// <summary>
        /// Ticks every second from construction until StopTimer, and is null afterwards.
        /// </summary>
        private System.Threading.Timer ElapsedTimer { get; set; }
        public bool IsPausable
        {
            get => _isPausable;
            set
            {
                if (_isPausable != value)
                {
                    _isPausable = value;
                    OnPropertyChanged(nameof(IsPausable));
                }
            }
        }

        public bool HidenOnUI
        {
            get => _hiddenOnUI;
            set
            {
                if (value != _hiddenOnUI)
                {
                    _hiddenOnUI = value;
                    OnPropertyChanged(nameof(HidenOnUI));
                }
            }
        }
        /// <summary> 任务成功完成后的回调 </summary>
        [IOIgnore]
        public TaskSuccessHandler? OnSuccess { get; set; }
        public long LeftTimeSeconds
        {
            get => _leftTimeSeconds;
            set
            {
                if (_leftTimeSeconds != value)
                {
                    _leftTimeSeconds = value;
                    OnPropertyChanged(nameof(LeftTimeSeconds));
                }
            }
        }

        public TimeSpan Duration
        {
            get => _duration;
            set
            {
                if (value != _duration)
                {
                    _duration = value;
                    OnPropertyChanged(nameof(Duration));
                }
            }
        }

        /// <summary>
        /// DONE, CANCELLED and FAILED are the terminal states. TaskThreadPool.GetActiveTask
        /// excludes the same three.
        /// </summary>
        public bool IsFinished()
        {
            if (this.State == TaskState.DONE || this.State == TaskState.CANCELLED || this.State == TaskState.FAILED)
                return true;
            return false;
        }
        /// <summary> 
        /// 由线程池调用用于暂停任务的执行 
        /// </summary>
        public virtual void Suspend()
        {

        }
        /// <summary>
        /// Empty hook, like Suspend and Canceled, for subclasses to override.
        /// </summary>
        public virtual void Resume()
        {

        }

        /// <summary> 由线程池调用用于取消Task的执行 </summary>
        public virtual void Canceled()
        {

        }
        /// <summary> 由线程池 </summary>
        public abstract void Execute();

        /// <summary>
        /// Returns true when other is an instance of a type in Depends, subclasses included through
        /// IsInstanceOfType, and of no type in DependsExcept; an exclusion wins over a dependency.
        /// A null argument or the task itself never counts. Example: with Task in Depends and
        /// ActionTask in DependsExcept, every active task except ActionTask instances blocks this
        /// one.
        /// </summary>
        public bool IsDependOn(Task? other)
        {
            if (other is null || other == this)
                return false;
            foreach (var t in DependsExcept)
            {
                if (t.IsInstanceOfType(other))
                    return false;
            }
            foreach (var t in Depends)
            {
                if (t.IsInstanceOfType(other))
                    return true;
            }
            return false;
        }

        public DateTime LastUpdateProgressTime
        {
            get => _lastUpdateProgressTime;
            set
            {
                if (value != _lastUpdateProgressTime)
                {
                    _lastUpdateProgressTime = value;
                    OnPropertyChanged(nameof(LastUpdateProgressTime));
                }
            }
        }
        /// <summary> 上次100%的百分比 </summary>
        public long LastPos64
        {
            get => _lastPos64;
            set
            {
                if (_lastPos64 != value)
                {
                    _lastPos64 = value;
                    OnPropertyChanged(nameof(LastPos64));
                }
            }
        }

        /// <summary> 此任务所依赖的任何类型，如果依赖的任务正在执行，则会阻塞此任务的执行 </summary>
        public virtual IList<Type> Depends { get; } = new List<Type>();
        /// <summary> 此任务所依赖的任何类型，但不包括以下的类型 </summary>
        public virtual IList<Type> DependsExcept { get; } = new List<Type>();

        /// <summary>
        /// The timer starts here rather than in Execute, so progress refresh and TaskProgressChange
        /// also run while the task is queued or blocked.
        /// </summary>
        public Task()
        {
            FinishedTime = "00:00:00";
            _StartTimer();
            // The handler is attached to the ProgressWithCancel present at construction. It
            // mirrors Pos64 into LastPos64 before refreshing, because _UpdateProgressInfo reads
            // LastPos64 to decide whether to bypass the throttle.
            Ctx.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(ProgressWithCancel.Pos64))
                {
                    var prog = sender as ProgressWithCancel;
                    LastPos64 = prog.Pos64;
                    _UpdateProgressInfo();
                }
            };
        }
        private void _StartTimer()
        {
            // With a due time of 0 and a period of 1000 ms, the first tick comes at once and then
            // one every second, on a thread-pool thread.
            ElapsedTimer = new System.Threading.Timer(_RefreshTimer, this, 0, 1000);
        }
        /// <summary>
        /// Disposes the timer and clears the reference, so a second call finds null and does
        /// nothing. The pool calls it after every dequeue, and Cancel calls it too.
        /// </summary>
        public void StopTimer()
        {
            if (ElapsedTimer != null)
            {
                ElapsedTimer.Dispose();
                ElapsedTimer = null;
            }
        }
        /// <summary>
        /// Each tick raises TaskProgressChange even when the throttled update did nothing.
        /// </summary>
        private void _RefreshTimer(object parameter)
        {
            _UpdateProgressInfo();
            TaskProgressChange?.Invoke(this);
        }

        private void _UpdateProgressInfo()
        {
            // The cast truncates to whole seconds, so a full second must pass. Reaching 100
            // percent forces an update so the final estimate is not held back.
            if ((int)(DateTime.Now - LastUpdateProgressTime).TotalSeconds >= 1 || this.LastPos64 >= 100)
            {
                LeftTimeSeconds = CalcLeftSeconds();
                this.FinishedTime = FormatFinishedTime(LeftTimeSeconds);
                this.LastUpdateProgressTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Linear extrapolation: elapsed seconds per percent, times the percent left. Example: 10 s
        /// elapsed at Pos64 25 gives 75 * (10 / 25) = 30 s. At Pos64 0 the result is 100 times the
        /// elapsed seconds, so 10 s gives 1000 s. Above 100 the remainder is clamped to 0.
        /// </summary>
        private long CalcLeftSeconds()
        {
            var sec = DateTime.Now - this.Start;
            if (sec.TotalSeconds > 0)
            {
                var left = 100 - this.Ctx.Pos64;
                if (left < 0)
                    left = 0;
                if (this.Ctx.Pos64 == 0)
                    return (long)(left * sec.TotalSeconds);
                return (long)(left * (sec.TotalSeconds / this.Ctx.Pos64));
            }
            return 0;
        }
        private string FormatFinishedTime(long second)
        {
            // Zero, negative or oversized values produce an empty string; hours go past 24.
            if (second <= 0)
                return "";

            if (second > Int32.MaxValue)
                return "";

            // Example: 3725 s formats as 01:02:05, and 90000 s as 25:00:00.
            var timeSpan = new TimeSpan(0, 0, Convert.ToInt32(second));
            return string.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
        }

        #region ==--IO Operation--==

        public void Cancel()
        {
            // A finished task keeps its outcome.
            if (IsFinished())
                return;
            // The state is set before the flag, so a running Execute that returns on the flag
            // leaves a CANCELLED task, which the pool does not overwrite with DONE.
            this.State = TaskState.CANCELLED;
            this.Ctx.IsCancelled = true;
            if (TaskCanceled != null)
            {
                // Subscribers run synchronously on the cancelling thread, before the timer stops
                // and the Canceled hook runs.
                TaskCanceled(this);
            }
            StopTimer();
            // The subclass hook runs last, after the state, the flag and the event are in place.
            Canceled();
        }

        /// <summary> 任务执行完成后者的结果 </summary>
        public object? Result
        {
            // The change check compares object references, so a newly boxed value equal to the old
            // one still raises a notification.
            get => _result;
            set
            {
                if (_result != value)
                {
                    _result = value;
                    OnPropertyChanged(nameof(Result));
                }
            }
        }
        /// <summary> 执行的结果是否成功 </summary>
        public bool IsSucess
        {
            get => _isSuccess;
            set
            {
                if (_isSuccess != value)
                {
                    _isSuccess = value;
                    OnPropertyChanged(nameof(IsSucess));
                }
            }
        }
        public string? Icon
        {
            get => _icon;
            set
            {
                if (value != _icon)
                {
                    _icon = value;
                    OnPropertyChanged(nameof(Icon));

                }
            }
        }
        public string? Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary> 任务状态 </summary>
        public TaskState State
        {
            // Execute may change this. The pool promotes a task to DONE only if it is still
            // RUNNING after Execute returns.
            get => _state;
            set
            {
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged(nameof(State));
                }
            }
        }

        public DateTime Start
        {
            get => _start;
            set
            {
                if (_start != value)
                {
                    _start = value;
                    OnPropertyChanged(nameof(Start));
                }
            }
        }
        public DateTime End
        {
            get => _end;
            set
            {
                if (value != _end)
                {
                    _end = value;
                    OnPropertyChanged(nameof(End));
                }
            }
        }
        /// <summary>
        /// Holds the remaining-time estimate as hh:mm:ss. The constructor sets it to 00:00:00, and
        /// it is empty when FormatFinishedTime gets zero, a negative value or an oversized value.
        /// </summary>
        public string FinishedTime
        {
            get => _finishedTime;
            set
            {
                if (value != _finishedTime)
                {
                    _finishedTime = value;
                    OnPropertyChanged(nameof(FinishedTime));
                }
            }
        }

        private Exception? _exc;
        [IOIgnore]
        public Exception? Exc
        {
            get => _exc;
            set
            {
                if (value != _exc)
                {
                    _exc = value;
                    OnPropertyChanged(nameof(Exc));
                }
            }
        }

        /// <summary>
        /// Carries Pos64 progress in percent, with 100 meaning complete, and the IsCancelled flag
        /// that Cancel sets for Execute to observe.
        /// </summary>
        public ProgressWithCancel Ctx
        {
            get => _ctx;
            set
            {
                if (_ctx != value)
                {
                    _ctx = value;
                    OnPropertyChanged(nameof(Ctx));
                }
            }
        }
        #endregion
    }
}
