using System;

namespace SimpleSeriesPlateformer.Tests
{
    /// <summary>One started game shared by a class's tests that need its device and content.</summary>
    public sealed class StartedGame : IDisposable
    {
        internal readonly GameHarness Harness = new GameHarness();

        public void Dispose()
        {
            Harness.Dispose();
        }
    }
}
