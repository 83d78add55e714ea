using System;
using Transition;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a reset engine and server stand-in.
public abstract class EngineTest : IDisposable
{
    /// <summary>
    /// Engine and server state are static and tests run one at a time, so each test must reset them
    /// before it starts.
    /// </summary>
    protected EngineTest()
    {
        EngineStandIn.Reset();
        GameServerStandIn.Reset();
        // the game's own static that a test ending mid-transition leaves set; the engine reset does not reach it
        typeof(TransitionManager).GetProperty("IsTransitioning").SetValue(null, false);
    }

    /// <summary>
    /// Resetting here as well drops the objects this test built before the next test starts.
    /// </summary>
    public void Dispose()
    {
        EngineStandIn.Reset();
    }
}
