// Tests set static state (EntryHooks, the task pool, the wrapper cache): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
