using Xunit;

// The engine stand-in and the loggers are static, as in the engine: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
