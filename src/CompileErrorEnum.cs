    /// <summary>
    /// Compile error codes with explicit int values, grouped with gaps between them. The groups
    /// cover an empty slot, undeclared names, clashes between two kinds of name, misplaced control
    /// statements, an unreachable goto, and statements that lack a required context.
    /// </summary>
    public enum CompileErrorEnum : int
    {
    EmptySlot = 1,
    Undeclared_Sub = 4,
    Undeclared_Stop = 5,
    Namesake_Stop_Stop = 8,
    Namesake_Sub_Sub = 9,
    Namesake_Stop_Ref = 10,
    Namesake_Stop_LocalRef = 11,
    Namesake_Stop_Sub = 12,
    Namesake_Ref_LocalRef = 13,
    Namesake_Ref_Sub = 14,
    Namesake_LocalRef_Sub = 15,
    Unexpected_Break = 24,
    Unexpected_Continue = 25,
    Unexpected_Exitsub = 26,
    Unexpected_Return = 27,
    Unreachable_Goto = 32,
    Let_Requires_Ref = 40,
    ElseIf_Requires_If_ElseIf = 41,
    Else_Requires_If_ElseIf = 42,
    For_Requires_Ref = 43,
    Action_Requires_Sub = 44,
    Func_Requires_Function = 45,
    Local_Network_Address_NotReady = 46,
    Param_Requires_RegularLocalRef = 47,
    Express_Error = 48
    };
