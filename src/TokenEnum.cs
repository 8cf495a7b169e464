/*
 * Numeric codes for every block kind, held as long constants rather than an enum and grouped in
 * numbered blocks with unused gaps between them. A second set of names gives other spellings for
 * many of these codes, and six more names add codes of their own from 224 to 229. IsParamed
 * classifies codes by where they fall in these ranges.
 */
using System;
using UnityEngine;
using December;

/// <summary>
/// 积木种类的enum方式表示
/// </summary>
public static class TokenEnum
{
  /// <summary>
  /// Codes 0 to 3 are the generic kinds; 2 is also the base kind that DragSolver and Palette set.
  /// </summary>
  public const long Empty = 0;
  public const long DragExpression = 1;
  public const long DragSolver = 2;
  public const long DragExecution = 3;
  /// <summary>
  /// Every code from Value (4) through GotoStopboard (17) except Resolve passes IsParamed, so
  /// inserting a new code in this range changes that test.
  /// </summary>
  public const long Value = 4;
  public const long StringValue = 5;
  public const long Reference = 6;
  public const long LocalReference = 7;
  public const long Resolve = 8;
  public const long Group = 9;
  public const long PushPos = 10;
  public const long PopGoto = 11;
  public const long PopReturn = 12;
  public const long Apply = 13;
  public const long Alloc = 14;
  public const long If = 15;
  public const long Goto = 16;
  public const long GotoStopboard = 17;

  /// <summary>
  /// Codes 18 to 30 follow; 31 is unused.
  /// </summary>
  public const long Delay = 18;
  public const long End = 19;
  public const long Print = 20;
  public const long Input = 21;
  public const long Cls = 22;
  public const long GroupItem = 23;
  public const long GroupAdd = 24;
  public const long GroupRemoveAt = 25;
  public const long GroupAddRange = 26;
  public const long GroupInsert = 27;
  public const long GroupCount = 28;
  public const long Let = 29;
  public const long Rem = 30;

  /// <summary>
  /// The subroutine and function names run from 32 to 40.
  /// </summary>
  public const long Subs = 32;
  public const long Setup = 33;
  public const long Sub = 34;
  public const long CallSub = 35;
  public const long ExitSub = 36;
  public const long Function = 37;
  public const long CallFunction = 38;
  public const long Return = 39;
  public const long CallSubAsync = 40;

  /// <summary>
  /// Codes 41 to 44 follow; 45 is unused.
  /// </summary>
  public const long Jump = 41;
  public const long GroupRemoveRange = 42;
  public const long CalcExpress = 43;
  public const long PrintLine = 44;

  /// <summary>
  /// Three tuple codes; the alias TupleMore equals the last of them, Tuple4.
  /// </summary>
  public const long Tuple2 = 46;
  public const long Tuple3 = 47;
  public const long Tuple4 = 48;

  /// <summary>
  /// Codes 49 to 58 follow. 59 and 61 are unused, and Stopboard at 60 is the one code outside 1 to
  /// 17 that IsParamed accepts.
  /// </summary>
  public const long ElseIf = 49;
  public const long Else = 50;
  public const long For = 51;
  public const long ForCount = 52;
  public const long ForBasic = 53;
  public const long ForRange = 54;
  public const long While = 55;
  public const long DoWhile = 56;
  public const long Break = 57;
  public const long Continue = 58;

  public const long Stopboard = 60;
  public const long ForEach = 62;

  public const long WhileDelay = 63;

  /// <summary>
  /// Group starts fall on multiples of 16 (64, 80, 96, 112, 128, 160, 176, 192, 208 and 240),
  /// leaving the rest of each block free.
  /// </summary>
  public const long Equal = 64;
  public const long Less = 65;
  public const long Greater = 66;
  public const long LessEqual = 67;
  public const long GreaterEqual = 68;
  public const long NotEqual = 69;
  public const long And = 70;
  public const long Or = 71;
  public const long Not = 72;
  public const long Xor = 73;

  public const long Add = 80;
  public const long Minus = 81;
  public const long Multiply = 82;
  public const long Devide = 83;
  public const long Square = 84;
  public const long SquareRoot = 85;
  public const long Negate = 86;
  public const long DevideInt = 87;
  public const long Modulus = 88;
  public const long Power = 89;
  public const long Log = 90;
  
  public const long Floor = 96;
  public const long Ceiling = 97;
  public const long Round = 98;
  public const long Random = 99;
  public const long Absolute = 100;
  public const long Sine = 101;
  public const long Cosine = 102;
  public const long Tangent = 103;
  public const long ArcSine = 104;
  public const long ArcCosine = 105;
  public const long ArcTangent2 = 106;

  public const long MinN = 112;
  public const long MaxN = 113;
  public const long Clamp = 114;
  public const long Sum = 115;
  public const long Average = 116;
  public const long IndexOf = 117;
  public const long CountOf = 118;
  public const long SortUp = 119;
  public const long SortDown = 120;
  public const long Shuffle = 121;

  public const long Val = 128;
  public const long Str = 129;
  public const long StrAdd = 130;
  public const long StrEqual = 131;
  public const long StrNotEqual = 132;
  public const long StrLen = 133;
  public const long StrChar = 134;
  public const long StrAsc = 135;
  public const long StrSub = 136;
  public const long StrLeft = 137;
  public const long StrRight = 138;
  public const long ToLower = 139;
  public const long ToUpper = 140;
  public const long StrContains = 141;
  public const long StrFind = 142;
  public const long StrFindLast = 143;
  public const long StrReplace = 144;
  public const long StrSplit = 145;
  public const long IsUpper = 146;
  public const long IsLower = 147;
  public const long IsAlpha = 148;
  public const long IsDigit = 149;
  public const long IsChinese = 150;
  public const long StrJoin = 151;

  /// <summary>
  /// The file codes continue the string block at 152 and 153.
  /// </summary>
  public const long ReadFile = 152;
  public const long WriteFile = 153;


  /// <summary>
  /// Two-vector codes run 160 to 174, three-vector codes 176 to 189 and matrix codes 192 to 196.
  /// </summary>
  public const long V2Add = 160;
  public const long V2Minus = 161;
  public const long V2MultiplyN = 162;
  public const long V2DevideN = 163;
  public const long V2Negate = 164;
  public const long V2Length = 165;
  public const long V2Normalize = 166;
  public const long V2Cross = 167;
  public const long V2MultiplyI = 168;
  public const long V2Rotate = 169;
  public const long V2Dot = 170;
  public const long V2Equal = 171;
  public const long V2NotEqual = 172;
  public const long V2X = 173;
  public const long V2Y = 174;

  public const long V3Add = 176;
  public const long V3Minus = 177;
  public const long V3MultiplyN = 178;
  public const long V3DevideN = 179;
  public const long V3Negate = 180;
  public const long V3Length = 181;
  public const long V3Normalize = 182;
  public const long V3Cross = 183;
  public const long V3Dot = 184;
  public const long V3Equal = 185;
  public const long V3NotEqual = 186;
  public const long V3X = 187;
  public const long V3Y = 188;
  public const long V3Z = 189;

  public const long MxTranslation = 192;
  public const long MxRotation = 193;
  public const long MxScaling = 194;
  public const long MxCrossV3 = 195;
  public const long MxCross = 196;


  /// <summary>
  /// Codes 208 to 218 follow; 217 is unused.
  /// </summary>
  public const long Year = 208;
  public const long Month = 209;
  public const long Day = 210;
  public const long Hour = 211;
  public const long Minute = 212;
  public const long Second = 213;
  public const long MilliSecond = 214;
  public const long TimeSinceStart = 215;
  public const long Shell = 216;
  public const long LocalNetworkAddress = 218;

  /// <summary>
  /// 240 and 241 are the highest codes.
  /// </summary>
  public const long Multi = 240;
  public const long MultiSub = 241;

  // Names Compiler.cs uses: block kinds and opcodes equal to the kinds above; the last six have no counterpart.
  public const long Header = Empty;
  public const long BaseData = DragExpression;
  public const long PureData = DragSolver;
  /// <summary>
  /// Aliases share values with the kinds above, so a switch cannot list two names with the same
  /// value, such as Number and PushN, as separate cases; the compiler rejects that as a duplicate
  /// label.
  /// </summary>
  public const long PushN = Value;
  public const long Number = Value;
  public const long PushS = StringValue;
  public const long String = StringValue;
  public const long PushR = Reference;
  public const long PushU = LocalReference;
  public const long RefLocal = LocalReference;
  public const long RetResult = Resolve;
  public const long MakeG = Group;
  public const long Local = PushPos;
  public const long EndSub = PopGoto;
  public const long EndFunction = PopReturn;
  public const long Base = Apply;
  public const long Ref = Alloc;
  public const long JumpUnless = If;
  public const long GotoStopBoard = GotoStopboard;
  /// <summary>
  /// Redirect and GotoStopBoard both equal 17.
  /// </summary>
  public const long Redirect = GotoStopboard;
  public const long EndSetup = End;
  public const long Index = GroupItem;
  public const long PushRet = GroupAdd;
  public const long CountG = GroupCount;
  public const long Assign = Let;
  public const long CallFunc = CallFunction;
  public const long ReturnValue = Return;
  public const long Async = CallSubAsync;
  public const long T2 = Tuple2;
  public const long T3 = Tuple3;
  public const long TupleMore = Tuple4;
  public const long StopBoard = Stopboard;
  public const long LessEq = LessEqual;
  public const long Plus = Add;
  public const long AddressLocal = LocalNetworkAddress;
  /// <summary>
  /// Codes 224 to 229 lie in the free block between 218 and 240, so they collide with no kind
  /// above.
  /// </summary>
  public const long Any = 224;
  public const long AnyItem = 225;
  public const long ArgTuple2 = 226;
  public const long ArgTuple3 = 227;
  public const long ArgTupleMore = 228;
  public const long PushG = 229;

  /// <summary>
  /// True for the kinds followed by one operand word: 1 to 17 except Resolve (8), and Stopboard (60).
  /// </summary>
  public static bool IsParamed(long tk)
  {
    // && binds tighter than ||, so this reads as (1 to 17 and not 8) or 60; e.g. 4 gives true, 8
    // false, 18 false, 60 true and 0 false. Aliases such as PushN or Ref pass because they equal
    // codes in that range.
    return tk >= DragExpression && tk <= GotoStopboard && tk != Resolve || tk == Stopboard;
  }
}
