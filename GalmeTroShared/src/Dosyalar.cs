namespace GalmeTro.Shared;

/// <summary>Dosya gönderimi başlar.</summary>
public record DosyaBasla(string Oturum, string DosyaId, string Ad, long Boyut)
{
    /// <summary>
    /// Parameterless constructor fills every field with an empty string or zero, so a serializer
    /// can create the record before setting values.
    /// </summary>
    public DosyaBasla() : this("", "", "", 0L) { }
}
/// <summary>Dosya parçası.</summary>
public record DosyaParca(string Oturum, string DosyaId, byte[] Veri)
{
    /// <summary>
    /// Data starts as an empty array rather than null when built without arguments.
    /// </summary>
    public DosyaParca() : this("", "", Array.Empty<byte>()) { }
}
/// <summary>Dosya tamamlandı bildirimi.</summary>
public record DosyaBitti(string Oturum, string DosyaId, bool Basarili)
{
    public DosyaBitti() : this("", "", false) { }
}
