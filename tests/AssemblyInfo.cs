using Xunit;

// The tests drive one WinForms shell at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
