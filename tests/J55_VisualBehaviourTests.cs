/*
 * Drives two effect components only through engine ticks. LightFlicker must keep its light's
 * intensity inside the set range while changing it. RecursiveLightning must leave its line
 * renderer on the same vertices it holds after the strike.
 */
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
        // Ten ticks of 0.1s; each reading must lie in [1, 3], and collecting them in a set shows
        // whether the value changes.
        for (int i = 0; i < 10; i++)
        {
            EngineStandIn.Tick(0.1f);
            Assert.InRange(light.intensity, 1f, 3f);
            seen.Add(light.intensity);
        }
        // More than one distinct value means the intensity actually varied instead of staying
        // fixed.
        Assert.True(seen.Count > 1);
    }

    [Fact]
    public void J55_RecursiveLightning_keeps_its_bolt_between_strikes()
    {
        // Scene objects with these exact names are created before the component, and the start one
        // is placed 10 units up.
        new GameObject("VFX_LightningRayStart").transform.position = new Vector3(0, 10, 0);
        new GameObject("VFX_LightningRayEnd");
        var bolt = new GameObject("Lightning").AddComponent<RecursiveLightning>();
        bolt.startObject = new GameObject("Start").transform;
        bolt.endObject = new GameObject("End").transform;
        bolt.variationFrequency = 10f;
        // Both probabilities are set to 100 so branching is always allowed on the strike.
        bolt.branchProbability = 100f;
        bolt.branchHitEndProbability = 100f;

        EngineStandIn.Tick(0.1f); // the strike
        EngineStandIn.Tick(0.1f); // between strikes
        // The points are read from LineRenderer's non-public "positions" field by reflection, then
        // compared with the bolt's own vertex array.
        var points = (Vector3[])typeof(LineRenderer).GetField("positions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(bolt.lineRenderer);
        Assert.Equal(bolt.vertices, points);
    }
}
