namespace December
{
    /// <summary>What a running program offers plug-ins: its value stack and its memory (the Interpreter implements it).</summary>
    public abstract class DecemberAccess
    {
        public abstract IMemory Pop();
        public abstract void Push(IMemory p);
        /// <summary>The writable target a value denotes (references unchanged, a group item by item).</summary>
        public abstract IMemory ReadReference(IMemory target);
        /// <summary>The value a reference, group item or group resolves to.</summary>
        public abstract IMemory ReadValue(IMemory target);
        public abstract void Write(IMemory target, IMemory value);
        public abstract string WorkPath();
        public abstract void PrintDebug(string message);
    }

    /// <summary>Base of plug-in classes; their public void M() methods become opcodes and reach the program through Access.</summary>
    public class InteropBase
    {
        public DecemberAccess Access { get; set; }
    }
}
