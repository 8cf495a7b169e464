using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using December;

/// <summary>
/// Writes test programs in the layout Interpreter.OpenRpnFile reads, from a small assembly text:
/// a handler name (numbered by Resources/sets/instructset.txt), `#1.5` a Number64 value word, `"text"` the word count and
/// words of StringValue, `@L` the relative operand that makes Goto/If/PushPos land on label L, `&amp;L` the word index of L,
/// a plain integer a raw word, `L:` a label, `sub:name` (also `function:name`) an entry named name at the next word.
/// `;` starts a comment.
/// </summary>
static class Asm
{
    static Dictionary<string, long> codes;

    public static Dictionary<string, long> Codes => codes ?? (codes = File.ReadAllText(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "Resources", "sets", "instructset.txt"))
        .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('|'))
        .ToDictionary(f => f[1], f => long.Parse(f[0])));

    static IEnumerable<string> Tokens(string src)
    {
        foreach (var raw in src.Split('\n'))
        {
            var line = raw.Trim();
            for (int i = 0; i < line.Length;)
            {
                if (char.IsWhiteSpace(line[i])) { i++; continue; }
                if (line[i] == ';') break;
                int j = i + 1;
                if (line[i] == '"') { while (line[j] != '"') j++; j++; }
                else while (j < line.Length && !char.IsWhiteSpace(line[j])) j++;
                yield return line.Substring(i, j - i);
                i = j;
            }
        }
    }

    public static List<long> Words(string src, out List<KeyValuePair<string, int>> entries)
    {
        var words = new List<long>();
        var labels = new Dictionary<string, int>();
        var fixups = new List<(int at, string label, bool relative)>();
        entries = new List<KeyValuePair<string, int>>();
        foreach (var t in Tokens(src))
        {
            if (t.StartsWith("sub:") || t.StartsWith("function:"))
                entries.Add(new KeyValuePair<string, int>(t.Substring(t.IndexOf(':') + 1), words.Count));
            else if (t.EndsWith(":")) labels[t.TrimEnd(':')] = words.Count;
            else if (t[0] == '#') words.Add(Number64.Parse(t.Substring(1)).InternalData);
            else if (t[0] == '"')
            {
                var enc = Number64.EncodeUnicode(t.Substring(1, t.Length - 2));
                words.Add(enc.Length);
                words.AddRange(enc.Select(n => n.InternalData));
            }
            else if (t[0] == '@' || t[0] == '&') { fixups.Add((words.Count, t.Substring(1), t[0] == '@')); words.Add(0); }
            else if (long.TryParse(t, out var raw)) words.Add(raw);
            else words.Add(Codes[t]);
        }
        foreach (var (at, label, relative) in fixups)
            words[at] = relative ? labels[label] - at - 1 : labels[label];
        return words;
    }

    /// <summary>The program file's text: word count, `i:word` lines, entry count, name and index pairs.</summary>
    public static string Text(string src)
    {
        var words = Words(src, out var entries);
        var sb = new StringBuilder();
        sb.Append(words.Count).Append("\r\n");
        for (int i = 0; i < words.Count; i++) sb.Append(i).Append(':').Append(words[i]).Append("\r\n");
        sb.Append(entries.Count).Append("\r\n");
        foreach (var e in entries) sb.Append(e.Key).Append("\r\n").Append(e.Value).Append("\r\n");
        return sb.ToString();
    }

    /// <summary>Writes the program as UTF-16 (what OpenRpnFile reads) and returns its path.</summary>
    public static string Write(string path, string src)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, Text(src), Encoding.Unicode);
        return path;
    }
}
