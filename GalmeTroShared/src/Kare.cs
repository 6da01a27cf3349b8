/*
 * Immutable record pairing JPEG bytes with a rectangle; the default uses an empty array.
 */
namespace GalmeTro.Shared;

public record class Kare(
    byte[] Jpeg,
    int X,
    int Y,
    int Genislik,
    int Yukseklik,
    bool TamKare,
    int Monitor)
{
    public Kare() : this([], 0, 0, 0, 0, false, 0)
    {
    }
}
