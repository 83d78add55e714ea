/*
 * Draws one precomputed lightning variation between startPoint and endPoint with LineRenderers,
 * rebuilt every Update while preview is on. It either holds a pinned variation or steps to the
 * next every variationFrequency seconds, wrapping to 0. The main ray and one object per branch
 * slot are created on demand as children, sized from variation 0. Vertices go in a frame that
 * looks from start to end: x and y scaled by amplitudeAttenuation, z by the start-to-end distance.
 */
using System;
using UnityEngine;

public class Lightning_PreviewSet : MonoBehaviour
{
    /// <summary>
    /// Master switch; Update also does nothing until a material, both endpoints and a lightning set
    /// are assigned.
    /// </summary>
    public bool preview;
    /// <summary>
    /// A value from 1 to the last index pins that variation, and a negative value cycles. 0 or a
    /// value past the end leaves internalLightningID unchanged.
    /// </summary>
    public int specificLightningID = -1;
    public int internalLightningID;
    public float variationFrequency = 0.1f;
    /// <summary>
    /// Seconds since the last step; reset to 0 on each step.
    /// </summary>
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
        if (!this.preview || !(this.myMaterial != null) || (!(this.startPoint != null) || !(this.endPoint != null)) || !(this.myActiveLightningSet != null))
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
        // Created once and reused on later frames, because the reference is kept in the field.
        if (this.mainRendererGO == null)
        {
            this.mainRendererGO = new GameObject();
            this.mainRendererGO.name = "LightningRay";
        }
        this.mainRendererGO.transform.parent = this.transform;
        this.mainRendererGO.transform.localPosition = Vector3.zero;
        if (this.mainRenderer == null)
            this.mainRenderer = this.mainRendererGO.AddComponent<LineRenderer>();
        // Counts come from variation 0 rather than the variation being shown.
        this.mainRenderer.SetVertexCount(this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length);
        this.mainRenderer.material = this.myMaterial;
        this.mainRenderer.SetWidth(this.startWidth, this.endWidth);
        // Left disabled during setup and enabled again below before positions are set.
        this.mainRenderer.enabled = false;
        this.mainRenderer.SetColors(this.startColor, this.endColor);
        // One branch object per main-ray vertex, matching the generator's one branch slot per
        // vertex.
        if (this.branchRendererGO == null)
            this.branchRendererGO = new GameObject[this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length];
        // When the slot count changes, the old branch objects are destroyed and a fresh array is
        // made, which the loop below refills.
        if (this.branchRendererGO.Length != this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length)
        {
            for (int index = 0; index < this.branchRendererGO.Length; ++index)
            {
                if (this.branchRendererGO[index] != null)
                    UnityEngine.Object.DestroyImmediate(this.branchRendererGO[index]);
            }
            this.branchRendererGO = new GameObject[this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length];
        }
        for (int index = 0; index < this.branchRendererGO.Length; ++index)
        {
            if (this.branchRendererGO[index] == null)
            {
                this.branchRendererGO[index] = new GameObject();
                this.branchRendererGO[index].name = "LightningRayBranch " + index;
                this.branchRendererGO[index].transform.parent = this.transform;
                this.branchRendererGO[index].transform.localPosition = Vector3.zero;
            }
        }
        // A new array is all null, so the loop below adds a fresh LineRenderer to each branch
        // object.
        if (this.branchRenderer.Length != this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length)
            this.branchRenderer = new LineRenderer[this.myActiveLightningSet.myLightningData[0].PC_Vertices.Length];
        for (int index = 0; index < this.branchRenderer.Length; ++index)
        {
            if (this.branchRenderer[index] == null)
            {
                this.branchRenderer[index] = this.branchRendererGO[index].AddComponent<LineRenderer>();
                // The initial count gives slot i (vertex count − i) points, matching the
                // generator's shrinking branch arrays; active branches reset it each frame below.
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
        // Converts stored z to local depth: with endpoints 5 units apart, a stored z of 0.5 lands
        // 2.5 units along the look direction.
        float z = (this.endPoint.transform.position - this.startPoint.transform.position).magnitude;
        for (int vertexIndex = 0; vertexIndex < this.myActiveLightningSet.myLightningData[this.internalLightningID].PC_Vertices.Length; ++vertexIndex)
        {
            this.mainRenderer.SetPosition(vertexIndex, this.mainRendererGO.transform.TransformPoint(this.myActiveLightningSet.myLightningData[this.internalLightningID].PC_Vertices[vertexIndex].x * this.amplitudeAttenuation, this.myActiveLightningSet.myLightningData[this.internalLightningID].PC_Vertices[vertexIndex].y * this.amplitudeAttenuation, this.myActiveLightningSet.myLightningData[this.internalLightningID].PC_Vertices[vertexIndex].z * z));
            for (int branchIndex = 0; branchIndex < this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData.Length; ++branchIndex)
            {
                // Disabled first, so only slots flagged active in the shown variation stay
                // visible.
                this.branchRenderer[branchIndex].enabled = false;
                if (this.myActiveLightningSet.myLightningData[this.internalLightningID].PC_BranchActive[branchIndex])
                {
                    this.branchRenderer[branchIndex].enabled = true;
                    this.branchRenderer[branchIndex].SetVertexCount(this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[branchIndex].PC_Vertices.Length);
                    // Start width grows with normalizedStart, so branches starting later on the
                    // ray begin thicker; slot 3 of 15 (0.2) starts at 0.02 × 0.2 × 0.5 = 0.002.
                    this.branchRenderer[branchIndex].SetWidth(this.startWidth * this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[branchIndex].normalizedStart * 0.5f, this.endWidth);
                    // Every branch uses the main ray's origin and look direction, so its shape
                    // comes only from its own stored vertices.
                    this.branchRendererGO[branchIndex].transform.position = this.startPoint.transform.position;
                    this.branchRendererGO[branchIndex].transform.LookAt(this.endPoint.transform.position);
                    for (int branchVertexIndex = 0; branchVertexIndex < this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[branchIndex].PC_Vertices.Length; ++branchVertexIndex)
                        this.branchRenderer[branchIndex].SetPosition(branchVertexIndex, this.branchRendererGO[branchIndex].transform.TransformPoint(this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[branchIndex].PC_Vertices[branchVertexIndex].x * this.amplitudeAttenuation, this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[branchIndex].PC_Vertices[branchVertexIndex].y * this.amplitudeAttenuation, this.myActiveLightningSet.myLightningData[this.internalLightningID].myLightningBranchData[branchIndex].PC_Vertices[branchVertexIndex].z * z));
                }
            }
        }
    }
}
