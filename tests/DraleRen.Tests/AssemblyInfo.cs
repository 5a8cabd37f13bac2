using Xunit;

// The tests share Program's static settings and the log file in the temp folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
