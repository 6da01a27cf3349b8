namespace GalmeTro.Shared;

/// <summary>Kayıt cevabı: ajana verilen kimlik ve parola.</summary>
public record AjanKayitSonuc(string Id, string Parola)
{
    /// <summary>
    /// Parameterless form: both Id and Parola are empty strings.
    /// </summary>
    public AjanKayitSonuc() : this("", "") { }
}
