
/*
 * Declares task lifecycle callbacks for progress, completion, success and cancellation, plus the
 * result states of a simulation attempt.
 */
namespace VALMELOR.Logical;

public delegate void TaskProgressChangeHandler(Task task);
public delegate void TaskCompleteHandler(Task task);
public delegate void TaskSuccessHandler(Task task);
public delegate void TaskCanceledHandler(Task task);

public enum SimulationStatus
{
    SUCCESSED,
    UNINSTALL,
    RUNNING,
    CANNOTSIMULATION,
    UNSUPPORT,
}
