/*
 * Lifecycle states of a task, from creation through queueing and running to a terminal outcome.
 */
namespace VALMELOR.Logical {
    public enum TaskState {
        CREATED = 0,
        QUEUED,
        BLOCKED,
        RUNNING,
        DONE,
        CANCELLED,
        FAILED
    }
}
