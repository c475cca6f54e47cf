namespace VALMELOR.Logical;

/// <summary>
/// Hands out increasing IDs for managed entries, safely across threads.
/// </summary>
public static class IdGen
{
    private static int _lastId;

    public static int NextID() => Interlocked.Increment(ref _lastId);
}
