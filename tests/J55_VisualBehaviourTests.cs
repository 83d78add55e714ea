using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class J55_VisualBehaviourTests : EngineTest
{
    [Fact]
    public void J55_LightFlicker_drives_its_light_within_range_frame_by_frame()
    {
        var lamp = new GameObject("Lamp");
        var light = lamp.AddComponent<Light>();
        var flicker = lamp.AddComponent<LightFlicker>();
        flicker.minIntensity = 1f;
        flicker.maxIntensity = 3f;

        var seen = new HashSet<float>();
        for (int i = 0; i < 10; i++)
        {
            EngineStandIn.Tick(0.1f);
            Assert.InRange(light.intensity, 1f, 3f);
            seen.Add(light.intensity);
        }
        Assert.True(seen.Count > 1);
    }
}
