/// <summary>
/// Single-bit values, so several can be OR-combined in one byte.
/// </summary>
public enum SubEnum : byte { Empty = 0, Sub = 1, Func = 2, CallWithoutSub = 4, Have2SameSub = 8 }
