/*
 * Names the five states of a task, from Init (0) through Error (4).
 */
namespace CielaSpike
{
    public enum TaskState
    {
        Init        = 0,
        Running     = 1,
        Done        = 2,
        Cancelled   = 3,
        Error       = 4
    }
}
