using System;
using System.Collections.Generic;

namespace GalmeTro.Shared;

public static class Bicim
{
    /// <summary>Id'yi insan okusun diye üçlü üçlü böler.</summary>
    public static string Id(string e)
    {
        if (string.IsNullOrEmpty(e)) return "—";
        var p = new List<string>();
        // Groups of three, last may be shorter: "abcdefgh" becomes "abc def gh".
        for (int i = 0; i < e.Length; i += 3) p.Add(e.Substring(i, Math.Min(3, e.Length - i)));
        return string.Join(' ', p);
    }
}
