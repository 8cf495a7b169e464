/*
 * Keeps a list of shape records and draws them all into a screen-sized RenderTexture after the
 * camera renders each frame, with Drawing2D doing the actual drawing. Start creates the texture
 * and hands it to both the camera and the display's canvas, and Update recreates it whenever the
 * screen size changes. DrawGizmo appends a shape, UnDo removes the newest ones and Clear removes
 * them all.
 */
using UnityEngine;
using System.Collections.Generic;

public class Drawing : MonoBehaviour
{
    public RenderTexture myTarget;

    public DrawingControl myDisplay;

    Vector2Int lastRes;

    List<IGizmoInfo> myGizmos = new List<IGizmoInfo>();

    public Camera myCamera;

    /// <summary>
    /// Unity calls this only on a script attached to a camera. Every stored shape is redrawn each
    /// frame, so a shape stays visible until it is removed from the list.
    /// </summary>
    void OnPostRender()
    {
        Drawing2D.ClearFrameBuffer(new Color(0, 0, 0, 0.1f));

        Drawing2D.SetViewport(Vector2.zero, lastRes.x, lastRes.y, true);

        foreach (var gizmo in myGizmos)
        {
            gizmo.Draw();
        }

        Drawing2D.ClearViewport();
    }

    void OnResized(Vector2 size)
    {
        // The old texture is destroyed before its replacement is created, and both the camera and
        // the canvas are repointed so neither keeps a destroyed texture.
        Destroy(myTarget);

        myTarget = new RenderTexture((int)size.x, (int)size.y, 0);

        myDisplay.Canvas.texture = myTarget;

        myCamera.targetTexture = myTarget;
    }

    void Start()
    {
        lastRes= new Vector2Int (Screen.width, Screen.height);

        myTarget = new RenderTexture(lastRes.x,lastRes.y, 0);

        myDisplay.Canvas.texture = myTarget;

        myCamera.targetTexture = myTarget;



    }

    void Update()
    {
        var currRes = new Vector2Int(Screen.width, Screen.height);

        if(currRes!= lastRes)
        {
            // lastRes is updated first so the viewport in OnPostRender matches the new texture
            // size.
            lastRes = currRes;

            OnResized(currRes);
        }
    }

    public void Clear()
    {
        myGizmos.Clear();
    }

    /// <summary>
    /// A Count of 1 drops the newest shape, and a Count above the list size empties the list.
    /// Otherwise the last Count entries go, so with 5 shapes UnDo(3) keeps the first 2. A Count of
    /// zero or less does nothing.
    /// </summary>
    public void UnDo(int Count=1)
    {
        if (Count == 1 && myGizmos.Count > 0)
        {
            myGizmos.RemoveAt(myGizmos.Count - 1);
        }
        else if (Count > myGizmos.Count)
        {
            myGizmos.Clear();
        }
        else if (Count > 0)
        {
            myGizmos.RemoveRange(myGizmos.Count - Count,Count);
        }
    }
    public void DrawGizmo<T>(T gizmo) where T:IGizmoInfo
    {
        myGizmos.Add(gizmo);
    }
}

public struct PointInfo:IGizmoInfo
{
    public Vector2 P;
    public float D;
    public Color C;


    public void Draw()
    {
        Drawing2D.DrawPoint(P, C, D);
    }
}
public struct LineInfo : IGizmoInfo
{
    public Vector2 P1, P2;
    public float W;

    public Color C;
   
    public void Draw()
    {
        Drawing2D.DrawLine(P1, P2,C, W);
    }
}

public struct LinesInfo : IGizmoInfo
{
    /// <summary>
    /// The array is stored by reference, so changing its elements after DrawGizmo changes what
    /// later frames draw.
    /// </summary>
    public Vector2[] Ps;
    public float W;

    public Color C;

    

    public void Draw()
    {
        Drawing2D.DrawPolygon(Ps, C, W,null,true,true);
    }
}

public struct TriangleInfo : IGizmoInfo
{
    public Vector2 P1, P2,P3;
    public float W;

    public Color C;


    public void Draw()
    {
        Drawing2D.DrawTriangle(P1, P2,P3, C, W);
    }
}

public struct CircleInfo:IGizmoInfo
{

    public Vector2 O;
    public float R;
    public float W;
    public int S;

    public Color C;

  


    public void Draw()
    {
        Drawing2D.DrawCircle(O, R, S,C,W);
    }
}

public struct ArrowInfo : IGizmoInfo
{
    public Vector2 P1, P2;
    public float W;
    public float TL, TW;

    public Color C;

   

    public void Draw()
    {
        Drawing2D.DrawArrow(P1, P2,C, W,TW,TL);
    }
}


public struct RectangleInfo : IGizmoInfo
{

    public Rect R;
    public float W;

    public Color C;

   
    public void Draw()
    {
        Drawing2D.DrawRect(R, C, W);
    }
}
public struct PolygonInfo : IGizmoInfo
{

    public Vector2[] Ps;
    public float W;

    public Color C;

  

    public void Draw()
    {
        Drawing2D.DrawPolygon(Ps, C, W);
    }
}
