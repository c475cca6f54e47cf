/*
 * Runs an optional delegate and stores its return value in Result; a null Func leaves Result
 * untouched.
 */
namespace VALMELOR.Logical
{
    public class FuncTask<T> : Task
    {
        public Func<T?>? Func { get; set; }
        /// <inheritdoc />
        public override bool CanTriggerAutoSave => false;

        /// <inheritdoc />
        public override void Execute()
        {
            if (Func != null)
            {
                Result = Func();
            }
        }
    }
}
