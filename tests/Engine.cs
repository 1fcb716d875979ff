using Xunit;

// The engine stand-in keeps static state: tests run one at a time, each from Host.Boot.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
