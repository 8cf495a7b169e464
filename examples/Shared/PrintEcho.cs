using System;
using UnityEngine.UI;

/// <summary>What the print area (a Text) gained since the last look, for a start to echo on the console.</summary>
public class PrintEcho
{
    readonly Text print;
    string shown = "";

    public PrintEcho(Text print) { this.print = print; }

    /// <summary>
    /// The new part of the text ("" when none). The print area drops its first lines when it is full and empties on Cls:
    /// the new part is what follows the longest end of the old text that the new one starts with.
    /// </summary>
    public string Added()
    {
        var text = print.text ?? "";
        if (text == shown) return "";
        var k = 0;
        while (!text.StartsWith(shown.Substring(k), StringComparison.Ordinal)) k++;
        var added = text.Substring(shown.Length - k);
        shown = text;
        return added;
    }
}
