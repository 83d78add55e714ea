/*
 * Builds a mesh at startup from a line-based text asset and assigns it to this object's
 * MeshFilter, along with a lightmap index and scale-offset from the inspector. Start reads one or
 * more triangle lines, then normals, optional tangents, UVs, the submesh count and vertices. Their
 * line positions shift by the number of extra triangle lines, and optional uv2, uv3 and colour
 * lines follow. Each line holds pipe-separated entries, and the static helpers turn one
 * parenthesised, comma-separated entry into a vector or colour.
 */
using System;
using System.Globalization;
using UnityEngine;
using Random = UnityEngine.Random;

public class MeshTextDeserializer : MonoBehaviour
{
    public TextAsset text;
    public int lightMapIndex = 0;
    public Vector4 lightMapOffset;
    // Use this for initialization
    public void Start()
    {
        MeshFilter currentMeshFilter = GetComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        MeshRenderer render = GetComponent<MeshRenderer>();

        //set light mapping override
        try
        {
            // renderer.materials gives instances, so setting _LMO to 1 affects only this renderer.
            // Any exception here is swallowed, so mesh building still proceeds.
            var _mats = render.materials;
            foreach (var mat in _mats)
            {
                if (mat != null && mat.HasProperty("_LMO"))
                {
                    mat.SetFloat("_LMO", 1);
                }
            }
        }
        catch
        {
        }

        string[] overall = text.text.Split('\n');

        int start = 0;
        bool moreCheck = true;
        while (moreCheck)
        {
            if (overall[start + 1][0] == '`')
            {
                start++;
                continue;
            }
            break;
        }

        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // vertex count when they are set.
        mesh.vertices = Array.ConvertAll<string, Vector3>(overall[(5 + start)].Split('|'), (x) => { return StringToVector3(x); });

        int subMeshCount = int.Parse(overall[4 + start]);
        mesh.subMeshCount = subMeshCount;
        // Triangle lines are the first start + 1 lines, and the backtick is trimmed before
        // splitting. Lines are applied only up to the smaller of that count and the stored submesh
        // count.
        for (int i = 0; i < start + 1 && i < subMeshCount; i++)
        {
            int[] actual = Array.ConvertAll<string, int>(overall[i].TrimStart('`').Split('|'), (x) => { return int.Parse(x); });
            mesh.SetTriangles(actual, i);
        }

        mesh.normals = Array.ConvertAll<string, Vector3>(overall[1 + start].Split('|'), (x) => { return StringToVector3(x); });

        // An empty tangent line leaves the tangents unset.
        if (!string.IsNullOrEmpty(overall[2 + start]))
        {
            mesh.tangents = Array.ConvertAll<string, Vector4>(overall[2 + start].Split('|'), (x) => { return StringToVector4(x); });
        }

        mesh.uv = Array.ConvertAll<string, Vector2>(overall[3 + start].Split('|'), (x) => { return StringToVector2(x); });

        // The uv2, uv3 and colour lines are optional: each is read only if the line exists and is
        // not blank.
        if (overall.Length > 6 + start && !string.IsNullOrWhiteSpace(overall[6 + start]))
        {
            mesh.uv2 = Array.ConvertAll<string, Vector2>(overall[6 + start].Split('|'), (x) => { return StringToVector2(x); });
        }
        if (overall.Length > 7 + start && !string.IsNullOrWhiteSpace(overall[7 + start]))
        {
            mesh.uv3 = Array.ConvertAll<string, Vector2>(overall[7 + start].Split('|'), (x) => { return StringToVector2(x); });
        }
        if (overall.Length > 8 + start && !string.IsNullOrWhiteSpace(overall[8 + start]))
        {
            mesh.colors = Array.ConvertAll<string, Color>(overall[8 + start].Split('|'), (x) => { return StringToColor(x); });
        }

        render.lightmapIndex = lightMapIndex;
        render.lightmapScaleOffset = lightMapOffset;
        currentMeshFilter.mesh = mesh;
    }

    /// <summary>
    /// Accepts entries with or without surrounding parentheses, such as (1,2,3,4). InvariantCulture
    /// keeps the dot as the decimal separator whatever the machine's locale; the other helpers
    /// parse the same way.
    /// </summary>
    public static Vector4 StringToVector4(string sVector)
    {
        // Remove the parentheses
        if (sVector.StartsWith("(") && sVector.EndsWith(")"))
        {
            sVector = sVector.Substring(1, sVector.Length - 2);
        }

        // split the items
        string[] sArray = sVector.Split(',');

        // store as a Vector4
        Vector4 result = new Vector4(
            float.Parse(sArray[0], CultureInfo.InvariantCulture),
            float.Parse(sArray[1], CultureInfo.InvariantCulture),
            float.Parse(sArray[2], CultureInfo.InvariantCulture),
            float.Parse(sArray[3], CultureInfo.InvariantCulture));

        return result;
    }

    public static Vector2 StringToVector2(string sVector)
    {
        // Remove the parentheses
        if (sVector.StartsWith("(") && sVector.EndsWith(")"))
        {
            sVector = sVector.Substring(1, sVector.Length - 2);
        }

        // split the items
        string[] sArray = sVector.Split(',');

        // store as a Vector2
        Vector2 result = new Vector2(
            float.Parse(sArray[0], CultureInfo.InvariantCulture),
            float.Parse(sArray[1], CultureInfo.InvariantCulture));

        return result;
    }

    /// <summary>
    /// Reads three channels, and the three-argument Color constructor sets alpha to 1.
    /// </summary>
    public static Color StringToColor(string sVector)
    {
        // Remove the parentheses
        if (sVector.StartsWith("(") && sVector.EndsWith(")"))
        {
            sVector = sVector.Substring(1, sVector.Length - 2);
        }

        // split the items
        string[] sArray = sVector.Split(',');

        // store as a Color
        Color result = new Color(
            float.Parse(sArray[0], CultureInfo.InvariantCulture),
            float.Parse(sArray[1], CultureInfo.InvariantCulture),
            float.Parse(sArray[2], CultureInfo.InvariantCulture));

        return result;
    }

    public static Vector3 StringToVector3(string sVector)
    {
        // Remove the parentheses
        if (sVector.StartsWith("(") && sVector.EndsWith(")"))
        {
            sVector = sVector.Substring(1, sVector.Length - 2);
        }

        // split the items
        string[] sArray = sVector.Split(',');

        // store as a Vector3
        Vector3 result = new Vector3(
            float.Parse(sArray[0], CultureInfo.InvariantCulture),
            float.Parse(sArray[1], CultureInfo.InvariantCulture),
            float.Parse(sArray[2], CultureInfo.InvariantCulture));

        return result;
    }
}
