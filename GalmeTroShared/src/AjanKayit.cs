namespace GalmeTro.Shared;

/// <summary>Ajanın kayıt isteği.</summary>
public record AjanKayit(
    string? IstenenId,
    string Parola = "",
    string Makine = "", string Kullanici = "",
    string Platform = "", string Surum = "", string Parmak = "")
{
    /// <summary>
    /// With no arguments, IstenenId is null and every other field is empty.
    /// </summary>
    public AjanKayit() : this((string?)null) { }
}
