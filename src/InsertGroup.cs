/*
 * Manages a foldable list of child expressions under a parent expression. Slots holds the children
 * and Inserts the drop gaps, kept one longer than Slots: OnInsert places a child at the index of
 * the gap it was dropped on and appends a fresh gap, while OnReject removes the child and the last
 * gap. After such changes the parent recomposes and DragManager renumbers lines; folding hides or
 * shows every gap and child, then adjusts the selection highlight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class InsertGroup : MonoBehaviour
{
    public List<DragExpression> Slots = new List<DragExpression>();
    public List<InsertEmpty> Inserts = new List<InsertEmpty>();
    public DragExpression Parent;
    public long InsertType;
    public DragExpression this[int index] { get { return Slots[index]; } }
    public Button FolderCom;
    public bool AmFolded = false;
    public int InsertCount { get { return Inserts.Count; } }
    public float MinWidth = 0f;
    /// <summary>
    /// Every position has the same type; Index is ignored.
    /// </summary>
    public long SlotType(int Index)
    {
        return InsertType;
    }
    public int SlotCount { get { return Slots.Count; } }
    public void Create(DragExpression p)
    {
        Parent = p;
        // Inserts must already hold a first gap before Create is called.
        Inserts[0].OnCreate(this);
        if (FolderCom == null) { FolderCom = GameObject.Instantiate(DragManager.SrcFolderCom, Parent.transform); }


        if (Parent.LineNumber != null)
        {
            // Moved to the last sibling so it comes after the newly added fold button in UI order.
            Parent.LineNumber.rectTransform.SetAsLastSibling();
        }
        FolderCom.onClick.AddListener(OnFold);
    }
    public void Copy()
    {
        // Instantiate does not carry over listeners added with AddListener, so a copied group must
        // call this for its fold button to work.
        FolderCom.onClick.AddListener(OnFold);
    }
    public void Clear()
    {
        // Removes children from the end down to index 1 and gaps down to index 2, keeping the
        // first child and the first two gaps.
        int index = SlotCount - 1;
        while (index > 0)
        {
            Destroy(Slots[index]);
            Slots.RemoveAt(index);
            index--;
        }
        index = InsertCount - 1;
        while (index > 1)
        {
            Destroy(Inserts[index]);
            Inserts.RemoveAt(index);
            index--;
        }
    }
    public void OnInsert(InsertEmpty insertSlot, DragExpression de, bool update = true)
    {
        de.transform.SetParent(this.transform);
        de.Parent = this.Parent;
        de.isInInsert = true;
        // Example: with gaps [G0, G1] and children [A], a drop on G0 gives children [de, A]; the
        // gap appended below then makes three gaps for two children.
        for (int i = 0; i < InsertCount; i++) {
            if (Inserts[i] == insertSlot)
            {
                Slots.Insert(i, de);
                break;
            }
        }
        InsertEmpty ie = GameObject.Instantiate(DragManager.InsertSample.gameObject, transform).GetComponent<InsertEmpty>();
        ie.OnCreate(this);
        Inserts.Add(ie);
        if (update)
        {
            Parent.Compose();

            DragManager.UpdateLineNumbers();
        }
        else
        {
            // With update false the parent only runs PutAway instead of a full recompose and
            // renumbering.
            Parent.PutAway();
        }
    }
    public void OnReject(DragExpression de)
    {
        de.transform.SetParent(DragManager.MainField.transform);
        de.Parent = null;
        de.RefreshLine(-1);
        de.isInInsert = false;
        for (int i = 0; i < Slots.Count; i++)
        {
            if(de == Slots[i])
            {
                Slots.RemoveAt(i);
                // Gaps hold no content, so removing the last one restores one more gap than
                // children.
                InsertEmpty ie = Inserts[Inserts.Count - 1];
                Inserts.RemoveAt(Inserts.Count - 1);
                Destroy(ie);
                Parent.Compose();

                DragManager.UpdateLineNumbers();
            }
        }
    }
    public void OnFold()
    {

        AmFolded = !AmFolded;
        if (AmFolded)
        {
            FolderCom.GetComponent<RawImage>().texture = DragManager.SrcFoldDownPic;

            foreach (var Insert in Inserts)
            {
                Insert.gameObject.SetActive(false);
            }
            foreach (var Slot in Slots)
            {
                Slot.gameObject.SetActive(false);
            }
            Parent.Compose();
        }
        else
        {
            FolderCom.GetComponent<RawImage>().texture = DragManager.SrcFoldUpPic;

            foreach (var Insert in Inserts)
            {
                Insert.gameObject.SetActive(true);
            }
            foreach (var Slot in Slots)
            {
                Slot.gameObject.SetActive(true);
            }
            Parent.Compose();
        }

        // If the parent contains the first selected expression, selection and highlight are
        // cleared; if the parent lies inside a selected expression, that highlight is set again.
        if(DragManager.SelectedDrags != null && DragManager.SelectedDrags.Count > 0)
        {
            if (Parent.IsAncestorOf(DragManager.SelectedDrags[0]))
            {
                DragManager.SetSelectDrags(null);
                DragManager.SetHilight(null);
            }
            else if (DragManager.SelectedDrags.Any(d => Parent.IsDescendentOf(d)))
            {
                DragManager.SetHilight(DragManager.SelectedDrags);
            }
        }
        // Any remaining selection is highlighted again after Compose has rearranged the group.
        if(DragManager.SelectedDrags.Count > 0)
        {
            DragManager.SetHilight(DragManager.SelectedDrags);
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }
}
