using Xunit;

// One simulated controller and one UI thread: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
