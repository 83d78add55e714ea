/*
 * Fills a LightningSet with precomputed lightning shapes in edit mode; setting doCacheSelectedData
 * runs CacheSelectedData on the next Update. Each variation gets a jittered main ray and one
 * branch ray per main-ray vertex. Flags mark which branches are active and which hit the target,
 * and each branch stores its normalized start along the main ray. Vertices run from the origin to
 * this transform's forward vector, for Lightning_PreviewSet to scale between real endpoints.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class Lightning_PreCache_Generator : MonoBehaviour
{
    public int lightningVariations = 20;
    public int subdivisionCount = 15;
    public int maxBranchCount = 5;
    /// <summary>
    /// Percent chances, compared against Random.Range(0, 100).
    /// </summary>
    public float branchProbability = 33f;
    public float branchHitEndProbability = 90f;
    public float amplitude = 0.35f;
    public float branchAmplitude = 0.15f;
    public LightningSet myActiveLightningSet;
    public bool doCacheSelectedData;

    /// <summary>
    /// Generation runs once each time the flag is set, and the flag is then cleared.
    /// </summary>
    private void Update()
    {
        if (!this.doCacheSelectedData)
            return;
        this.CacheSelectedData();
        this.doCacheSelectedData = false;
        Debug.Log("Cache generated");
    }

    public void CacheSelectedData()
    {
        // Replaces any existing data in the set; every size comes from the current inspector
        // values.
        this.myActiveLightningSet.myLightningData = new Lightning_PreCache_Generator.LightningData[this.lightningVariations];
        for (int variationIndex = 0; variationIndex < this.myActiveLightningSet.myLightningData.Length; ++variationIndex)
        {
            this.myActiveLightningSet.myLightningData[variationIndex] = new Lightning_PreCache_Generator.LightningData();
            this.myActiveLightningSet.myLightningData[variationIndex].maxBranchCount = this.maxBranchCount;
            this.myActiveLightningSet.myLightningData[variationIndex].PC_Vertices = new Vector3[this.subdivisionCount];
            this.myActiveLightningSet.myLightningData[variationIndex].PC_BranchActive = new bool[this.subdivisionCount];
            this.myActiveLightningSet.myLightningData[variationIndex].PC_HitTarget = new bool[this.subdivisionCount];
            this.myActiveLightningSet.myLightningData[variationIndex].myLightningBranchData = new Lightning_PreCache_Generator.LightningBranchData[this.subdivisionCount];
            this.CalculateMainRay(ref this.myActiveLightningSet.myLightningData[variationIndex].PC_Vertices);
            int branchCount = 0;
            // One branch slot per main-ray vertex. A slot activates when its roll passes and fewer
            // than maxBranchCount are active, so once the cap is reached no later slot activates.
            for (int branchIndex = 0; branchIndex < this.myActiveLightningSet.myLightningData[variationIndex].PC_BranchActive.Length; ++branchIndex)
            {
                if ((double) UnityEngine.Random.Range(0.0f, 100f) < (double) this.branchProbability && branchCount < this.maxBranchCount)
                {
                    this.myActiveLightningSet.myLightningData[variationIndex].PC_BranchActive[branchIndex] = true;
                    ++branchCount;
                }
                if ((double) UnityEngine.Random.Range(0.0f, 100f) < (double) this.branchHitEndProbability)
                    this.myActiveLightningSet.myLightningData[variationIndex].PC_HitTarget[branchIndex] = true;
                this.myActiveLightningSet.myLightningData[variationIndex].myLightningBranchData[branchIndex] = new Lightning_PreCache_Generator.LightningBranchData();
                // Branch vertex arrays shrink with slot position: with subdivisionCount 15, slot 0
                // has 15 vertices and slot 14 has 1. Branch data is built for every slot, active
                // or not.
                this.myActiveLightningSet.myLightningData[variationIndex].myLightningBranchData[branchIndex].PC_Vertices = new Vector3[this.subdivisionCount - branchIndex];
                // Slot index over subdivisionCount; for example, slot 3 of 15 starts at 0.2.
                this.myActiveLightningSet.myLightningData[variationIndex].myLightningBranchData[branchIndex].normalizedStart = (float) branchIndex * 1f / (float) this.subdivisionCount * 1f;
                this.CalculateBranchRay(ref this.myActiveLightningSet.myLightningData[variationIndex].myLightningBranchData[branchIndex].PC_Vertices);
            }
        }
    }

    /// <summary>
    /// Lerps from the origin toward forward, adds random right/up offsets scaled by 1/max(progress,
    /// 0.2), then pins the last vertex to the end. With amplitude 0.35, the offset per axis reaches
    /// 1.75 where progress is at most 0.2 and about 0.35 near the end. A one-vertex array ends up
    /// holding only the end point.
    /// </summary>
    public void CalculateMainRay(ref Vector3[] vertexList)
    {
        Vector3 start = Vector3.zero;
        Vector3 end = this.transform.forward;
        vertexList[0] = start;
        for (int index = 1; index < vertexList.Length; ++index)
        {
            float progress = (float) index * 1f / (float) vertexList.Length * 1f;
            vertexList[index] = Vector3.Lerp(start, end, progress);
            vertexList[index] = vertexList[index] + (this.transform.right * UnityEngine.Random.Range(-this.amplitude, this.amplitude) + this.transform.up * UnityEngine.Random.Range(-this.amplitude, this.amplitude)) * (1f / Mathf.Max(progress, 0.2f));
        }
        vertexList[vertexList.Length - 1] = end;
    }

    public void CalculateBranchRay(ref Vector3[] vertexList)
    {
        Vector3 start = Vector3.zero;
        Vector3 end = this.transform.forward;
        vertexList[0] = start;
        for (int index = 1; index < vertexList.Length; ++index)
        {
            float progress = (float) index * 1f / (float) vertexList.Length * 1f;
            vertexList[index] = Vector3.Lerp(start, end, progress);
            vertexList[index] = vertexList[index] + (this.transform.right * UnityEngine.Random.Range(-this.amplitude, this.amplitude) + this.transform.up * UnityEngine.Random.Range(-this.amplitude, this.amplitude)) * (1f / Mathf.Max(progress, 0.2f));
        }
        vertexList[vertexList.Length - 1] = end;
    }

    [Serializable]
    public class LightningData
    {
        public int maxBranchCount;
        public Vector3[] PC_Vertices;
        public bool[] PC_BranchActive;
        public bool[] PC_HitTarget;
        public Lightning_PreCache_Generator.LightningBranchData[] myLightningBranchData;

        public LightningData()
        {
        }
    }

    [Serializable]
    public class LightningBranchData
    {
        public float normalizedStart;
        public Vector3[] PC_Vertices;

        public LightningBranchData()
        {
        }
    }
}
