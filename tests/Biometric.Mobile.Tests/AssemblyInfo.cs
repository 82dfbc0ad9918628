// Tests share process-wide state (environment settings, MAUI statics), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
