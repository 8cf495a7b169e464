/// <summary>
/// Kind of DragManager.MsgBox: OK shows an information box, Question a yes/no box (Yes returns 6).
/// </summary>
public enum MsgBoxIcon { OK, Question }
