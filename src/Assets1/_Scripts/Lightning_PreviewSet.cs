using System;
using UnityEngine;

public class Lightning_PreviewSet : MonoBehaviour
{
    public bool preview;
    public int specificLightningID = -1;
    public int internalLightningID;
    public float variationFrequency = 0.1f;
    public float variationTimer;
    public GameObject startPoint;
    public GameObject endPoint;
    public LightningSet myActiveLightningSet;
    public Material myMaterial;
    public Color startColor = Color.white;
    public Color endColor = Color.white;
    public float startWidth = 0.02f;
    public float endWidth = 0.006f;
    public float amplitudeAttenuation = 1f;
    public LineRenderer mainRenderer;
    public LineRenderer[] branchRenderer;
    public GameObject mainRendererGO;
    public GameObject[] branchRendererGO;

    private void Update()
    {
        if (!this.preview || !((UnityEngine.Object) this.myMaterial != (UnityEngine.Object) null) || (!((UnityEngine.Object) this.startPoint != (UnityEngine.Object) null) || !((UnityEngine.Object) this.endPoint != (UnityEngine.Object) null)) || !((UnityEngine.Object) this.myActiveLightningSet != (UnityEngine.Object) null))
            return;
        if (this.specificLightningID > 0 && this.specificLightningID < this.myActiveLightningSet.myLightningData.Length)
            this.internalLightningID = this.specificLightningID;
        if (this.specificLightningID < 0)
        {
            this.variationTimer += Time.deltaTime;
            if ((double) this.variationTimer >= (double) this.variationFrequency)
            {
                ++this.internalLightningID;
                if (this.internalLightningID >= this.myActiveLightningSet.myLightningData.Length)
                    this.internalLightningID = 0;
                this.variationTimer = 0.0f;
            }
        }
        if ((UnityEngine.Object) this.mainRendererGO == (UnityEngine.Object) null)
        {
            this.mainRendererGO = new GameObject();
            this.mainRendererGO.name = "LightningRay";
        }
        this.mainRendererGO.transform.parent = this.transform;
        this.mainRendererGO.transform.localPosition = Vector3.zero;
        if ((UnityEngine.Object) this.mainRenderer == (UnityEngine.Object) null)
            this.mainRenderer = this.mainRendererGO.AddComponent<LineRenderer>();
        this.mainRenderer.SetVertexCount(this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length);
        this.mainRenderer.material = this.myMaterial;
        this.mainRenderer.SetWidth(this.startWidth, this.endWidth);
        this.mainRenderer.enabled = false;
        this.mainRenderer.SetColors(this.startColor, this.endColor);
        if (this.branchRendererGO == null)
            this.branchRendererGO = new GameObject[this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length];
        if (this.branchRendererGO.Length != this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length)
        {
            for (int index = 0; index < this.branchRendererGO.Length; ++index)
            {
                if ((UnityEngine.Object) this.branchRendererGO[index] != (UnityEngine.Object) null)
                    UnityEngine.Object.DestroyImmediate((UnityEngine.Object) this.branchRendererGO[index]);
            }
            this.branchRendererGO = new GameObject[this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length];
        }
        for (int index = 0; index < this.branchRendererGO.Length; ++index)
        {
            if ((UnityEngine.Object) this.branchRendererGO[index] == (UnityEngine.Object) null)
            {
                this.branchRendererGO[index] = new GameObject();
                this.branchRendererGO[index].name = "LightningRayBranch " + (object) index;
                this.branchRendererGO[index].transform.parent = this.transform;
                this.branchRendererGO[index].transform.localPosition = Vector3.zero;
            }
        }
        if (this.branchRenderer.Length != this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length)
            this.branchRenderer = new LineRenderer[this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length];
        for (int index = 0; index < this.branchRenderer.Length; ++index)
        {
            if ((UnityEngine.Object) this.branchRenderer[index] == (UnityEngine.Object) null)
            {
                this.branchRenderer[index] = this.branchRendererGO[index].AddComponent<LineRenderer>();
                this.branchRenderer[index].SetVertexCount(this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length - index);
                this.branchRenderer[index].material = this.myMaterial;
                this.branchRenderer[index].SetWidth(this.startWidth * 0.5f, this.endWidth);
                this.branchRenderer[index].enabled = false;
                this.branchRenderer[index].SetColors(this.startColor, this.endColor);
            }
        }
        this.mainRenderer.enabled = true;
        this.mainRenderer.SetWidth(this.startWidth, this.endWidth);
        this.mainRendererGO.transform.position = this.startPoint.transform.position;
        this.mainRendererGO.transform.LookAt(this.endPoint.transform.position);
        float z = (this.endPoint.transform.position - this.startPoint.transform.position).magnitude;
        for (int index1 = 0; index1 < this.myActiveLightningSet.myLightningData[this.internalLightningID].PC_Vertices.Length; ++index1)
        {
            this.mainRenderer.SetPosition(index1, this.mainRendererGO.transform.TransformPoint(this.myActiveLightningSet.myLightningData[this.internalLightningID].PC_Vertices[index1].x * this.amplitudeAttenuation, this.myActiveLightningSet.myLightningData[this.internalLightningID].PC_Vertices[index1].y * this.amplitudeAttenuation, this.myActiveLightningSet.myLightningData[this.internalLightningID].PC_Vertices[index1].z * z));
            for (int index2 = 0; index2 < this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData.Length; ++index2)
            {
                this.branchRenderer[index2].enabled = false;
                if (this.myActiveLightningSet.myLightningData[this.internalLightningID].PC_BranchActive[index2])
                {
                    this.branchRenderer[index2].enabled = true;
                    this.branchRenderer[index2].SetVertexCount(this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[index2].PC_Vertices.Length);
                    this.branchRenderer[index2].SetWidth(this.startWidth * this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[index2].normalizedStart * 0.5f, this.endWidth);
                    this.branchRendererGO[index2].transform.position = this.startPoint.transform.position;
                    this.branchRendererGO[index2].transform.LookAt(this.endPoint.transform.position);
                    for (int index3 = 0; index3 < this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[index2].PC_Vertices.Length; ++index3)
                        this.branchRenderer[index2].SetPosition(index3, this.branchRendererGO[index2].transform.TransformPoint(this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[index2].PC_Vertices[index3].x * this.amplitudeAttenuation, this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[index2].PC_Vertices[index3].y * this.amplitudeAttenuation, this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[index2].PC_Vertices[index3].z * z));
                }
            }
        }
    }
}
