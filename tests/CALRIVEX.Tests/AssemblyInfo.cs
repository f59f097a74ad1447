using Xunit;

// The tests share loopback ports, Mono's WinForms message loops, process-wide environment
// variables and timing-bound servers: they run one class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
