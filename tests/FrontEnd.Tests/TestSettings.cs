using Xunit;

// The parts share process-wide state (the ServiceLocator, the trading-core stand-ins' data, the bus), as in the
// program: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
