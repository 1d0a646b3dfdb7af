using Xunit;

// The jobs share process-wide state (settings files, static caches, the SendService instance, DISPLAY): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
