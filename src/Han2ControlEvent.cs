/*
 * Connects Unity EventSystem pointer events on this GameObject to scripts run by the shared
 * interpreter held in DragManager.myInterpreter. Each Add...Event method registers an EventTrigger
 * entry. When that event fires, its handler builds a key from ControlName and the event kind. If
 * the key is not already in TriggeredEvents, the handler queues a CallThreadInfo in TaskIndices
 * and records the key. EventSubIndex must hold the script index for every registered pointer type
 * before that event fires, or the dictionary lookup throws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Han2ControlEvent : MonoBehaviour
{
    public string ControlName;  //自定义的可操作控件的名称
    public EventTrigger ControlEvents;  //控件响应事件的类型
    /// <summary>
    /// Nothing here creates this dictionary, so it must be assigned and filled before any handler
    /// runs.
    /// </summary>
    public Dictionary<EventTriggerType, int> EventSubIndex;  //控件响应事件的类型所对应的脚本索引

    /// <summary>
    /// 添加事件
    /// </summary>
    /// <param name="eventTriggerType">响应事件的类型</param>
    /// <param name="Method">函数</param>
    public void AddTriggersListener(EventTriggerType eventTriggerType, OnEventHandler Method)
    {
        // Reuses the existing EventTrigger, so repeated calls append to one shared trigger list.
        EventTrigger control = GetComponent<EventTrigger>();
        if (control == null)
        {
            control = gameObject.AddComponent<EventTrigger>();
        }
        // Guards against a null trigger list before adding to it.
        if (control.triggers == null)
        {
            control.triggers = new List<EventTrigger.Entry>();
        }
        //执行该对象的该事件类型的处理方法  
        UnityEngine.Events.UnityAction<BaseEventData> action = new UnityEngine.Events.UnityAction<BaseEventData>(Method);
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventTriggerType;
        entry.callback.AddListener(action);
        // Registering the same type twice adds two entries, but the TriggeredEvents check in the
        // handler queues only one task per key.
        control.triggers.Add(entry);
    }


    /// <summary>
    /// 处理控件MouseDown事件
    /// </summary>
    public void AddMouseDownEvent()
    {
        AddTriggersListener(EventTriggerType.PointerDown, OnControlMouseDown);
    }
    /// <summary>
    /// 处理控件MouseUp事件
    /// </summary>
    public void AddMouseUpEvent()
    {
        AddTriggersListener(EventTriggerType.PointerUp, OnControlMouseUp);
    }
    /// <summary>
    /// 处理控件MouseEnter事件
    /// </summary>
    public void AddMouseEnterEvent()
    {
        AddTriggersListener(EventTriggerType.PointerEnter, OnControlMouseEnter);
    }
    /// <summary>
    /// 处理控件MouseExit事件
    /// </summary>
    public void AddMouseExitEvent()
    {
        AddTriggersListener(EventTriggerType.PointerExit, OnControlMouseExit);
    }

    /// <summary>
    /// 控件按下时
    /// </summary>
    /// <param name="pd">UnityEngine.EventSystems.BaseEventData  pointer event data</param>
    public void OnControlMouseDown(BaseEventData pd)
    {
        // For ControlName "Btn", the key is "Btn", then the separator character, then "MouseDown".
        // Other controls with the same name share this key.
        string eventName = ControlName + "ú" + "MouseDown";
        // The key stays in TriggeredEvents until removed elsewhere, and while it is there, repeat
        // presses queue nothing.
        if (!DragManager.myInterpreter.TriggeredEvents.ContainsKey(eventName))
        {
            // The task holds Time.fixedTime, the script index for this pointer type, two null
            // arguments and the event key.
            DragManager.myInterpreter.TaskIndices.Add(new CallThreadInfo(Time.fixedTime, EventSubIndex[EventTriggerType.PointerDown], null, null,eventName));
            DragManager.myInterpreter.TriggeredEvents.Add(eventName, EventSubIndex[EventTriggerType.PointerDown]);
        }
    }

    /// <summary>
    /// 控件被释放时
    /// </summary>
    /// <param name="pd">UnityEngine.EventSystems.BaseEventData  pointer event data</param>
    public void OnControlMouseUp(BaseEventData pd)
    {
        // Same scheme as MouseDown, with its own key and the PointerUp script index.
        string eventName = ControlName + "ú" + "MouseUp";
        if (!DragManager.myInterpreter.TriggeredEvents.ContainsKey(eventName))
        {
            DragManager.myInterpreter.TaskIndices.Add(new CallThreadInfo(Time.fixedTime, EventSubIndex[EventTriggerType.PointerUp], null, null, eventName));
            DragManager.myInterpreter.TriggeredEvents.Add(eventName, EventSubIndex[EventTriggerType.PointerUp]);
        }
    }

    /// <summary>
    /// 鼠标进入控件范围内
    /// </summary>
    /// <param name="pd">UnityEngine.EventSystems.BaseEventData  pointer event data</param>
    public void OnControlMouseEnter(BaseEventData pd)
    {
        // Same scheme, keyed on MouseEnter and using the PointerEnter script index.
        string eventName = ControlName + "ú" + "MouseEnter";
        if (!DragManager.myInterpreter.TriggeredEvents.ContainsKey(eventName))
        {
            DragManager.myInterpreter.TaskIndices.Add(new CallThreadInfo(Time.fixedTime, EventSubIndex[EventTriggerType.PointerEnter], null, null, eventName));
            DragManager.myInterpreter.TriggeredEvents.Add(eventName, EventSubIndex[EventTriggerType.PointerEnter]);
        }
    }

    /// <summary>
    /// 鼠标离开控件范围
    /// </summary>
    /// <param name="pd">UnityEngine.EventSystems.BaseEventData  pointer event data</param>
    public void OnControlMouseExit(BaseEventData pd)
    {
        // Same scheme, keyed on MouseExit and using the PointerExit script index.
        string eventName = ControlName + "ú" + "MouseExit";
        if (!DragManager.myInterpreter.TriggeredEvents.ContainsKey(eventName))
        {
            DragManager.myInterpreter.TaskIndices.Add(new CallThreadInfo(Time.fixedTime, EventSubIndex[EventTriggerType.PointerExit], null, null, eventName));
            DragManager.myInterpreter.TriggeredEvents.Add(eventName, EventSubIndex[EventTriggerType.PointerExit]);
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// This signature matches UnityAction&lt;BaseEventData&gt;, so the handlers can be wrapped into
    /// EventTrigger callbacks.
    /// </summary>
    public delegate void OnEventHandler(BaseEventData pd);
}
