using Xunit;

// Each test class starts a Connector: its configuration (ConfigFile.Instance) and fixed ports belong to the
// whole process, so the classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
