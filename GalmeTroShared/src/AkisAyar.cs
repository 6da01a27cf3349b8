/*
 * Positional records holding plain values; each parameterless constructor chains to the primary
 * one with zeros or empty strings.
 */
namespace GalmeTro.Shared;

public record class AkisAyar(
    int Fps,
    int Kalite,
    int AzamiGenislik,
    int Monitor)
{
    public AkisAyar() : this(0, 0, 0, 0)
    {
    }
}

public record class Sohbet(
    string Oturum,
    string Gonderen,
    string Metin)
{
    public Sohbet() : this("", "", "")
    {
    }
}

public record class EkranGuncellendi(
    string Oturum,
    EkranBilgi Ekran)
{
    /// <summary>
    /// Defaults Ekran to a new EkranBilgi rather than null.
    /// </summary>
    public EkranGuncellendi() : this("", new EkranBilgi())
    {
    }
}

public record class Pano(
    string Oturum,
    string Metin)
{
    public Pano() : this("", "")
    {
    }
}
