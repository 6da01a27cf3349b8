/*
 * Positional records carrying result flags, messages, identifiers and screen dimensions; each adds
 * a parameterless constructor that sets every field to an empty string, false, zero or null.
 */
namespace GalmeTro.Shared;

/// <summary>
/// Sahip is optional and stays null unless a caller passes it.
/// </summary>
public record GirisSonuc(bool Ok, string Mesaj, string? Sahip = null)
{
    public GirisSonuc() : this(false, "", null) { }
}

public record BaglanIstek(string Id, string Parola)
{
    public BaglanIstek() : this("", "") { }
}

public record BaglanSonuc(bool Ok, string Mesaj, string? Oturum = null)
{
    public BaglanSonuc() : this(false, "", null) { }
}

public record OnayIstek(string Oturum, string TeknisyenAd, string Sahip, bool Otomatik)
{
    public OnayIstek() : this("", "", "", false) { }
}

public record OnayYanit(string Oturum, bool Kabul)
{
    public OnayYanit() : this("", false) { }
}

public record EkranBilgi(int Genislik, int Yukseklik, int MonitorSayisi)
{
    public EkranBilgi() : this(0, 0, 0) { }
}

public record OturumBasladi(string Oturum, EkranBilgi Ekran)
{
    /// <summary>
    /// The parameterless form nests a new all-zero EkranBilgi, so Ekran is never null.
    /// </summary>
    public OturumBasladi() : this("", new EkranBilgi()) { }
}

public record OturumBitti(string Oturum, string Sebep)
{
    public OturumBitti() : this("", "") { }
}
