/*
 * A top-level container whose children sit in its InsertGroup; composing it also recomposes the
 * root, and it numbers its children in order.
 */
using UnityEngine;

public class Subs : DragExpression
{
    public override void OnCompose()
    {
        base.OnCompose();
        DragManager.ComposeRoot();
    }
    public override int RefreshLine(int l)
	{
        myLine = l;
        // Numbers below 1 become -1; each child takes the running number and its result goes on to
        // the next child, so l = 3 reaches the first child as 3.
        int nextLine = myLine > 0 ? myLine : -1;
        if(InsertSlots != null)
        {
            foreach (var item in InsertSlots.Slots)
            {
                nextLine = item.RefreshLine(nextLine);
            }
        }
        return nextLine;
	}
    public void Reset()
    {
        // Entries are only taken out of the lists, the first gap stays, and no object is destroyed
        // here.
        for (int i = InsertSlots.SlotCount - 1; i >= 0; i--)
        {
            InsertSlots.Slots.RemoveAt(i);
        }
        for (int i = InsertSlots.InsertCount - 1; i > 0; i--)
        {
            InsertSlots.Inserts.RemoveAt(i);
        }
    }
    public void Startup()
    {
        DragExpression setupSample = DragManager.AllDragData[TokenEnum.Setup].Src;
        // Clones the Setup sample beside it, stores the clone as mySetup and inserts it at the
        // world group's first gap with a full recompose.
        DragExpression m = GameObject.Instantiate(setupSample, setupSample.transform.parent);
        m.OnCreate(setupSample, true);
        DragManager.mySetup = m;
        DragManager.myWorld.InsertSlots.OnInsert(DragManager.myWorld.InsertSlots.Inserts[0], m, true);
    }
}
