using System;
using System.Collections.Generic;

namespace GalmeTro.Shared;

public static class Bicim
{
    /// <summary>Id'yi insan okusun diye üçlü üçlü böler.</summary>
    public static string Id(string id)
    {
        if (string.IsNullOrEmpty(id)) return "—";
        var gruplar = new List<string>();
        // Groups of three, last may be shorter: "abcdefgh" becomes "abc def gh".
        for (int i = 0; i < id.Length; i += 3) gruplar.Add(id.Substring(i, Math.Min(3, id.Length - i)));
        return string.Join(' ', gruplar);
    }
}
