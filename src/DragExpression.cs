#define InputEndEdit
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;

using December;
public abstract class DragExpression : MonoBehaviour,
                        IBeginDragHandler, IDragHandler, IEndDragHandler    ,
                            IPointerEnterHandler                            ,
                            IPointerExitHandler                             ,
                            IPointerClickHandler
{
    public int ID;          //Id作碰撞外的所有判断依据
    //Src
    public bool     isDragSrc;
    public bool     canDrag;

    public bool     isInInsert;
    //Relationship
    public DragExpression   Parent;
    public bool IsSelectedSelf;

    /// <summary>
    /// 是否属于被选中的语句中
    /// </summary>
    public bool IsSelected
    {
        get
        {
            for (var de = this; de!=null; de = de.Parent)
                if (de.IsSelectedSelf)
                    return true;
            return false;
        }
    }
    /// <summary>
    /// 属于被选中的语句中, 返回最边上的父节点
    /// </summary>
    public DragExpression SelectedParent
    {
        get
        {
            for (var de = this; de != null; de = de.Parent)
                if (de.IsSelectedSelf)
                    return de;
            return null;
        }
    }
    
    public Text LineNumber;
    protected int myLine = -1;
    public int Line { get { return myLine < 1 ? Parent.Line : myLine; } }

    public IMemory Content;
    public List<Text> AllTexts;
    private ComposeType[][] Style => DragManager.AllDragData[TokenIndex].Style;
    public InputField    ContentInput;      //输入数字或字符串时激活
    public InputContentFitter ContentFitter;

    public GameObject Breakmark;        //断点用1, 右击显示

    /// <summary>
    /// 编码完的Token
    /// </summary>
    public long TokenIndex;
    public long BaseTokenIndex;
    public string TokenName => DragManager.AllDragData[TokenIndex].Name;
    public static Dictionary<string,short> AllTokens = new Dictionary<string, short>();


    public virtual string Serial()
    {
        var value = Content != null ? " v:" + Content.Serialize() : "";
        return $"t:{TokenName}{value} x:{Shape.position.x} y:{Shape.position.y} d:{transform.name}";
    }
    /// <summary>
    /// 编译关系 => 可执行单元
    /// </summary>
    /// <returns></returns>
    public virtual List<long> Compile()
    {
        var _compile = DragManager.AllDragData[TokenIndex].OnCompile;
        if (_compile != null)
        {
            if (DragManager.UseDebug)
            {
                if (DragManager.AllDragData[TokenIndex].Src.BaseTokenIndex == TokenEnum.DragExecution
                    || DragManager.AllDragData[TokenIndex].Src.BaseTokenIndex == TokenEnum.Sub)
                {
                    var all = new List<long> { TokenEnum.DragExecution, myLine };
                    all.AddRange(_compile(this));
                    return all;
                }
            }
            return _compile(this);
        }
        var list = new List<long>();
        if (DragManager.UseDebug)
        {
            if (DragManager.AllDragData[TokenIndex].Src.BaseTokenIndex == TokenEnum.DragExecution
                || DragManager.AllDragData[TokenIndex].Src.BaseTokenIndex == TokenEnum.Sub)
            {
                list.Add(TokenEnum.DragExecution);
                list.Add(myLine);
            }
        }

        if(Slots!=null)for (int i = 0; i < Slots.Count; i++)
            list.AddRange(Slots[i].Compile());
        list.Add(TokenIndex);
        return list;
    }
    //关系
    public DragExpression   RootParent()
    {
        var root = this;
        while (root.Parent != null)
            root = root.Parent;
        return root;
    }

    public DragExpression NextPeer()
    {
        if (Parent.InsertSlots != null && Parent.InsertSlots.SlotCount>1)
        {
            for (int i = 0; i < Parent.InsertSlots.SlotCount-1; i++)
                if (Parent.InsertSlots[i] == this)
                    for (int j = i+1; j < Parent.InsertSlots.SlotCount; j++)
                        if(Parent.InsertSlots[j].TokenIndex != TokenEnum.Rem)
                            return Parent.InsertSlots[j];
            return null;
        }
        return null;
    }
    public DragExpression PrevPeer()
    {
        if (Parent.InsertSlots != null && Parent.InsertSlots.InsertCount > 1)
        {
            for (int i = 1; i < Parent.InsertSlots.InsertCount; i++)
                if (Parent.InsertSlots[i] == this)
                    for (int j = i-1; j >= 0; j--)
                        if(Parent.InsertSlots[j].TokenIndex != TokenEnum.Rem)
                            return Parent.InsertSlots[j];
            return null;
        }
        return null;
    }

    public bool IsDescendentOf(DragExpression de)
    {
        for (var node = this; node != null; node = node.Parent)
            if (node == de)
                return true;
        return false;
    }
    public bool IsAncestorOf(DragExpression de)
    {
        for (var node = de; node.Parent != null; node = node.Parent)
            if (node.Parent == this)
                return true;
        return false;
    }
    //Token
    //枚举数据
    public virtual long SlotType(int Index) { return DragManager.AllDragData[TokenIndex].Slots[Index]; }
    public virtual int SlotCount            { get { return DragManager.AllDragData[TokenIndex].Slots.Length; } }
    #region RectTransorm
    //位置
    public RectTransform Shape         { get { return transform as RectTransform; } }
    public Vector2 Position
    {
        get { return (transform as RectTransform).anchoredPosition; }
        set { (transform as RectTransform).anchoredPosition = value; }
    }
    #endregion

    //Events
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (DragManager.AmDebugging)
            return;
        if (DragManager.MultiSelecting)
            return;

        var drag = this;
        DraggedMulti = null;

        DragManager.CurrentFrom = DragOperateEnum.Free;   //默认源头是自由

        if(drag.TokenIndex == TokenEnum.Empty)
        {
            if (drag.Parent != null)
                drag = drag.Parent;
            else if(drag.transform.parent.GetComponent<DragExpression>() != null)    
                drag = drag.transform.parent.GetComponent<DragExpression>();
        }

        var ct = drag;
        do
        {
            if (ct.canDrag)
                break;
            ct = ct.Parent;
            if (ct == null)
                return;
        } while (ct == null || ct.canDrag == false);
        drag = ct;                                      //保证被拖动的是可以拖动的(可能要回溯几代)

        //判断选中组件, 此处直接替换拖动目标
        //!IsSelected = 可能本身被选中
        if (DragManager.MultiSelected && drag.IsSelected && !drag.IsSelectedSelf)
            drag = drag.SelectedParent;

        DragManager.AmDragging = true;
        DragManager.DragFromPosition = drag.Position;

        //处理拖出数据源
        if (drag.Parent != null)                                    //有父亲说明不是自由
        {
            DragManager.DragFromParent = drag.Parent.gameObject.name;
            if (drag.Parent.InsertSlots != null)
                for (int i = 0; i < drag.Parent.InsertSlots.SlotCount; i++)
                {
                    if(drag.Parent.InsertSlots[i] == drag)          //拷贝时无法被替换
                    {
                        DragManager.DragFromIndex = i;
                        break;
                    }
                    else if (drag.Parent.InsertSlots[i].IsSelected && drag.IsSelected)                                //如果当前是选中组件, 那么在父亲中找到第一个被选中的组件        
                    {
                        DragManager.DragFromIndex = i;
                        break;
                    }
                }

            if (drag.Parent.Slots != null)                          //在父亲的插槽里面
                for (int i = 0; i < drag.Parent.Slots.Count; i++)
                    if (drag.Parent.Slots[i] == drag)
                        DragManager.DragFromIndex = i;
        }

        if (drag.isDragSrc && (drag.TokenIndex == TokenEnum.Multi || drag.TokenIndex == TokenEnum.MultiSub))        //剪贴语句
        {
            drag.isDragSrc = false;
            DragManager.AllDrags.Add(drag);

            var copyDrag = DeepCopy(drag);

            DragManager.ReverseCopy(drag as IMulti, copyDrag as IMulti);

            DragManager.ClearMultiSlots(drag);    //断开连接
            //单独处理剪贴板内容
            for (int i = 0; i < DragManager.AllClipboards.Count; i++)
                if(DragManager.AllClipboards[i] == drag)
                {
                    DragManager.AllClipboards[i] = copyDrag;
                    break;
                }

            //其他阻拦
            copyDrag.gameObject.SetActive(true);
            copyDrag.isDragSrc = true;
            copyDrag.canDrag = true;
            drag.transform.SetParent(DragManager.ClipboardContent);
            DragManager.BringFrontDelComs();
            DragManager.CurrentFrom = DragOperateEnum.Clip;
        }
        else if (drag.isDragSrc)                                    //拖出指令菜单=创建
        {
            drag.isDragSrc = false;
            var srcName = drag.gameObject.name;                     //记录创建索引
            var holder = Instantiate(drag.gameObject, DragManager.ModuleField.transform, true);
            var newSrc = holder.GetComponent<DragExpression>();
            holder.SetActive(true);
            holder.name = srcName;
            
            newSrc.Content = drag.Content;
            newSrc.isDragSrc = true;                                //产生新的源头
            
            drag.transform.SetParent(DragManager.MainRect);         //拖动新生成的语句
            drag.OnCreate(newSrc);
            DragManager.CurrentFrom = DragOperateEnum.Create;
            
        }
        else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            //优先处理复制所有选中语句

            if (DragManager.MultiSelected && drag.IsSelected)
            {
                List<DragExpression> des = new List<DragExpression>();
                List<DragExpression> copyUses = new List<DragExpression>();
                foreach(var sel in DragManager.SelectedDrags)
                {
                    des.Add(sel);
                    copyUses.Add(DeepCopy(sel));
                }


                string name = "复制的语句" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss").Replace(" ","_");
                drag = DragManager.MakeMulti(des, name, DragManager.SelectedDrags[0] is DragSub);
                (drag as IMulti).MultiName = name;
                DraggedMulti = drag;
                drag.transform.SetParent(DragManager.MainRect);       //拖动新生成的语句
                DragManager.CurrentFrom = DragOperateEnum.Clip;
            }
            else
            {
                DeepCopy(drag);                                     //复制语句(不要) => 直接剪贴语句

                drag.isDragSrc = false;                             //被复制的这些语句
                drag.isInInsert = false;                            //不再是源头
                drag.Parent = null;                                 //复制品已占了原来的位置
                drag.transform.SetParent(DragManager.MainRect);       //拖动新生成的语句
                DragManager.CurrentFrom = DragOperateEnum.Create;
            }
        }
        //Multi select
        else if (DragManager.MultiSelected && drag.IsSelected)
        {
            List<DragExpression> des = new List<DragExpression>();
            foreach (var sel in DragManager.SelectedDrags)
            {
                sel.Parent.InsertSlots.OnReject(sel);
                des.Add(sel);
            }

            #region Attach Here
            string name = "移动的语句" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss").Replace(" ","_");
            drag = DragManager.MakeMulti(des, name, DragManager.SelectedDrags[0] is DragSub);
            (drag as IMulti).MultiName = name;
            DraggedMulti = drag;
            drag.transform.SetParent(DragManager.MainRect);       //拖动新生成的语句
            DragManager.CurrentFrom = DragOperateEnum.Multi;

            #endregion
        }
        else//没有选中任何语句
        {
            if (drag.Parent != null && drag.TokenIndex != TokenEnum.Empty && !DragManager.AmCopying)               //0是Empty - 表示空槽
            {
                if (drag.isInInsert)                         //Drag not IsSelectedSelf but IsSelected
                {
                    drag.Parent.InsertSlots.OnReject(drag);   //切断关系,剩下的组合原因
                    DragManager.CurrentFrom = DragOperateEnum.Insert;
                } 
                else                                        //锁住颜色进DefaultColor和DefCont
                {
                    drag.Parent.OnDetach(drag);
                    DragManager.CurrentFrom = DragOperateEnum.Slot;
                }
            }
            if (drag.TokenIndex == TokenEnum.Multi || drag.TokenIndex == TokenEnum.MultiSub)
                DragManager.CurrentFrom = DragOperateEnum.FreeMulti;
        }

        //清理选中背景

        DragManager.DeselectDrags();
        drag.transform.SetAsLastSibling();


        drag.SetDraggedPosition(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (DragManager.AmDebugging)
            return;
        if (DragManager.MultiSelecting)
            return;

        var drag = this;
        if (DraggedMulti != null)
            drag = DraggedMulti;
        else
        {
            if (drag.TokenIndex == TokenEnum.Empty && drag.Parent != null)
                drag = drag.Parent;
            var ct = drag;
            do
            {
                if (ct.canDrag)
                    break;
                ct = ct.Parent;
                if (ct == null)
                    return;
            } while (ct == null || ct.canDrag == false);
            drag = ct;                                      //保证被拖动的是可以拖动的(可能要回溯几代)
        }
 
        drag.SetDraggedPosition(eventData);
        drag.DragDetect(eventData);



        ToolTipManager.IsDragging = true;
        ToolTipManager.Popdown();

        if(eventData.position.y<30)
        {
            DragManager.ScrollValue = -0.1f;
        }
        else if (eventData.position.y < 80)
        {
            DragManager.ScrollValue = -0.03f;
        }
        else if (eventData.position.y > DragManager.MainEdge.rect.height-30)
        {
            DragManager.ScrollValue = 0.1f;
        }
        else if (eventData.position.y > DragManager.MainEdge.rect.height - 80)
        {
            DragManager.ScrollValue = 0.03f;
        }
        else
            DragManager.ScrollValue = 0;
    }
    //拖动过程中插槽检测
    void DragDetect(PointerEventData eventData)
    {
        if (DragManager.MultiSelecting)
            return;

        DragExpression drag = this;
        if (DraggedMulti != null)
            drag = DraggedMulti;

        drag.transform.SetParent(DragManager.MainRect);


        if(DragManager.CurrentInsert != null)
        {
            var rect = DragManager.CurrentInsert.GetComponent<RectTransform>();

            if (!RectTransformUtility.RectangleContainsScreenPoint(rect,eventData.position))
            {
                DragManager.CurrentInsert.GetComponent<Image>().color = InsertEmpty.DefaultColor;
                DragManager.CurrentInsert = null;
            }
        }
        else if (DragManager.CurrentEmpty != null)
        {
            var rect = DragManager.CurrentEmpty.GetComponent<RectTransform>();
            if (!RectTransformUtility.RectangleContainsScreenPoint(rect, eventData.position))
            {
                DragManager.CurrentEmpty.GetComponent<Image>().color = Empty.DefaultColor;
                DragManager.CurrentEmpty = null;
            }
        }
        else 
        {
            foreach (InsertEmpty insert in DragManager.AllInserts)
            {
                var rect = insert.GetComponent<RectTransform>();
                if (insert.AmFolded == false && insert.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(rect, eventData.position))
                {
                    if (insert.InsertParent.InsertType == BaseTokenIndex)
                    {
                        DragManager.CurrentInsert = insert;
                        insert.GetComponent<Image>().color = InsertEmpty.EnableColor;
                    }
                    else
                    {
                        DragManager.CurrentInsert = insert;
                        insert.GetComponent<Image>().color = InsertEmpty.DisableColor;
                    }
                    return;
                }
            }
            foreach (Empty slot in DragManager.AllEmpties)
            {
                var rect = slot.GetComponent<RectTransform>();
                if (slot.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(rect, eventData.position))
                {
                    if (this is DragSolver)
                    {
                        DragManager.CurrentEmpty = slot;
                        slot.GetComponent<Image>().color = Empty.EnableColor;
                    }
                    else
                    {
                        DragManager.CurrentEmpty = slot;
                        slot.GetComponent<Image>().color = Empty.DisableColor;
                    }
                    break;
                }
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (DragManager.MultiSelecting)
            return;

        if (DragManager.AmDebugging)
            return;

        bool attached = false;                                      //框没有碰到任何语句插槽, 常规情况
        DragExpression drag = this;
        if (DraggedMulti != null)
        {                               //使用多选的时的归位方式
            drag = DraggedMulti;
            DraggedMulti = null;
        }
        else
        {
            if (drag.TokenIndex == TokenEnum.Empty && drag.Parent != null)
                drag = drag.Parent;
            var ct = drag;
            do
            {
                if (ct.canDrag)
                    break;
                ct = ct.Parent;
                if (ct == null)
                    return;
            } while (ct == null || ct.canDrag == false);
            drag = ct;                                      //保证被拖动的是可以拖动的(可能要回溯几代)
        }
        if (DragManager.MultiSelected && drag.IsSelected && !drag.IsSelectedSelf)
            drag = drag.SelectedParent;

        #region Drag Recoder
        DragManager.CurrentTo = DragOperateEnum.Free;                          //默认去向是安放

        drag.SetDraggedPosition(eventData);

        string srcCode = null;


        string[] srcCodes = null;
        string multName = null;
        int codeMax = 0;
        if (drag.TokenIndex == TokenEnum.Multi || drag.TokenIndex == TokenEnum.MultiSub)
        {
            if (DragManager.CurrentFrom == DragOperateEnum.Multi)
            {
                srcCodes = drag.InsertSlots.Slots.Select(s => DragManager.ToText(s)).ToArray();
            }
            else
                srcCode = DragManager.ToText(drag);
            var multi = drag as IMulti;
            codeMax = multi.getDrag.InsertSlots.SlotCount;
            multName = multi.MultiName;
        }
        byte attach = drag.AttachDrag(eventData);
        if (attach > 0)
        {
            attached = true;
            if (attach == 1)
                DragManager.CurrentTo = DragOperateEnum.Slot;
            else if (attach == 2 || attach == 3)
                DragManager.CurrentTo = DragOperateEnum.Insert;
        }

        #endregion

        drag.ReleaseEmpty();
        if (eventData.position.x < DragManager.ModuleEdge.rect.width)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(DragManager.ModuleEdge, eventData.position) ||
                RectTransformUtility.RectangleContainsScreenPoint(DragManager.ToolRect, eventData.position)
                )
                DragManager.CurrentTo = DragOperateEnum.Delete;       //往左边按是删除
        }
        else if(!attached)
        {
            drag.RefreshLine(-1);
        }

        DragManager.ScrollValue = 0;                                //停止滚屏
        ToolTipManager.IsDragging = false;

        //Source and To operation Behaviour
        Operate Operation = null;                                   //用上面的Atach得到参数
        switch(DragManager.CurrentFrom)
        {
            case DragOperateEnum.Create:
            {
                if (DragManager.CurrentTo == DragOperateEnum.Free)
                    Operation = new CreateToFree(drag);
                else if (DragManager.CurrentTo == DragOperateEnum.Slot)
                    Operation = new CreateToSlot(drag, drag.Parent);
                else if (DragManager.CurrentTo == DragOperateEnum.Insert)
                    Operation = new CreateToInsert(drag, drag.Parent);
                break;
            }
            case DragOperateEnum.Clip:
            {
                if (DragManager.CurrentTo == DragOperateEnum.Free)
                    Operation = new CreateMultiToFree(drag as IMulti);
                else if (DragManager.CurrentTo == DragOperateEnum.Insert)
                    Operation = new CreateMultiToInsert(srcCode, DragManager.DragUnpackParent,
                        DragManager.DragUnpackToIndex, codeMax);
                break;
            }
            case DragOperateEnum.Multi:
            {
                if (DragManager.CurrentTo == DragOperateEnum.Free)
                    Operation = new InsertMultiToFree(srcCodes, drag as IMulti, DragManager.DragFromParent,
                        DragManager.DragFromIndex);
                else if (DragManager.CurrentTo == DragOperateEnum.Insert)
                    Operation = new InsertMultiToInsert(DragManager.DragFromParent, DragManager.DragFromIndex,
                        DragManager.DragUnpackToIndex, DragManager.DragUnpackParent,srcCodes.Length);
                else if (DragManager.CurrentTo == DragOperateEnum.Delete)
                    Operation = new InsertMultiToDelete(string.Concat(srcCodes), DragManager.DragFromParent, DragManager.DragFromIndex);
                break;
            }
            case DragOperateEnum.Free:
            {
                if (DragManager.CurrentTo == DragOperateEnum.Free)
                    Operation = new FreeToFree(drag, DragManager.DragFromPosition);
                else if (DragManager.CurrentTo == DragOperateEnum.Slot)
                    Operation = new FreeToSlot(drag, drag.Parent, DragManager.DragFromPosition);
                else if (DragManager.CurrentTo == DragOperateEnum.Insert)
                    Operation = new FreeToInsert(drag, drag.Parent, DragManager.DragFromPosition);
                else if (DragManager.CurrentTo == DragOperateEnum.Delete)
                    Operation = new FreeToDelete(drag, DragManager.DragFromPosition);
                break;
            }
            case DragOperateEnum.FreeMulti:
            {
                if (DragManager.CurrentTo == DragOperateEnum.Free)
                    Operation = new FreeToFree(drag, DragManager.DragFromPosition);
                else if (DragManager.CurrentTo == DragOperateEnum.Insert)
                    Operation = new FreeMultiToInsert(srcCode, DragManager.DragUnpackParent,
                        DragManager.DragUnpackToIndex, codeMax, DragManager.DragFromPosition, multName);
                else if (DragManager.CurrentTo == DragOperateEnum.Delete)
                    Operation = new FreeMultiToDelete(srcCode, DragManager.DragFromPosition, multName);
                break;
            }
            case DragOperateEnum.Slot:
            {
                if (DragManager.CurrentTo == DragOperateEnum.Free)
                    Operation = new SlotToFree(drag, DragManager.DragFromParent, DragManager.DragFromIndex, drag.Position);
                else if (DragManager.CurrentTo == DragOperateEnum.Slot)
                    Operation = new SlotToSlot(drag, DragManager.DragFromParent, DragManager.DragFromIndex, drag.Parent);
                else if (DragManager.CurrentTo == DragOperateEnum.Insert)
                    Operation = new SlotToInsert(drag, DragManager.DragFromParent, DragManager.DragFromIndex,drag.Parent);
                else if (DragManager.CurrentTo == DragOperateEnum.Delete)
                    Operation = new SlotToDelete(drag, DragManager.DragFromParent, DragManager.DragFromIndex);
                break;
            }
            case DragOperateEnum.Insert:
            {
                if (DragManager.CurrentTo == DragOperateEnum.Free)
                    Operation = new InsertToFree(drag, DragManager.DragFromParent, DragManager.DragFromIndex, drag.Position);
                else if (DragManager.CurrentTo == DragOperateEnum.Slot)
                    Operation = new InsertToSlot(drag, DragManager.DragFromParent, DragManager.DragFromIndex, drag.Parent);
                else if (DragManager.CurrentTo == DragOperateEnum.Insert)
                    Operation = new InsertToInsert(drag, DragManager.DragFromParent, DragManager.DragFromIndex,drag.Parent);
                else if (DragManager.CurrentTo == DragOperateEnum.Delete)
                    Operation = new InsertToDelete(drag, DragManager.DragFromParent, DragManager.DragFromIndex);
                break;
            }
        }
        if (Operation != null)
            Operate.Do(Operation);

        if (DragManager.CurrentTo == DragOperateEnum.Delete)        //Substitude for Trash Bin
        {
            Destroy(drag);
            DragManager.AmDragging = false;
            return;
        }
        DragManager.AmDragging = false;
    }

    void SetDraggedPosition(PointerEventData eventData)
    {
        if(!(this is Empty))
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(Shape, eventData.position,
            eventData.pressEventCamera, out Vector3 globalMousePos))
        {
            globalMousePos += new Vector3(-5, 5);   //始终保持捕获点的右下方
            Shape.position = globalMousePos;
        }
    }
    void ReleaseEmpty()
    {
        if (DragManager.CurrentInsert != null)
        {
            DragManager.CurrentInsert.GetComponent<Image>().color = InsertEmpty.DefaultColor;
            DragManager.CurrentInsert = null;
        }
        if (DragManager.CurrentEmpty != null)
        {
            DragManager.CurrentEmpty.GetComponent<Image>().color = Empty.DefaultColor;
            DragManager.CurrentEmpty = null;
        }
    }
    byte AttachDrag(PointerEventData eventData)
    {
        //被选中的组件类型与插槽类型不同时 不捕获

        foreach (Empty slot in DragManager.AllEmpties)
            if(this is DragSolver && slot.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(slot.Shape, eventData.position))   //折叠里的插槽看不见, 不接收
            {
                slot.Parent.OnAttach(slot, this);
                return 1;
            }
        foreach (InsertEmpty insert in DragManager.AllInserts)
        {
            var rect = insert.GetComponent<RectTransform>();
            if (insert.AmFolded == false && insert.gameObject.activeInHierarchy && insert.InsertParent.InsertType == BaseTokenIndex && RectTransformUtility.RectangleContainsScreenPoint(rect, eventData.position))
            {
                        if (TokenIndex == TokenEnum.Multi
                            || TokenIndex == TokenEnum.MultiSub && InsertSlots.InsertCount > 0)      //拿超级模块来拆
                        {
                            DragManager.UnpackMultiDrag(this as IMulti, insert.Parent, insert);
                            return 3;
                        }

                        //正常挂载
                        insert.InsertParent.OnInsert(insert, this);
                        return 2;
            }
        }
        return 0;
    }

    protected internal void OnCreate(DragExpression src, bool Recompose = true)
    {
        DragManager.DragID++;   //0 保留索引, 识别用
        gameObject.name = string.Format("Drag{0}_{1}", DragManager.DragID, TokenName);
        ID = DragManager.DragID;
        Content = src.Content;

        if(TokenIndex == TokenEnum.Setup)
            canDrag = false; //基础组件不允许被拖动

        DragManager.AllDrags.Add(this);

        Parent = null;              //Overwrite parent ruins dragging it to delete

        //OnCreate Empty && Detach == OnAttach      Output=>Input
        for (int i = 0; i < Empties.Length; i++)
        {
            Empties[i].defaultType = DragManager.AllDragData[TokenIndex].Slots[i];
            DragManager.AllEmpties.Add(Empties[i]);
        }

        if (InsertSlots != null)
            InsertSlots.Create(this);

        if (HasInput)
            EnableInput();
        if (Recompose)
            Compose();
    }

    public void PutAway()
    {
        (transform as RectTransform).localPosition = new Vector3(-1000,-1000);
    }

            #region BaseImplement
    public virtual void OnCompose()
    {
        int textIndex = 0, rectIndex = 0;
        List<ComposeRow> rows = new List<ComposeRow>();
        Vector2 baseOffset = new Vector2(12, 5);        //递归总的, 起始的偏移

        for (int i = 0; i < Style.Length; i++)      //outer is each row
        {
            if(Style[i][0] == ComposeType.Inserts)
            {
                var row = new ComposeRow();
                float innerHeight = 0;

                row.BasePosition = baseOffset;
                float totalHeight = ComposeRow.TotalHeight(rows);
                float maxWidth = InsertSlots.InsertType == TokenEnum.DragSolver ? 50 : 200;

                if (!InsertSlots.AmFolded)
                {
                    (InsertSlots.transform as RectTransform).anchoredPosition = new Vector2(baseOffset.x, -baseOffset.y);

                    var insertRect = InsertSlots.Inserts[0].transform as RectTransform;
                    insertRect.anchoredPosition = new Vector2(5, 0);
                    insertRect.sizeDelta = new Vector2(maxWidth + 5, 10);

                    innerHeight += 10;

                    for (int j = 0; j < InsertSlots.SlotCount; j++)
                    {
                        var rect = InsertSlots.Slots[j].transform as RectTransform;

                        rect.anchoredPosition = new Vector2(5, -innerHeight);

                        maxWidth = Mathf.Max(rect.rect.width + 5, maxWidth);

                        baseOffset.y += rect.rect.height;
                        innerHeight += rect.rect.height;

                        insertRect.sizeDelta = new Vector2(Mathf.Max(insertRect.sizeDelta.x,rect.sizeDelta.x), 10);

                        insertRect = InsertSlots.Inserts[j+1].transform as RectTransform;
                        insertRect.anchoredPosition = new Vector2(5, -innerHeight);
                        insertRect.sizeDelta = new Vector2(rect.sizeDelta.x - 5, 10);

                        baseOffset.y += 10;
                        innerHeight += 10;
                    }
                    (InsertSlots.transform as RectTransform).sizeDelta = new Vector2(maxWidth, innerHeight);
                }

                row.CellSizes.Add(new Vector2(maxWidth, innerHeight));
                row.Cells.Add(null);
                rows.Add(row);

                baseOffset.y += 10;
            }
            else
            {
                var row = new ComposeRow();
                row.BasePosition = baseOffset;

                if (i == 0 && InsertSlots != null && InsertSlots.FolderCom != null)
                {
                    var foldrect = InsertSlots.FolderCom.transform as RectTransform;
                    row.CellSizes.Add(foldrect.sizeDelta);
                    row.Cells.Add(foldrect);
                }

                for (int j = 0; j < Style[i].Length; j++)
                {
                    switch(Style[i][j])
                    {
                        case ComposeType.Text:
                        {
                            RectTransform rect = AllTexts[textIndex].transform as RectTransform;
                            rect.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
                            row.CellSizes.Add(rect.sizeDelta);
                            row.Cells.Add(rect);
                            textIndex++;
                            break;
                        }
                        case ComposeType.Reference:
                        case ComposeType.Value:        //Substitude for Slot
                        {
                            RectTransform rect = Slots[rectIndex].GetComponent<RectTransform>();
                            row.CellSizes.Add(rect.sizeDelta);
                            row.Cells.Add(rect);
                            rectIndex++;
                            break;
                        }
                        case ComposeType.Input:     //Substitude for ValueSlot
                        {
                            RectTransform rect = ContentInput.GetComponent<RectTransform>();
                            row.CellSizes.Add(rect.sizeDelta);
                            row.Cells.Add(rect);
                            break;
                        }
                    }
                }
                row.LayCell();
                rows.Add(row);

                baseOffset.y += row.MaxHeight();
                baseOffset.y += 5;
            }
        }

        Shape.sizeDelta = new Vector2(ComposeRow.MaxWidth(rows), ComposeRow.TotalHeight(rows));
        rows.Clear();
    }

    internal void Compose()
    {
        OnCompose();

        if (Parent != null)
            Parent.Compose();           //从 最前 到 最后(根节点开始逐一重新布局)
    }

    class ComposeRow
    {
        public Vector2                  BasePosition;
        public List<Vector2>            CellSizes;
        public List<RectTransform>      Cells;

        public ComposeRow()
        {
            CellSizes = new List<Vector2>();
            Cells  = new List<RectTransform>();
        }

        public float TotalWidth()
        {
            float totalWidth = 2;
            foreach (var rect in CellSizes)
                totalWidth += rect.x + 4;
            return totalWidth;
        }
        
        public float MaxHeight()
        {
            float maxHeight = 0;
            foreach (var rect in CellSizes)
                maxHeight = Mathf.Max(rect.y, maxHeight);
            return maxHeight;
        }
        public void LayCell()
        {
            float maxHeight = MaxHeight();
            Vector2 totalOffset = BasePosition;
            for (int i = 0; i < CellSizes.Count; i++)           
            {
                Vector2 offset = totalOffset + new Vector2(0, (maxHeight - CellSizes[i].y)/2);
                totalOffset += new Vector2(CellSizes[i].x + 4, 0);
                offset.y = -offset.y;

                if(Cells[i] != null)
                    Cells[i].anchoredPosition = offset;
            }
        }
        
        public static float TotalHeight(List<ComposeRow> Totals)
        {
            float totalHeight = 0;
            foreach (var row in Totals)
                totalHeight += row.MaxHeight();
            totalHeight += Totals.Count * 5 + 5;
            return totalHeight;
        }

        public static float MaxWidth(List<ComposeRow> Totals)
        {
            float maxWidth = 0;
            foreach (var row in Totals)
                maxWidth = Mathf.Max(row.TotalWidth(),maxWidth);
            maxWidth += 20;
            return maxWidth;
        }
    }
    //如果是as RectTransform  => 变换到其他画布失效   只使用Canvas空间
    //如果使用左下角定位锚点 =>  缩放画布时失效   定位上方设置为上方    定位十字准星对准五角星按键   以上解决缩放问题

    //With Empty : attach with empty
    public virtual void OnLoad(IMemory v)
    {
        Content = v;
        if (ContentInput != null && Content != null)
            ContentInput.text = Content.AsString;
        OnValueChanging();
    }
            //Chained Shape
    public virtual int RefreshLine(int l)
    { return l; }

            #endregion


    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (DragManager.MultiSelecting)
            return;

        var tips = DragManager.AllDragData[TokenIndex].Tip;
        if (tips.Length > 0 && TokenIndex != TokenEnum.Empty ) 
        {
            if(isDragSrc || (TokenIndex != TokenEnum.Value && TokenIndex != TokenEnum.StringValue))
            {
                ToolTipManager.myTipText.text = tips;
                ToolTipManager.myTipContentText.text = tips;
                ToolTipManager.PopupRight(Shape,0,20);
            }
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (Parent != null)
            Parent.OnPointerEnter(eventData);
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        //右键断点
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            Break = !Break;
        }
    }

    public static string SayTip(string Title, string Content)
    {
        return "<size=24>" + Title + "</size>\n" + Content;
    }
    public void SetSelected(bool Value)
    {
        if(IsSelectedSelf!=Value)
        {
            var img = GetComponent<Image>();
            if (Value)
                img.color /= 2;
            else
                img.color *= 2;
            IsSelectedSelf = Value;
        }
    }
    #region InputSlots
#if InputEndEdit
    int LengthPlus(string text)
    {
        int length = 0;
        foreach (var c in text)
        {
            if (Encoding.GetEncoding("GBK").GetBytes(new char[] { c }).Length == 1)
            {
                length += 1;
            }
            else
            {
                length += 2;
            }
        }

        return length;
    }
#endif

    public static bool AmSilence;
    public virtual void OnValueChanging()
    {
        if (ContentFitter != null)
            ContentFitter.CalculateLayoutInputHorizontal();
        Compose();
    }

    public virtual void OnValueChanged()
    {		//Value changed -> Content-update ->Feedback(filtered) Changed
        if (AmSilence)
            return;
        AmSilence = true;

        IMemory src = Content;
        if (Content is Number64)
        {
            Content = Number64.Parse(ContentInput.text);
            ContentInput.text = Content.AsString;
        }
        else if (Content is MString)
        {
            if (TokenIndex == TokenEnum.Reference || TokenIndex == TokenEnum.LocalReference
                || TokenIndex == TokenEnum.Stopboard
                || TokenIndex == TokenEnum.Sub || TokenIndex == TokenEnum.Function)
            {
                ContentInput.text = Regex.Replace(ContentInput.text, @"[ ,.!?;""'/\\|，。、！？；“”‘’]", "");//不支持的文件名操作
            }
            Content = new MString(ContentInput.text);
        }

        Operate.Do(new ChangeValue(this, src, Content));

        AmSilence = false;
    }
    internal string SubPath()
    {
        var current = this;
        string path = "";
        while (current != null)
        {
            if (current.TokenIndex == TokenEnum.Sub
                || current.TokenIndex == TokenEnum.Function)                   //Sub OR Func
            {
                return current.Content.AsString.ToLower();
            }
            else if (current.TokenIndex == TokenEnum.Setup)
                return SetupName;
            current = current.Parent;
        }
        return path;
    }

    internal string CyclePath()
    {
        var current = this;
        StringBuilder sb = new StringBuilder();
        List<long> layers = new List<long> ()
        {
            TokenEnum.While,TokenEnum.ForCount,TokenEnum.For,TokenEnum.ForBasic,TokenEnum.ForRange,TokenEnum.ForEach,TokenEnum.DoWhile,TokenEnum.WhileDelay
            ,TokenEnum.Setup,TokenEnum.Subs
            ,TokenEnum.Sub,TokenEnum.Function
        };

        while (current.Parent != null)
        {
            current = current.Parent;
            if (layers.Contains(current.TokenIndex))
            {
                sb.Append(":");
                sb.Append(current.ID);
            }
        }
        return sb.ToString();
    }
    internal bool WithinSub()
    {
        var current = this;
        while (current.Parent != null)
        {
            current = current.Parent;
            if (current.TokenIndex == TokenEnum.Sub)
                return true;
        }
        return false;
    }
    internal bool WithinFunc()
    {
        var current = this;
        while (current.Parent != null)
        {
            current = current.Parent;
            if (current.TokenIndex == TokenEnum.Function)
                return true;
        }
        return false;
    }
    internal bool WithinCycle()
    {
        DragExpression current = this;
        while (current.Parent != null)
        {
            current = current.Parent;
            if (current.TokenIndex == TokenEnum.For || current.TokenIndex == TokenEnum.ForBasic
                || current.TokenIndex == TokenEnum.ForCount || current.TokenIndex == TokenEnum.ForRange
                || current.TokenIndex == TokenEnum.ForEach || current.TokenIndex == TokenEnum.While || current.TokenIndex == TokenEnum.DoWhile|| current.TokenIndex == TokenEnum.WhileDelay
                )
                return true;
        }
        return false;
    }

    #endregion
    public bool Break
    {
        get => Breakmark != null;
        set {
            if(value)
            {
                if(Breakmark == null && LineNumber != null)
                {
                    Breakmark = GameObject.Instantiate<GameObject>(DragManager.SrcBreakpoint,transform);
                    (Breakmark.transform as RectTransform).anchoredPosition = LineNumber.rectTransform.anchoredPosition - new Vector2(10, 8);
                }
            }
            else
            {
                if (Breakmark != null)
                {
                    GameObject.Destroy(Breakmark);
                    Breakmark = null;
                }
            }
        }
    }

#region Field
    public const string     SetupName = "þSetup";

    public bool HasInput;

    public void SetRunning()
    {
        if(LineNumber!=null)
        {
            if(!DragManager.RunningPoint.activeSelf)
                DragManager.RunningPoint.SetActive(true);
            var bound = RectTransformUtility.CalculateRelativeRectTransformBounds(DragManager.MainRect, LineNumber.rectTransform);
            DragManager.RunningEdge.anchoredPosition = new Vector2(bound.min.x, bound.max.y) - new Vector2(30, 8);
        }
    }
    public void SetNormal()
    {
        isDragSrc = false;
        canDrag = true;
    }
    public void SetSrc(long t)
    {
        TokenIndex = t;
        isDragSrc = true;
        canDrag = true;
    }

    public static DragExpression DraggedMulti;
    public Empty[] Empties;
    //0 is main         left middle right
    //Main产生 左右由Main控制
    public List<DragExpression> Slots;
    public InsertGroup InsertSlots;

    protected internal static DragExpression DeepCopy(DragExpression de)
    {
        var copy = GameObject.Instantiate(de.gameObject, de.transform.parent);
        var copyde = copy.GetComponent<DragExpression>();

        copyde.Parent = de.Parent;
        DeepGo(de, copyde);
        if (de.Parent != null)
        {
            var DeP = de.Parent;
            //正常槽
            if (DeP.Slots != null)
                for (int i = 0; i < DeP.Slots.Count; i++)
                {
                    if (DeP.Slots[i] != null && DeP.Slots[i] == de)
                    {
                        DeP.Slots[i] = copyde;
                    }
                }
            //动态槽
            if (DeP.InsertSlots != null)
                for (int i = 0; i < DeP.InsertSlots.SlotCount; i++)
                {
                    if (DeP.InsertSlots[i] != null && DeP.InsertSlots[i] == de)
                        DeP.InsertSlots.Slots[i] = copyde;
                }
        }

        copy.SetActive(true);
        return copyde;
    }

    private protected static void DeepGo(DragExpression de, DragExpression copyde)
    {
        copyde.OnCopy(de, de.gameObject.name);
        copyde.SetSelected(false);                              //复制品留在原处, 不再选中


        if (de.Slots != null)
            for (int i = 0; i < de.Slots.Count; i++)
            {
                if (de.Slots[i] != null)
                {
                    var name = de.Slots[i].name;
                    var copyChild = copyde.transform.Find(name).GetComponent<DragExpression>();
                    DeepGo(de.Slots[i], copyChild);
                    copyde.Slots[i] = copyChild;
                    copyChild.Parent = copyde;
                }
                else
                {
                    string name = string.Format("Empty{0}", i);
                    Empty copyChild = copyde.transform.Find(name).GetComponent<Empty>();
                    copyde.Empties[i] = copyChild;
                    copyde.Empties[i].defaultType = copyde.SlotType(i);
                    DragManager.AllEmpties.Add(copyde.Empties[i]);
                    copyChild.Parent = copyde;
                }
            }


        if (de.InsertSlots != null)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
            {
                if (de.InsertSlots[i] != null)
                {
                    var name = de.InsertSlots[i].name;
                    var copyChild = copyde.InsertSlots.transform.Find(name).GetComponent<DragExpression>();
                    DeepGo(de.InsertSlots[i], copyChild);
                    if (i < copyde.InsertSlots.SlotCount)
                        copyde.InsertSlots.Slots[i] = copyChild;
                    else
                        copyde.InsertSlots.Slots.Add(copyChild);
                    copyChild.Parent = copyde;
                }
            }

            for (int i = 0; i < de.InsertSlots.InsertCount; i++)
            {
                var name = de.InsertSlots.Inserts[i].name;
                var copyChild = copyde.InsertSlots.transform.Find(name).GetComponent<InsertEmpty>();
                if (i < copyde.InsertSlots.InsertCount)
                    copyde.InsertSlots.Inserts[i] = copyChild;
                else
                    copyde.InsertSlots.Inserts.Add(copyChild);
                copyChild.OnCreate(copyde.InsertSlots);
            }
        }


    }

    protected internal void OnAttach(Empty slot, DragExpression de, bool update = true)
    {
        de.transform.SetParent(transform);
        de.Parent = this;
        for (int i = 0; i < Empties.Length; i++)
            if (Empties[i] == slot)
                Slots[i] = de;


        if (update)
            Compose();
        else
            PutAway();

        slot.OnDestroy();       //前面安置完毕 destroy parent's empty. 拔出时创建新的, 拔出比插入早
    }
    public void OnDetach(DragExpression de)              //called by othersby
    {
        de.transform.SetParent(DragManager.MainField.transform);
        de.Parent = null;
        de.RefreshLine(-1);

        if (Empties != null)
            for (int i = 0; i < Empties.Length; i++)
            {
                if (de == Slots[i])
                {
                    //Create and Attach New Empty component
                    var type = SlotType(i);
                    if (type == TokenEnum.Reference)
                        Empties[i] = Instantiate(DragManager.EmptyRefSample as Empty, transform);
                    else
                        Empties[i] = Instantiate(DragManager.EmptyValueSample as Empty, transform);
                    Empties[i].transform.SetParent(transform);

                    Empties[i].name = string.Format("Empty{0}", i);
                    Empties[i].Parent = this;
                    Empties[i].defaultType = type;
                    DragManager.AllEmpties.Add(Empties[i]);

                    Slots[i] = Empties[i];
                    Compose();
                }
            }
    }

    public virtual void OnDestroy()
    {
        if(Slots!=null)
            foreach (DragExpression de in Slots)
                Destroy(de);
        DragManager.SelectedDrags.Remove(this);
        DragManager.AllDrags.Remove(this);
        Destroy(gameObject);
    }

    public virtual void OnCopy(DragExpression srcde, string srcname)
    {
        DragManager.DragID++;
        srcde.gameObject.name = string.Format("Drag{0}_{1}", DragManager.DragID, TokenName);
        ID = DragManager.DragID;
        gameObject.name = srcname;
        Content = srcde.Content;
        DragManager.AllDrags.Add(this);

        if (SlotCount>0)
        {
            Empties = new Empty[SlotCount];
            for (int i = 0; i < SlotCount; i++)
            {
                if (Slots[i].TokenIndex == TokenEnum.Empty)
                {
                    Empties[i] = Slots[i] as Empty;
                    DragManager.AllEmpties.Add(Empties[i]);
                }
            }
        }

        if (InsertSlots != null)
            InsertSlots.Copy();

        if (HasInput)
            EnableInput();
    }
    public void EnableInput(bool Enabled = true)
    {
        ContentInput = GetComponentInChildren<InputField>();
        ContentFitter = ContentInput.GetComponent<InputContentFitter>();
        ContentInput.interactable = Enabled && !isDragSrc;
        ContentInput.onValueChanged.AddListener((s) => OnValueChanging());
        ContentInput.onEndEdit.AddListener((s) => OnValueChanged());
    }

#endregion
}
