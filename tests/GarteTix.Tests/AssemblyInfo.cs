using Xunit;

// Test collections run one after another: run side by side, the test host under Mono
// sometimes crashed while two threads loaded assemblies at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
