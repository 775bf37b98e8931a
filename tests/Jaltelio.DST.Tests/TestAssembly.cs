using Xunit;

// The tests share the repository's Content/ folder (saved simulators among it) and the user's app data: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
