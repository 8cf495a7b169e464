/*
 * Three draggable block kinds built on DragExpression, each constructor setting its token, its
 * base token and marking it a draggable source. DragExecution numbers statement lines recursively
 * through its inserted children and records each in DragManager.AllCatalog. DragEnumeration backs
 * a Dropdown: Start fills the options and sets Content, OnLoad restores a saved value, Serial
 * writes an index, and OnValueChanged records a ChangeValue unless WithOperate is off, which Start
 * and OnLoad use to keep their own changes out of the operation stack.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using December;

/// <summary>
/// DragAbsorber 物体用来吸收其它拖拽组件
/// </summary>
public class DragAbsorber : DragExpression
{
    /// <summary>
    /// Base token DragSolver is what insert groups compare with their InsertType when this block is
    /// dropped on them.
    /// </summary>
    public DragAbsorber()
    {
        TokenIndex = TokenEnum.Reference;
        BaseTokenIndex = TokenEnum.DragSolver;
        isDragSrc = true;
        canDrag = true;
    }
}
/// <summary>
/// (Expression) 是一个可以插入至其它插槽内的拖拽组件。
/// 它可以把自身的内容释放。
/// 大部分的拖拽都是基于 (Expression) 表达式拼接出来的
/// </summary>
public class DragExecution : DragExpression
{
    public DragExecution()
    {
        TokenIndex = TokenEnum.DragExecution;
        BaseTokenIndex = TokenEnum.DragExecution;
        isDragSrc = true;
        canDrag = true;
    }

    /// <summary>
    /// Gives this statement line l and returns the next free line after its nested statements;
    /// children that are not statements use the base RefreshLine, which hands l back unchanged.
    /// Example: l = 3 with two empty statement children gives 3, 4, 5 and returns 6; a negative l
    /// passes -1 down and returns -1.
    /// </summary>
    public override int RefreshLine(int l)
    {
        myLine = l;
        if (l >= 0)
        {
            // Registers this statement under its line number in DragManager.AllCatalog.
            DragManager.AllCatalog[l] = this;
        }
        LineNumber.text = l > 0 ? l.ToString() : "";
        int nextLine = l >= 0 ? l + 1 : -1;
        if (InsertSlots != null) foreach (DragExpression d in InsertSlots.Slots)
            {
                nextLine = d.RefreshLine(nextLine);
            }
        return nextLine;
    }

}
/// <summary>
/// DragEnumeration 物体用于自定义集合类型
/// </summary>
public class DragEnumeration : DragSolver
{
    private static string[] items;
    private static List<IMemory> values;
    /// <summary>
    /// Subclasses override ItemList and ValueList to supply options and the values behind them;
    /// when ValueList is empty, Content is the selected index as a number.
    /// </summary>
    public virtual string[] ItemList { get { return items; } }
    public virtual List<IMemory> ValueList { get { return values; } }

    /// <summary>
    /// WithOperate 是否将更改操作记录入操作栈
    /// </summary>
    public bool WithOperate;

    private int Index;

    public DragEnumeration()
    {
        TokenIndex = TokenEnum.Value;
        BaseTokenIndex = TokenEnum.DragSolver;
        isDragSrc = true;
        canDrag = true;
    }


    /// <summary>
    /// 从数据集内复制选项卡
    /// </summary>
    public void Start()
    {
        // 获取下拉菜单
        Dropdown dropdownList = GetComponentInChildren<Dropdown>();
        if (dropdownList != null)
        {
            // Kept across the option rebuild and written back, so the current selection index
            // survives.
            int value = dropdownList.value;
            // 初始化选项卡
            if (ItemList != null && ItemList.Length > 0)
            {
                dropdownList.ClearOptions();
                List<Dropdown.OptionData> opList = new List<Dropdown.OptionData>();
                foreach (string i in ItemList)
                {
                    opList.Add(new Dropdown.OptionData(i));
                }
                dropdownList.AddOptions(opList);
            }
            // Changes made while WithOperate is false are not pushed onto the operation stack.
            WithOperate = false;
            dropdownList.value = value;
            if (ValueList != null && ValueList.Count > 0)
            {
                Content = ValueList[value];
            }
            else
            {
                Content = Number64.One * value;
            }

            WithOperate = true;
        }
    }


    /// <summary>
    /// 用于重载事件
    /// </summary>
    /// <param name="v"></param>
    public override void OnLoad(IMemory v)
    {
        // 下拉菜单
        WithOperate = false;
        Index = (int)v.AsNumber;
        Dropdown dropdownList = gameObject.GetComponentInChildren<Dropdown>();
        // A saved index outside the options falls back to 0, e.g. 7 with three options.
        if (Index < 0 || Index >= dropdownList.options.Count)
        {
            Index = 0;
        }
        if (ValueList != null && ValueList.Count > 0)
        {
            dropdownList.value = Index;
            Content = ValueList[Index];
        }
        else
        {
            // Without a value list the saved value is kept as is and the dropdown follows its
            // number.
            Content = v;
            dropdownList.value = (int)Content.AsNumber;
        }
        WithOperate = true;
    }

    public override string Serial()
    {
        Number64 value;
        if (ValueList != null && ValueList.Count > 0)
        {
            // Saves the position of Content in ValueList rather than the value, so OnLoad gets an
            // index back; a value missing from the list gives -1, which OnLoad turns into 0.
            value = ValueList.IndexOf(Content);
        }
        else
        {
            value = Content.AsNumber;
        }
        return string.Format("t:{0} x:{1} y:{2} d:{3} v:{4}",
                                TokenName.ToString(),
                                Shape.position.x,
                                Shape.position.y,
                                gameObject.name,
                                value.Serialize()
                            );
    }
    /// <summary>
    /// 重载基类方法，在 UI 更改之前反馈更改变量，并提供记录至操作栈
    /// </summary>
    public override void OnValueChanged()
    {
        // Captured before the update so the ChangeValue record holds both the old and the new
        // value.
        IMemory oldValue = Content;
        Dropdown dropdownList = gameObject.GetComponentInChildren<Dropdown>();
        if (ValueList != null && ValueList.Count > 0)
        {
            Content = ValueList[dropdownList.value];
        }
        else
        {
            Content = Number64.One * dropdownList.value;
        }
        if (WithOperate)
        {
            Operate.Do(new ChangeValue(this, oldValue, Content));
        }
    }
}
