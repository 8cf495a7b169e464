/*
 * Parses one serialized block record, an array of words each starting with a key such as t:, x:,
 * y:, d:, v:, f: or m:, into position, object name, token index, value, fold flag and multi name.
 * These keys match the ones the Serial methods write. Words with other prefixes are ignored, and a
 * later word with the same key overwrites an earlier one.
 */
using December;

/// <summary>
/// DragText 是从序列化文本中读回的单个拖拽组件的描述
/// </summary>
public struct DragText
{
    public float X;
    public float Y;
    public string DragName;
    public IMemory Data;
    public bool Folded;
    public string MultiName;
    public long Index;

    /// <summary>
    /// Every field starts at a default so missing keys leave it: position 0,0, value MEmpty, token
    /// Value, not folded.
    /// </summary>
    public DragText(string[] words)
    {
        X = 0f;
        Y = 0f;
        DragName = "Drag3";
        Data = new MEmpty();
        Folded = false;
        MultiName = "";
        Index = TokenEnum.Value;
        foreach (string word in words)
        {
            if (word.StartsWith("t:"))
            {
                string token = word.Substring(2);
                if (DragManager.AllDragTokens.ContainsKey(token))
                {
                    Index = DragManager.AllDragTokens[token];
                }
                else
                {
                    // Unknown token names fall back to index 1.
                    Index = 1;
                }
            }
            else if (word.StartsWith("x:"))
            {
                X = float.Parse(word.Substring(2));
            }
            else if (word.StartsWith("y:"))
            {
                Y = float.Parse(word.Substring(2));
            }
            else if (word.StartsWith("d:"))
            {
                DragName = word.Substring(2);
            }
            else if (word.StartsWith("v:"))
            {
                // 值的格式为 v:(类型)内容
                if (word[2] != '(' || word[4] != ')')
                {
                    // Values must read v:(x)content with a one-letter type; any other form is
                    // skipped and keeps the previous value.
                    continue;
                }
                // e.g. v:(n)12 gives type n and content 12.
                string content = word.Substring(5);
                switch (word[3])
                {
                    case 'o':
                        // Type o stores null; an unknown type letter leaves Data unchanged.
                        Data = null;
                        break;
                    case 'n':
                        Data = Number64.Deserialize(content);
                        break;
                    case 's':
                        Data = MString.Deserialize(content);
                        break;
                    case 'c':
                        Data = MColor.Deserialize(content);
                        break;
                }
            }
            else if (word.StartsWith("f:"))
            {
                // Any f: word marks the block folded, whatever follows it.
                Folded = true;
            }
            else if (word.StartsWith("m:"))
            {
                MultiName = word.Substring(2);
            }
        }
    }
}
