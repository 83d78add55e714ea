using UnityEngine;

/// <summary>
/// Draws a jagged LineRenderer from startObject to endObject, with up to maxBranchCount branch
/// renderers. Every variationFrequency seconds it builds a new random shape; between those frames
/// only the end points follow the objects.
/// </summary>
public class RecursiveLightning : MonoBehaviour
{
    public Vector3 startPositionOffset = Vector3.zero;
    public bool startPositionAtSky;

    public float startWidth = 0.1f; //the start width of the linerenderer
    public float endWidth = 0.1f; //the end width of the linerenderer
    public Color endColor;
    public float widthGrowSpeed;

    public int vertexCount = 17; //number of vertices on the lightning. greatly affects performance as this script is Recursive intensive. Make sure you keep this number low and modify other values to make  this effect look like lightning.
    public int maxBranchCount = 5; //number of branches in the lightning. greatly affects performance as this script is Recursive intensive. Make sure you keep this number low and modify other values to make  this effect look like lightning.
    /// <summary>
    /// Both probabilities are percentages, compared against Random.Range(0, 100).
    /// </summary>
    public float branchProbability = 33.0f; //probability that a split will occur. greatly affects performance as this script is Recursive intensive. Make sure you keep this number low and modify other values to make  this effect look like lightning.
    public float branchHitEndProbability = 33.0f; //probability that a split will end at the lightning's end. greatly affects performance as this script is Recursive intensive. Make sure you keep this number low and modify other values to make  this effect look like lightning.

    public float amplitude = 0.3f; 
    public float branchAmplitude = 0.2f; //max distance from start point. Random.Range(-value, value). Vertices are displaced based on this value. greatly affects how 'twisty' the lightning looks
    public float variationFrequency = 0.1f; 

    public Transform startObject; //important! gameobject where the linerenderer will start. LineRenderer will follow on this gameobject's position
    public Transform endObject; //important! gameobject where the linerenderer will end. LineRenderer will follow on this gameobject's position
    
    public GameObject StartReference;
    public GameObject EndReference;

    public BranchData[] branchDataList; //list of neccessary values needed by a split (branch)
    public Vector3[] vertices; //vectors that are being set in the LineRenderer

    public Vector3 firstVertexPosition; //first vertex position, this is off the startObject by default.
    public Vector3 lastVertexPosition; //last vertex position, this is the main lightning's end.
    
    public bool strikeOnStart = false;
    public Material myMaterial; //material to be used by the linerenderers. 
    
    public float[] randomBranchResult; //This is being initialized on awake based on the vertex count. They are being used to decide if this vertex will have a branch or not
    public float[] randomBranchHitEnd; //This is being initialized on awake based on the vertex count. They are being used to decide if the branch on this vertex will reach the lightning's end
    public LineRenderer lineRenderer; //reference to the LineRenderer
    public GameObject[] branchGO; //game objects holding the branch linerenderers
    public LineRenderer[] branchRenderer; //linerenderers of all child branchGO's
    
    public float variationTimer; //used to track time between changes
    public bool generateVariation; //used to determine if a new lightning variation should be created

    public float length;

    void Start()
    {
        // Starting at the full interval makes the first LateUpdate build a new shape.
        variationTimer = variationFrequency;
        // Indexed by main-line vertex. Index 0 is never rolled because branching starts at vertex
        // 1.
        randomBranchResult = new float[vertexCount];
        randomBranchHitEnd = new float[vertexCount];

        branchDataList = new BranchData[maxBranchCount];

        for (int z = 0; z < maxBranchCount; z++)
        {
            branchDataList[z] = new BranchData();
            // These arrays are replaced with branch-sized ones by each strike.
            branchDataList[z].branchVertices = new Vector3[vertexCount];
        }

        if ( startPositionAtSky)
        {
            StartReference = new GameObject();
            StartReference.name = "VFX_LightningRayStartSky";
            StartReference.transform.position = transform.position + startPositionOffset;
        }
        else StartReference = GameObject.Find("VFX_LightningRayStart");

        if (StartReference)
        {
            // Parenting at zero local position makes startObject follow the reference.
            startObject.transform.parent = StartReference.transform;
            startObject.transform.localPosition = Vector3.zero;
        }

        if (startPositionAtSky)
        {
            EndReference = new GameObject();
            EndReference.name = "VFX_LightningRayEndSky";
            EndReference.transform.position = transform.position;
        }
        else EndReference = GameObject.Find("VFX_LightningRayEnd");

        if (EndReference)
        {
            endObject.transform.parent = EndReference.transform;
            endObject.transform.localPosition = Vector3.zero;
        }
        

        // Renderers are created only when both references exist. LateUpdate checks lineRenderer,
        // so nothing is drawn otherwise.
        if ( EndReference && StartReference )
        {
            lineRenderer = InitializeLineRenderer(transform, vertexCount);

            branchGO = new GameObject[maxBranchCount];
            branchRenderer = new LineRenderer[maxBranchCount];

            for (int i = 0; i < maxBranchCount; i++)
            {
                branchGO[i] = new GameObject();
                branchGO[i].transform.parent = transform;
                branchRenderer[i] = InitializeLineRenderer(branchGO[i].transform, vertexCount);
            }
        }
    }

    void LateUpdate()
    {
        if (startObject && endObject && lineRenderer)
        {
            // The offset is added here and again in StrikeLightning and StrikeBranch, so vertex 0
            // sits at startObject plus twice the offset.
            firstVertexPosition = startObject.position + startPositionOffset;
            lastVertexPosition = endObject.position;

            lineRenderer.SetWidth(startWidth, endWidth);

            variationTimer += Time.deltaTime;

            // Sets how far branches that do not reach the end extend.
            length = (lastVertexPosition - firstVertexPosition).magnitude;

            //Generate new Lightning
            if (variationTimer >= variationFrequency)
            {
                StrikeLightning(vertexCount, lineRenderer, true);

                //randomize starting position for strikes starting from the sky
                if ( startPositionAtSky)
                {
                    // The new x and z offsets, each within ±1, only apply from the next frames. y
                    // is kept.
                    startPositionOffset = new Vector3(Random.Range(-1.0f, 1.0f), startPositionOffset.y, Random.Range(-1.0f, 1.0f));
                }

                variationTimer = 0;
            }
            //Only change the linerenderer's position based on previous lightning variation
            else
            {
                StrikeLightning(vertexCount, lineRenderer, false);
            }

            //Direct linerenderer to grow in width over time
            if (widthGrowSpeed != 0)
            {
                // Width keeps changing for as long as widthGrowSpeed is nonzero; a negative speed
                // shrinks it.
                startWidth += widthGrowSpeed * Time.deltaTime;
                endWidth += widthGrowSpeed * Time.deltaTime;
                lineRenderer.SetWidth(startWidth, endWidth);
            }
        }
    }

    //initialize a linerenderer based on attached game object
    LineRenderer InitializeLineRenderer(Transform refTransform, int vertexCount)
    {
        LineRenderer lineRenderer = refTransform.gameObject.AddComponent<LineRenderer>();
        lineRenderer.SetVertexCount(vertexCount);
        lineRenderer.material = myMaterial;
        lineRenderer.SetWidth(startWidth, endWidth);
        // Disabled until a strike: the main line turns on at the first strike, and branches only
        // when one is chosen.
        lineRenderer.enabled = false;
        lineRenderer.SetColors(Color.white, endColor);

        return lineRenderer;
    }

    /// <summary>
    /// With variation true, builds a new random shape and records which vertices branch. With
    /// false, it reuses those records and only moves the start and end points.
    /// </summary>
    public void StrikeLightning(int vertexCount, LineRenderer lineRenderer, bool variation)
    {
        if (variation)
        {
            //Disable all branches
            for (int i = 0; i < branchRenderer.Length; i++)
            {
                // Every branch is disabled first, so only branches chosen in this strike are
                // shown.
                if (branchRenderer[i]) branchRenderer[i].enabled = false;
            }

            vertices = new Vector3[vertexCount];
            // Pointing startObject at the end makes its right and up axes perpendicular to the
            // bolt, so the jitter is sideways.
            startObject.LookAt(endObject.position);

            int branchIndex = 0;

            vertices[0] = firstVertexPosition + startPositionOffset;

            lineRenderer.enabled = true;

            //Set Lightning Vertices
            for (int i = 1; i < vertexCount; i++)
            {
                // intensity = i / vertexCount, so with 17 vertices vertex 8 gets about 0.47. It
                // never reaches 1 here because the last vertex is overwritten later.
                float intensity = ((i * 1.0f) / vertexCount) * 1.0f;
                // Jitter is scaled by 1 / max(intensity, 0.2): up to 5x near the start, and 2x at
                // intensity 0.5.
                vertices[i] = Vector3.Lerp(firstVertexPosition + startPositionOffset, lastVertexPosition, intensity) 
                    + ((startObject.right * Random.Range(-amplitude, amplitude) + startObject.up * Random.Range(-amplitude, amplitude)) * (1.0f / Mathf.Max(intensity, 0.2f)));

                // A branch needs a roll under branchProbability, a free slot, and at least 3
                // remaining vertices, so a branch always has 3 or more points.
                randomBranchResult[i] = Random.Range(0.0f, 100.0f);

                //determine if split should be made on this vertex
                if (randomBranchResult[i] < branchProbability  && branchIndex < maxBranchCount
                    && (vertexCount - i) > 2)
                {
                    //set branch values 
                    if (branchRenderer[branchIndex])
                    {
                        branchRenderer[branchIndex].enabled = true;

                        branchRenderer[branchIndex].SetWidth(Mathf.Lerp(startWidth * 0.5f, endWidth, intensity), endWidth);
                        // The branch gets the remaining vertex count; vertex 4 of 17 gives 13.
                        branchRenderer[branchIndex].SetVertexCount(vertexCount - i);
                    }

                    //determine if this branch will end on last vertex
                    bool reachEnd = false;
                    randomBranchHitEnd[i] = Random.Range(0.0f, 100.0f);
                    if (randomBranchHitEnd[i] < branchHitEndProbability) reachEnd = true;

                    StrikeBranch(vertexCount - i, branchIndex, vertices[i], reachEnd, variation);
                    branchIndex++;
                }

                else
                {
                    // 101 is above any percentage, so the non-variation pass skips this vertex as
                    // long as branchProbability stays at or below 100.
                    randomBranchResult[i] = 101.0f;
                }
            }

            // Forces the jittered last vertex exactly onto the end point.
            vertices[vertexCount - 1] = lastVertexPosition;

            for (int i = 0; i < vertexCount; i++)
            {
                lineRenderer.SetPosition(i, vertices[i]);
            }
        }
        else
        {
            //set default starting position of the lightning's main linerenderer
            lineRenderer.SetPosition(0, firstVertexPosition + startPositionOffset);
            // Between variations only the two end points move; interior vertices keep the previous
            // shape.
            lineRenderer.SetPosition(vertexCount - 1, lastVertexPosition);

            //Re-set branch lightning values if any (split off main lightning)
            int branchIndex = 0;
            // Branches are replayed in the same vertex order, so branchIndex matches the slots
            // assigned in the variation pass.
            for (int i = 1; i < vertexCount; i++)
            {
                //determine if split should be made on this vertex based on last variation
                if (randomBranchResult[i] < branchProbability)
                {
                    //determine if this branch will end on last vertex
                    bool reachEnd = false;
                    if (randomBranchHitEnd[i] < branchHitEndProbability) reachEnd = true;

                    StrikeBranch(vertexCount - i, branchIndex, vertices[i], reachEnd, variation);
                    branchIndex++;
                }
            }
        }
    }

    public void StrikeBranch(int branchVertexCount, int branchIndex, Vector3 newStartPoint, bool reachEnd, bool variation)
    {
        if (variation)
        {
            int vertex = branchVertexCount;
            LineRenderer lineRend = branchRenderer[branchIndex];
            lineRend.SetVertexCount(vertex);

            // The branch length is proportional to its vertex count: length 10 with 17 vertices
            // gives a 13-vertex branch about 7.65.
            float distance = length / vertexCount * vertex;

            // A new array sized to this branch, so later non-variation frames can find its last
            // index.
            branchDataList[branchIndex].branchVertices = new Vector3[vertex];
            branchDataList[branchIndex].branchVertices[0] = newStartPoint;



            if (reachEnd)
            {
                //set vertices from start to end of the lightning
                for (int i = 1; i < vertex; i++)
                {
                    float intensity = ((i * 1.0f) / vertex) * 1.0f;

                    branchDataList[branchIndex].branchVertices[i] = Vector3.Lerp(newStartPoint, lastVertexPosition, intensity)
                    + ((startObject.right * Random.Range(-branchAmplitude, branchAmplitude) + startObject.up * Random.Range(-branchAmplitude, branchAmplitude)) * (1.0f / Mathf.Max(intensity, 0.2f)));
                }

                //ensure last vertex reach the end of the lightning
                branchDataList[branchIndex].branchVertices[vertex - 1] = lastVertexPosition;
            }
            else
            {
                // Aiming from the bolt start through the split point makes a free branch continue
                // in that direction.
                branchGO[branchIndex].transform.position = firstVertexPosition + startPositionOffset;
                branchGO[branchIndex].transform.LookAt(newStartPoint);

                for (int i = 1; i < vertex; i++)
                {
                    float intensity = ((i * 1.0f) / vertex) * 1.0f;

                    branchDataList[branchIndex].branchVertices[i] = Vector3.Lerp(
                        newStartPoint,
                        newStartPoint + (branchGO[branchIndex].transform.forward * distance), intensity)
                        + ((branchGO[branchIndex].transform.right * Random.Range(-branchAmplitude, branchAmplitude)
                        + branchGO[branchIndex].transform.up * Random.Range(-branchAmplitude, branchAmplitude))
                        * (1.0f / Mathf.Max(intensity, 0.2f)));
                }

                // The free branch's end is placed without jitter.
                branchDataList[branchIndex].branchVertices[vertex - 1] = newStartPoint + (branchGO[branchIndex].transform.forward * distance);
            }
            
            for (int i = 0; i < vertex; i++)
            {
                lineRend.SetPosition(i, branchDataList[branchIndex].branchVertices[i]);
            }
        }
        else
        {
            // Only the branch start follows the main line; its end moves only when it reaches the
            // bolt's end.
            branchRenderer[branchIndex].SetPosition(0, newStartPoint);
            if (reachEnd)
            {
                branchRenderer[branchIndex].SetPosition(branchDataList[branchIndex].branchVertices.Length - 1, lastVertexPosition);
            }
        }
    }

    //store branch vertices (needed to prevent branch from getting its vertices altered over frames
    [System.Serializable]
    public class BranchData
    {
        /// <summary>
        /// Kept between frames because non-variation frames use its length to place the last point.
        /// </summary>
        public Vector3[] branchVertices;
    }
}
