namespace GalmeTro.Shared;

/// <summary>Teknisyen girişi: lisans anahtarı, cihaz, teknisyen adı ve sürüm.</summary>
public record TeknisyenGiris(string LisansAnahtar, string Cihaz, string TeknisyenAd, string Surum)
{
    /// <summary>
    /// Parameterless form: all four fields are empty strings.
    /// </summary>
    public TeknisyenGiris() : this("", "", "", "") { }
}
