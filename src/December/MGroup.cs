using System.Collections.Generic;
using System.Linq;

namespace December
{
    /// <summary>A list value. Reading an index outside the list gives MEmpty; negative indices count from the end.</summary>
    public class MGroup : IMemory
    {
        public List<IMemory> MTL { get; set; }
        public MGroup() { MTL = new List<IMemory>(); }
        public MGroup(params IMemory[] items) { MTL = new List<IMemory>(items); }
        public MGroup(IEnumerable<IMemory> items) { MTL = new List<IMemory>(items); }

        public int Count => MTL.Count;
        public IMemory this[int index]
        {
            get
            {
                if (index < 0) index += MTL.Count;
                return index >= 0 && index < MTL.Count ? MTL[index] : new MEmpty();
            }
            set
            {
                // Writing past the end grows the list with MEmpty.
                if (index < 0) index += MTL.Count;
                while (index >= MTL.Count) MTL.Add(new MEmpty());
                MTL[index] = value;
            }
        }
        // Missing items read as 0.
        public Vector2N64 AsV2 => new Vector2N64(this[0].AsNumber, this[1].AsNumber);
        public Vector3N64 AsV3 => new Vector3N64(this[0].AsNumber, this[1].AsNumber, this[2].AsNumber);

        public Number64 AsNumber => Number64.Zero;
        /// <summary>The items' texts joined with commas, the form NGroupParse reads.</summary>
        public string AsString => string.Join(",", MTL.Select(m => m.AsString));
        public MGroup AsGroup => this;
        public bool AsBoolean => MTL.Count > 0;
        public IMemory Clone() => new MGroup(MTL.Select(m => m.Clone()));
        public string Serialize() => "(e)";
        public override string ToString() => "[" + string.Join(",", MTL) + "]";
    }

    /// <summary>A reference resolves nothing by itself: its As… answers are neutral.</summary>
    public abstract class MReferenceBase : IMemory
    {
        public Number64 AsNumber => Number64.Zero;
        public string AsString => "";
        public MGroup AsGroup => new MGroup();
        public bool AsBoolean => false;
        public IMemory Clone() => this;
        public string Serialize() => "(e)";
    }

    /// <summary>Item Index of the group Parent (a value or a reference), read and written through DecemberAccess.</summary>
    public class MGroupItem : MReferenceBase
    {
        public IMemory Parent { get; }
        public int Index { get; }
        public MGroupItem(IMemory parent, int index) { Parent = parent; Index = index; }
        public override string ToString() => Parent + "[" + Index + "]";
    }

    /// <summary>Slot Address of the global memory.</summary>
    public class MReference : MReferenceBase
    {
        public int Address { get; }
        public MReference(int address) { Address = address; }
        public override string ToString() => "&" + Address;
    }

    /// <summary>Slot Address of the current frame's locals.</summary>
    public class MLocalReference : MReferenceBase
    {
        public int Address { get; }
        public MLocalReference(int address) { Address = address; }
        public override string ToString() => "&L" + Address;
    }
}
