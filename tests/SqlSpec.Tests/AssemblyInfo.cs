using Xunit;

// The documenters share static state through Util (the config and the current server and
// database names), as the program runs them one after another; so do the tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
