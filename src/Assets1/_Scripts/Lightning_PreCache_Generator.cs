using System;
using UnityEngine;

[ExecuteInEditMode]
public class Lightning_PreCache_Generator : MonoBehaviour
{
    public int lightningVariations = 20;
    public int subdivisionCount = 15;
    public int maxBranchCount = 5;
    public float branchProbability = 33f;
    public float branchHitEndProbability = 90f;
    public float amplitude = 0.35f;
    public float branchAmplitude = 0.15f;
    public LightningSet myActiveLightningSet;
    public bool doCacheSelectedData;

    private void Update()
    {
        if (!this.doCacheSelectedData)
            return;
        this.CacheSelectedData();
        this.doCacheSelectedData = false;
        Debug.Log((object) "Cache generated");
    }

    public void CacheSelectedData()
    {
        this.myActiveLightningSet.myLightningData = new Lightning_PreCache_Generator.LightningData[this.lightningVariations];
        for (int index1 = 0; index1 < this.myActiveLightningSet.myLightningData.Length; ++index1)
        {
            this.myActiveLightningSet.myLightningData[index1] = new Lightning_PreCache_Generator.LightningData();
            this.myActiveLightningSet.myLightningData[index1].maxBranchCount = this.maxBranchCount;
            this.myActiveLightningSet.myLightningData[index1].PC_Vertices = new Vector3[this.subdivisionCount];
            this.myActiveLightningSet.myLightningData[index1].PC_BranchActive = new bool[this.subdivisionCount];
            this.myActiveLightningSet.myLightningData[index1].PC_HitTarget = new bool[this.subdivisionCount];
            this.myActiveLightningSet.myLightningData[index1].myLightningBranchData = new Lightning_PreCache_Generator.LightningBranchData[this.subdivisionCount];
            this.CalculateMainRay(ref this.myActiveLightningSet.myLightningData[index1].PC_Vertices);
            int num = 0;
            for (int index2 = 0; index2 < this.myActiveLightningSet.myLightningData[index1].PC_BranchActive.Length; ++index2)
            {
                if ((double) UnityEngine.Random.Range(0.0f, 100f) < (double) this.branchProbability && num < this.maxBranchCount)
                {
                    this.myActiveLightningSet.myLightningData[index1].PC_BranchActive[index2] = true;
                    ++num;
                }
                if ((double) UnityEngine.Random.Range(0.0f, 100f) < (double) this.branchHitEndProbability)
                    this.myActiveLightningSet.myLightningData[index1].PC_HitTarget[index2] = true;
                this.myActiveLightningSet.myLightningData[index1].myLightningBranchData[index2] = new Lightning_PreCache_Generator.LightningBranchData();
                this.myActiveLightningSet.myLightningData[index1].myLightningBranchData[index2].PC_Vertices = new Vector3[this.subdivisionCount - index2];
                this.myActiveLightningSet.myLightningData[index1].myLightningBranchData[index2].normalizedStart = (float) index2 * 1f / (float) this.subdivisionCount * 1f;
                this.CalculateBranchRay(ref this.myActiveLightningSet.myLightningData[index1].myLightningBranchData[index2].PC_Vertices);
            }
        }
    }

    public void CalculateMainRay(ref Vector3[] vertexList)
    {
        Vector3 vector3_1 = Vector3.zero;
        Vector3 vector3_2 = this.transform.forward;
        vertexList[0] = vector3_1;
        for (int index = 1; index < vertexList.Length; ++index)
        {
            float num = (float) index * 1f / (float) vertexList.Length * 1f;
            vertexList[index] = Vector3.Lerp(vector3_1, vector3_2, num);
            vertexList[index] = vertexList[index] + (this.transform.right * UnityEngine.Random.Range(-this.amplitude, this.amplitude) + this.transform.up * UnityEngine.Random.Range(-this.amplitude, this.amplitude)) * (1f / Mathf.Max(num, 0.2f));
        }
        vertexList[vertexList.Length - 1] = vector3_2;
    }

    public void CalculateBranchRay(ref Vector3[] vertexList)
    {
        Vector3 vector3_1 = Vector3.zero;
        Vector3 vector3_2 = this.transform.forward;
        vertexList[0] = vector3_1;
        for (int index = 1; index < vertexList.Length; ++index)
        {
            float num = (float) index * 1f / (float) vertexList.Length * 1f;
            vertexList[index] = Vector3.Lerp(vector3_1, vector3_2, num);
            vertexList[index] = vertexList[index] + (this.transform.right * UnityEngine.Random.Range(-this.amplitude, this.amplitude) + this.transform.up * UnityEngine.Random.Range(-this.amplitude, this.amplitude)) * (1f / Mathf.Max(num, 0.2f));
        }
        vertexList[vertexList.Length - 1] = vector3_2;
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
