    /// <summary>
    /// 符号类型。要注意运算符的优先顺序及结合性。如果是右结合的则符号代号较小，左结合较大。
    /// </summary>
    public enum Symbol
    {
    /// <summary>
    /// 错误的类型
    /// </summary>
    Empty = 0,
    /// <summary>
    /// 数值
    /// </summary>
    Value,
    /// <summary>
    /// 文本
    /// </summary>
    Text,
    /// <summary>
    /// 局部引用
    /// </summary>
    LocalReference,
    /// <summary>
    /// 全局应用
    /// </summary>
    GlobalReference,
    /// <summary>
    /// 引用
    /// </summary>
    Reference,
    /// <summary>
    /// 组
    /// </summary>
    Group,
    /// <summary>
    /// 组项目
    /// </summary>
    GroupItem,
    Color,
    /// <summary>
    /// 左括号
    /// </summary>
    LeftPth = 0x10,
    /// <summary>
    /// 右括号
    /// </summary>
    RightPth,
    /// <summary>
    /// 左大括号
    /// </summary>
    LeftBrc,
    /// <summary>
    /// 右大括号
    /// </summary>
    RightBrc,
    /// <summary>
    /// 逗号
    /// </summary>
    Comma,
    /// <summary>
    /// 左中括号
    /// </summary>
    LeftBrkt,
    /// <summary>
    /// 右中括号
    /// </summary>
    RightBrkt,
    /// <summary>
    /// 乘方
    /// </summary>
    Power = 0x20,
    /// <summary>
    /// 乘
    /// </summary>
    Multiply,
    /// <summary>
    /// ./
    /// </summary>
    Devide,
    /// <summary>
    /// %
    /// </summary>
    Modulus,
    /// <summary>
    /// 加
    /// </summary>
    Add,
    /// <summary>
    /// 减
    /// </summary>
    Minus,
    /// <summary>
    /// 一元取负
    /// </summary>
    Negate,
    /// <summary>
    /// 文字拼接
    /// </summary>
    Concat,
    /// <summary>
    /// 整数除
    /// </summary>
    DevideInt,
    /// <summary>
    /// 小于
    /// </summary>
    Less = 0x30,
    /// <summary>
    /// 大于
    /// </summary>
    Greater,
    /// <summary>
    /// 小于等于
    /// </summary>
    LessEqual,
    /// <summary>
    /// 大于等于
    /// </summary>
    GreaterEqual,
    /// <summary>
    /// 等于
    /// </summary>
    Equal,
    /// <summary>
    /// 不等于
    /// </summary>
    NotEqual,
    /// <summary>
    /// V2相加
    /// </summary>
    AddV2 = 0x40,
    /// <summary>
    /// V2相减
    /// </summary>
    MinusV2,
    /// <summary>
    /// V2与数值相乘
    /// </summary>
    MultiplyNV2,
    /// <summary>
    /// V2与数值相除
    /// </summary>
    DevideNV2,
    /// <summary>
    /// V2叉乘
    /// </summary>
    CrossV2,
    /// <summary>
    /// V2点乘
    /// </summary>
    DotV2,
    /// <summary>
    /// 数值与V2相乘
    /// </summary>
    MultiplyIV2,
    /// <summary>
    /// V2长度
    /// </summary>
    LengthV2,
    /// <summary>
    /// V2单位化
    /// </summary>
    NormalizeV2,
    /// <summary>
    /// V2相反数
    /// </summary>
    NegateV2,
    /// <summary>
    /// V3相加
    /// </summary>
    AddV3 = 0x50,
    /// <summary>
    /// V3相减
    /// </summary>
    MinusV3,
    /// <summary>
    /// V3与数值相乘
    /// </summary>
    MultiplyNV3,
    /// <summary>
    /// V3与数值相除
    /// </summary>
    DevideNV3,
    /// <summary>
    /// V3叉乘
    /// </summary>
    CrossV3,
    /// <summary>
    /// V3点乘
    /// </summary>
    DotV3,
    /// <summary>
    /// V3长度
    /// </summary>
    LengthV3,
    /// <summary>
    /// V3单位化
    /// </summary>
    NormalizeV3,
    /// <summary>
    /// V3相反数
    /// </summary>
    NegateV3,
    /// <summary>
    /// 参数
    /// </summary>
    Term = 0x80
    };
