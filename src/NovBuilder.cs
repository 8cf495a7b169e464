/*
 * Turns NovModel files into scene objects under Scenario: one child per colored mesh, each given a
 * material cloned from SrcSolidMaterial for its color. Meshes and materials are kept in static
 * collections shared by every builder, so Clear destroys them for all builders. CreateModel builds
 * in one call and adds to what already exists. BuildModelAsync is a coroutine that first clears
 * everything, adds one mesh per frame, tracks the extents and then raises OnBuildComplete.
 * LoadModel returns null on any failure, and both builders then use an empty model.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// NovGauge 图元模型的当前版本是1.2
/// </summary>
public class NovBuilder : MonoBehaviour
{
    
    public static Dictionary<Color32, Material> AllMaterials;
    public static List<Mesh> AllMeshes;
    GameObject thisModel;
    public GameObject SrcLeaf;
    public GameObject SrcModel;
    public Material SrcSolidMaterial;
    public Transform Scenario;
    /// <summary>
    /// Creates the shared collections only when they are missing, so later builders reuse the same
    /// ones.
    /// </summary>
    public NovBuilder()
    {
        if (AllMeshes == null) AllMeshes = new List<Mesh>();
        if (AllMaterials == null) AllMaterials = new Dictionary<Color32, Material>();
        AmBuilding = false;
    }
    public bool AmBuilding = false;
    public void Clear()
    {
        Destroy(thisModel);
        foreach (var mesh in AllMeshes)
        {
            if (mesh != null) Destroy(mesh);
        }
        AllMeshes.Clear();
        foreach (var mat in AllMaterials.Values)
        {
            if (mat != null) Destroy(mat);
        }
        AllMaterials.Clear();
    }
    /// <summary>
    /// Reads the file and makes any missing materials up front; any exception is logged and yields
    /// null.
    /// </summary>
    public NovModel LoadModel(string filename)
    {
        try
        {
            NovModel model;
            using (var reader = File.OpenText(filename))
                model = NovModel.Read(reader);
            if (model != null)
            {
                var s = Path.GetFileName(filename);
                foreach (var (Color, Mes) in model.Data)
                {
                    if (!AllMaterials.ContainsKey(Color))
                        CreateMaterial(Color);
                }
            }
            return model;
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message + " " + e.StackTrace);
            return null;
        }

    }
    public void CreateMaterial(Color32 c)
    {
        var mat = Instantiate(SrcSolidMaterial);
        // Alpha is forced to 255, yet the key keeps the file's alpha, so colors that differ only
        // in alpha get separate opaque materials.
        mat.color =new  Color32(c.r,c.g,c.b,255);
        // Add throws on a duplicate key, so each caller checks ContainsKey first.
        AllMaterials.Add(c, mat);
    }
    public GameObject CreateEmptyModel()
    {
        return Instantiate(SrcLeaf, Scenario);
    }
    public GameObject CreateModel(string fn)
    {
        AmBuilding = true;
        var s = Path.GetFileName(fn);

        // A failed load is replaced by an empty model, as in BuildModelAsync.
        var model = LoadModel(fn);
        if (model == null) model = new NovModel();

        var basego = Instantiate(SrcLeaf, Scenario);
        basego.name = Path.GetFileNameWithoutExtension(fn);
        foreach (var (Color, Mes) in model.Data)
        {
            var go = Instantiate(SrcModel, basego.transform);
            go.GetComponent<MeshFilter>().mesh = Mes;
            AllMeshes.Add(Mes);
            if (!AllMaterials.ContainsKey(Color))
                CreateMaterial(Color);
            go.GetComponent<MeshRenderer>().material = AllMaterials[Color];

        }

        return basego;
    }
    public delegate void BuildEventHandler(Vector3 b, string f);
    public event BuildEventHandler OnBuildComplete;
    public IEnumerator BuildModelAsync(string fn)
    {
        AmBuilding = true;
        var s = Path.GetFileName(fn);
        // Destroys the previous model and all shared meshes and materials, including those made by
        // CreateModel.
        Clear();

        var model = LoadModel(fn);
        if (model == null) model = new NovModel();
        var basego = Instantiate(SrcLeaf, Scenario);
        /// x,y,z离轴坐标系中心的最大距离
        var minX=float.MaxValue;
        var minY = float.MaxValue;
        var minZ = float.MaxValue;
        var maxX = float.MinValue;
        var maxY = float.MinValue;
        var maxZ = float.MinValue;
        basego.name = Path.GetFileNameWithoutExtension(fn);
        foreach (var (Color, Mes) in model.Data)
        {
            var go = Instantiate(SrcModel, basego.transform);
            go.GetComponent<MeshFilter>().mesh = Mes;
            AllMeshes.Add(Mes);
            /// 试验下世界位置。
            var min = Mes.bounds.min;
            var max = Mes.bounds.max;
            minX = Mathf.Min(min.x, minX);
            minY = Mathf.Min(min.y, minY);
            minZ = Mathf.Min(min.z, minZ);
            maxX = Mathf.Max(max.x, maxX);
            maxY = Mathf.Max(max.y, maxY);
            maxZ = Mathf.Max(max.z, maxZ);

            if (!AllMaterials.ContainsKey(Color))
                CreateMaterial(Color);
            go.GetComponent<MeshRenderer>().material = AllMaterials[Color];
            // Yields once per mesh, so a model of N parts takes N frames.
            yield return null;
        }
        thisModel = basego;
        if (model.Data.Count > 0)
        {
            /// 到轴的最大距离是自身长宽高的一半
            // The file holds the vertices relative to the axis already (NovModel.Write), so the
            // bounds are measured from the origin.
            float mx = Mathf.Max(Mathf.Abs(minX), Mathf.Abs(maxX));
            // Takes the largest distance from the origin on each axis: bounds min (-2,0,-1) and
            // max (1,3,4) give (2,3,4).
            float my = Mathf.Max(Mathf.Abs(minY), Mathf.Abs(maxY));
            float mz = Mathf.Max(Mathf.Abs(minZ), Mathf.Abs(maxZ));
            // The event is raised directly, so a handler must be subscribed before the coroutine
            // ends.
            OnBuildComplete(new Vector3(mx, my, mz), fn);
        }
        else
            OnBuildComplete(Vector3.zero, "模型错误");

    }
}
