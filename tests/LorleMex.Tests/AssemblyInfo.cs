using Xunit;

// The control keeps its toolkit objects in static fields, as one browser page calls it one method at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
