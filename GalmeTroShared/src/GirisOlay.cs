/*
 * Immutable input-event record; its parameterless form defaults to FareHareket, zero numbers and
 * null Metin.
 */
namespace GalmeTro.Shared;

public record class GirisOlay(
    GirisTur Tur,
    double X,
    double Y,
    int Dugme,
    int Teker,
    int Tus,
    string? Metin)
{
    public GirisOlay() : this(GirisTur.FareHareket, 0, 0, 0, 0, 0, null)
    {
    }
}
