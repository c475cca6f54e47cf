namespace VALMELOR.Logical
{
    /// <summary> 表示只包含一个Action的任务 </summary>
    public class ActionTask : Task
    {/// <summary> 要执行的Action </summary>
        public Action Action { get; set; }

        /// <inheritdoc />
        public override bool CanTriggerAutoSave => false;

        /// <inheritdoc />
        public override void Execute()
        {
            // A null Action throws here, and the pool then marks the task FAILED.
            Action.Invoke();
        }
    }
}
