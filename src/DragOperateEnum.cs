/// <summary>
/// Drag operations, each a single bit so values can be OR-combined.
/// </summary>
public enum DragOperateEnum : short { Create = 0x01, Free = 0x02, Slot = 0x04, Insert = 0x08, Delete = 0x10, Multi = 0x20, Clip = 0x40, FreeMulti = 0x80 }
