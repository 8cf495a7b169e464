/*
 * Saves and loads colored meshes in a line-based text format. Write puts a line count first, then
 * an axis line 'a' and a part count 'd'. For each part it writes a color 'c', a vertex count 'u',
 * that many 'v' lines and one 'j' index line. Read walks the lines by their one-letter prefix and
 * rebuilds a Mesh per part, pairing it with the last color seen. Any exception in either direction
 * is logged and gives false or null.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class NovModel
{
    public Vector3 Axis;
    /// <summary>
    /// One entry per part; the same color may appear in several entries.
    /// </summary>
    public List<(Color32, Mesh)> Data;
    public NovModel()
    {
        Data = new List<(Color32, Mesh)>();
    }
    public bool Write(StreamWriter sw)
    {
        try
        {
            var sb = new StringBuilder();

            int lineCount = 0;
            // Numbers are written and read in the invariant culture, since ',' separates the fields.
            sb.AppendLine(System.FormattableString.Invariant($"a:{Axis.x},{Axis.y},{Axis.z}"));
            sb.AppendLine($"d:{Data.Count}");
            // Read takes this count as the number of lines that follow it; lines read past the end
            // come back null and are skipped.
            lineCount = 5;
            foreach (var data in Data)
            {
                sb.AppendLine($"c:{data.Item1.r},{data.Item1.g},{data.Item1.b},{data.Item1.a}");
                sb.AppendLine($"u:{data.Item2.vertexCount}");
             lineCount += 2;
                var verts = data.Item2.vertices;
                var normals = data.Item2.normals;
                var uvs = data.Item2.uv;

                for (int i = 0; i < data.Item2.vertexCount; i++)
                {
                    // Positions are stored relative to Axis and rounded to 3 places, normals to 3
                    // and UVs to 2: a vertex at (2.5,1,0) with Axis (1,0,0) is written as 1.5,1,0.
                    // Each mesh must have as many normals and UVs as vertices.
                    sb.AppendLine(System.FormattableString.Invariant($"v:{System.Math.Round( verts[i].x-Axis.x,3)},{System.Math.Round(verts[i].y - Axis.y,3)},{System.Math.Round(verts[i].z - Axis.z,3)},{System.Math.Round(normals[i].x,3)},{System.Math.Round(normals[i].y,3)},{System.Math.Round(normals[i].z,3)},{ System.Math.Round(uvs[i].x,2)},{ System.Math.Round(uvs[i].y,2)}"));
                    lineCount++;
                }
                // Only submesh 0 is written.
                var tris = data.Item2.GetIndices(0);
                sb.AppendLine($"j:{string.Join(",", tris)}");
                lineCount++;

            }
            sw.WriteLine(lineCount);
            sw.Write(sb.ToString());
            return true;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message+" "+e.StackTrace);
            return false;
        }
    }
    public static NovModel Read(StreamReader sr)
    {
        try
        {
            NovModel novModel = new NovModel();

            var count = int.Parse(sr.ReadLine());
            // Parts that come before any 'c' line are white.
            Color32 color=Color.white;
            List<Vector3> verts=null;
            List<Vector3> normals=null;
            List<Vector2> uvs=null;
            Mesh mesh=null;
            var vc = 0;
            for (int i = 0; i < count; i++)
            {
                var line = sr.ReadLine();
                // Lines shorter than three characters, or without ':' in second place, are ignored
                // rather than failing the read.
                if (string.IsNullOrEmpty(line) || line.Length < 3) continue;
                if (line[1] != ':')
                {
                    continue;
                }

                switch (line[0])
                {
                    case 'a':
                        var axisParts = line.Substring(2).Split(',');
                        novModel.Axis = new Vector3(float.Parse(axisParts[0], CultureInfo.InvariantCulture), float.Parse(axisParts[1], CultureInfo.InvariantCulture), float.Parse(axisParts[2], CultureInfo.InvariantCulture));
                        break;
                    case 'd':
                        // The part count is only checked as a number; a bad value aborts the read.
                        int.Parse(line.Substring(2));
                        break;
                    case 'c':
                        var colorParts = line.Substring(2).Split(',');
                        color = new Color32(byte.Parse(colorParts[0]), byte.Parse(colorParts[1]), byte.Parse(colorParts[2]), byte.Parse(colorParts[3]));
                        break;
                    case 'u':
                        // Each 'u' starts a new mesh, so 'v' or 'j' lines before the first 'u' end
                        // in an exception and a null model.
                        vc = int.Parse(line.Substring(2));
                        verts = new List<Vector3>();
                        normals = new List<Vector3>();
                        uvs = new List<Vector2>();
                        mesh = new Mesh();
                        break;
                    case 'v':
                        var vertexParts = line.Substring(2).Split(',');
                        // "v:1.5,0,-2,0,1,0,0.25,0.5" gives position (1.5,0,-2), normal (0,1,0)
                        // and UV (0.25,0.5).
                        var v = new Vector3(float.Parse(vertexParts[0], CultureInfo.InvariantCulture), float.Parse(vertexParts[1], CultureInfo.InvariantCulture), float.Parse(vertexParts[2], CultureInfo.InvariantCulture));
                        var n = new Vector3(float.Parse(vertexParts[3], CultureInfo.InvariantCulture), float.Parse(vertexParts[4], CultureInfo.InvariantCulture), float.Parse(vertexParts[5], CultureInfo.InvariantCulture));
                        var uv = new Vector2(float.Parse(vertexParts[6], CultureInfo.InvariantCulture), float.Parse(vertexParts[7], CultureInfo.InvariantCulture));
                        verts.Add(v);
                        normals.Add(n);
                        uvs.Add(uv);
                        vc--;

                        // Once the announced number of vertices has arrived, they are copied into
                        // the mesh and the lists are emptied for the next part.
                        if (vc <= 0)
                        {
                          
                            mesh.SetVertices(verts);
                            mesh.SetNormals(normals);
                            mesh.SetUVs(0, uvs);
                            verts.Clear();
                            normals.Clear();
                            uvs.Clear();
                        }
                        break;
                    case 'j':
                        var indices = line.Substring(2).Split(',').Select(int.Parse).ToArray();
                        mesh.SetIndices(indices, MeshTopology.Triangles, 0);
                        // The mesh is added only here, so a part with no 'j' line is dropped.
                        novModel.Data.Add((color, mesh));

                        break;
                    default:
                        break;
                }

            }
            // Coordinates are kept as stored, relative to the axis; the axis is not added back.
            return novModel;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message+" "+e.StackTrace);
            return null;
        }
    }
}
