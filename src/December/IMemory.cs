namespace December
{
    /// <summary>A script value. Every kind answers all four As… members without throwing.</summary>
    public interface IMemory
    {
        Number64 AsNumber { get; }
        string AsString { get; }
        MGroup AsGroup { get; }
        bool AsBoolean { get; }
        IMemory Clone();
        /// <summary>The "(k)payload" word (no spaces) that DragText reads back after "v:".</summary>
        string Serialize();
    }
}
