using Xunit;

// Each test class starts a Connector, which listens on the fixed device-announcement port: the classes run one after
// another. The Connector's jobs that start it in this process stand in test projects of their own (Ext.*.Tests), one
// Connector start a process, since its configuration (ConfigFile.Instance) belongs to the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
