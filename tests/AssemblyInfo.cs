using Xunit;

// The parts keep static state (BaseFolder, loggers, singletons): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
