// The Unity stand-in keeps one engine (frame loop, time, scenes) per process, as Unity does, so the
// tests that drive it never run side by side.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
