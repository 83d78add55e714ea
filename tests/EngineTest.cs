using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a reset engine and server stand-in.
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        EngineStandIn.Reset();
        GameServerStandIn.Reset();
    }

    public void Dispose()
    {
        EngineStandIn.Reset();
    }
}
