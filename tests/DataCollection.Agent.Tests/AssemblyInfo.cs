using Xunit;

// The service keeps its settings in files beside the program, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
