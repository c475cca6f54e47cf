namespace VALMELOR.Logical;

/// <summary>
/// When set, NativeEntry.Read hands every read to these hooks by entry ID instead of the engine.
/// </summary>
public static class EntryHooks
{
    public static EntryReadHook? ReadHook { get; set; }
    public static EntryReadHookUnsafe? ReadHookUnsafe { get; set; }
}
