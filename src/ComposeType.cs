/// <summary>
/// Byte-sized content kinds; 0–4 run implicitly, then 7 and 8.
/// </summary>
public enum ComposeType : byte { Text, Reference, Value, Input, Inserts, LineNumber = 7, IndexNumber = 8 }
