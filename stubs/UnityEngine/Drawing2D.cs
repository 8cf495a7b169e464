// Stand-in for the 2-D drawing add-on that Drawing.cs calls: draws nothing, records each frame's primitives as text lines.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Drawing2D
{
    /// <summary>The primitives drawn since the last ClearFrameBuffer, e.g. "Line (0,0)-(10,5) RGBA(1,0,0,1) 2".</summary>
    public static readonly List<string> Frame = new List<string>();

    public static void ClearFrameBuffer(Color c) => Frame.Clear();

    // The overlay covers the whole screen here, so the viewport changes nothing that is recorded.
    public static void SetViewport(Vector2 origin, int width, int height, bool flipY) { }

    public static void ClearViewport() { }

    public static void DrawPoint(Vector2 p, Color c, float d) => Frame.Add($"Point {P(p)} {C(c)} {F(d)}");

    public static void DrawLine(Vector2 p1, Vector2 p2, Color c, float w) => Frame.Add($"Line {P(p1)}-{P(p2)} {C(c)} {F(w)}");

    /// <summary>A closed polygon, or an open chain of lines when open is set.</summary>
    public static void DrawPolygon(Vector2[] ps, Color c, float w, object texture = null, bool open = false, bool smooth = false)
        => Frame.Add($"{(open ? "Lines" : "Polygon")} {string.Join("-", ps.Select(P))} {C(c)} {F(w)}");

    public static void DrawTriangle(Vector2 p1, Vector2 p2, Vector2 p3, Color c, float w)
        => Frame.Add($"Triangle {P(p1)}-{P(p2)}-{P(p3)} {C(c)} {F(w)}");

    public static void DrawCircle(Vector2 o, float r, int segments, Color c, float w)
        => Frame.Add($"Circle {P(o)} r={F(r)} s={segments} {C(c)} {F(w)}");

    public static void DrawArrow(Vector2 p1, Vector2 p2, Color c, float w, float tipWidth, float tipLength)
        => Frame.Add($"Arrow {P(p1)}-{P(p2)} {C(c)} {F(w)} tip={F(tipWidth)}x{F(tipLength)}");

    public static void DrawRect(Rect r, Color c, float w) => Frame.Add($"Rect {P(new Vector2(r.x, r.y))} {F(r.width)}x{F(r.height)} {C(c)} {F(w)}");

    static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    static string P(Vector2 p) => $"({F(p.x)},{F(p.y)})";

    static string C(Color c) => $"RGBA({F(c.r)},{F(c.g)},{F(c.b)},{F(c.a)})";
}
