// An example plugin: its public void methods become opcodes, bound by number in Plugin.txt.
using December;

namespace ExamplePlugin
{
    public class Doubler : InteropBase
    {
        /// <summary>(n) → 2n</summary>
        public void Twice()
        {
            Access.Push(Access.ReadValue(Access.Pop()).AsNumber * 2);
        }
    }
}
