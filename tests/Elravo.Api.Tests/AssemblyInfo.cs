using Xunit;

// The registry, repository, lock manager and open project are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
