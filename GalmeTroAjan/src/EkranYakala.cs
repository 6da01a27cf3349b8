using System.Runtime.InteropServices;
using GalmeTro.Shared;
using SkiaSharp;

namespace GalmeTro.Ajan;

/// <summary>
/// Ekran goruntusu. Yakalama Windows'ta user32/gdi32 ile yapilir; olcekleme, sabit izgarada
/// degisen parcalarin bulunmasi ve JPEG kodlama her platformda calisir (Parcala).
/// </summary>
public sealed class EkranYakala : IDisposable
{
    /// <summary>Degisiklik izgarasinin kare boyu, olceklenmis karenin pikseliyle.</summary>
    private const int Izgara = 128;
    private SKBitmap? _onceki;
    private int _oncekiMonitor;

    /// <summary>Birincil ekranin boyu ve monitor sayisi.</summary>
    public EkranBilgi Bilgi()
    {
        SetProcessDPIAware();
        return new EkranBilgi(GetSystemMetrics(0), GetSystemMetrics(1), GetSystemMetrics(80));
    }

    public List<Kare> DegisenParcalar(int kalite, int azamiGenislik, int monitor = 0)
    {
        var (piksel, genislik, yukseklik) = Yakala(Monitorler()[monitor]);
        return Parcala(piksel, genislik, yukseklik, kalite, azamiGenislik, monitor);
    }

    /// <summary>
    /// BGRA pikselleri azamiGenislik'e kucultur; ilk karede ve boy ya da monitor degisince tek tam
    /// kare, sonra yalniz onceki kareden farkli izgara parcalari doner.
    /// </summary>
    public List<Kare> Parcala(byte[] piksel, int genislik, int yukseklik, int kalite, int azamiGenislik, int monitor)
    {
        var bilgi = new SKImageInfo(genislik, yukseklik, SKColorType.Bgra8888, SKAlphaType.Opaque);
        var kare = new SKBitmap(bilgi);
        Marshal.Copy(piksel, 0, kare.GetPixels(), Math.Min(piksel.Length, kare.ByteCount));
        if (azamiGenislik > 0 && genislik > azamiGenislik)
        {
            var ham = kare;
            kare = ham.Resize(bilgi.WithSize(azamiGenislik, Math.Max(1, yukseklik * azamiGenislik / genislik)), SKFilterQuality.Medium);
            ham.Dispose();
        }
        var onceki = _onceki;
        var parcalar = new List<Kare>();
        if (onceki is null || onceki.Width != kare.Width || onceki.Height != kare.Height || monitor != _oncekiMonitor)
            parcalar.Add(Kodla(kare, new SKRectI(0, 0, kare.Width, kare.Height), kalite, true, monitor));
        else
            for (var y = 0; y < kare.Height; y += Izgara)
                for (var x = 0; x < kare.Width; x += Izgara)
                {
                    var alan = new SKRectI(x, y, Math.Min(x + Izgara, kare.Width), Math.Min(y + Izgara, kare.Height));
                    if (Farkli(onceki, kare, alan)) parcalar.Add(Kodla(kare, alan, kalite, false, monitor));
                }
        onceki?.Dispose();
        _onceki = kare;
        _oncekiMonitor = monitor;
        return parcalar;
    }

    private static bool Farkli(SKBitmap a, SKBitmap b, SKRectI alan)
    {
        ReadOnlySpan<byte> pa = a.GetPixelSpan(), pb = b.GetPixelSpan();
        for (var y = alan.Top; y < alan.Bottom; y++)
        {
            int bas = y * a.RowBytes + alan.Left * 4, uzunluk = alan.Width * 4;
            if (!pa.Slice(bas, uzunluk).SequenceEqual(pb.Slice(bas, uzunluk))) return true;
        }
        return false;
    }

    private static Kare Kodla(SKBitmap kare, SKRectI alan, int kalite, bool tam, int monitor)
    {
        using var resim = SKImage.FromBitmap(kare);
        using var parca = resim.Subset(alan);
        using var jpeg = parca.Encode(SKEncodedImageFormat.Jpeg, kalite);
        return new Kare(jpeg.ToArray(), alan.Left, alan.Top, alan.Width, alan.Height, tam, monitor);
    }

    public void Dispose()
    {
        _onceki?.Dispose();
        _onceki = null;
    }

    // ---- Windows: monitorler ve yakalama ----

    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT { public int Left, Top, Right, Bottom; }

    /// <summary>Monitorlerin sanal masaustundeki alanlari; birincil (0,0'da baslayan) ilk sirada.</summary>
    internal static List<RECT> Monitorler()
    {
        SetProcessDPIAware();
        var liste = new List<RECT>();
        EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr _, IntPtr _, ref RECT r, IntPtr _) => { liste.Add(r); return true; }, IntPtr.Zero);
        return liste.OrderBy(r => r.Left != 0 || r.Top != 0).ToList();
    }

    private static (byte[] Piksel, int Genislik, int Yukseklik) Yakala(RECT r)
    {
        int w = r.Right - r.Left, h = r.Bottom - r.Top;
        var ekran = GetDC(IntPtr.Zero);
        var bellek = CreateCompatibleDC(ekran);
        var bitmap = CreateCompatibleBitmap(ekran, w, h);
        try
        {
            var eski = SelectObject(bellek, bitmap);
            BitBlt(bellek, 0, 0, w, h, ekran, r.Left, r.Top, 0x00CC0020 | 0x40000000); // SRCCOPY | CAPTUREBLT
            // GetDIBits, bitmap bir DC'de seciliyken calismaz.
            SelectObject(bellek, eski);
            var baslik = new BITMAPINFOHEADER { biSize = 40, biWidth = w, biHeight = -h, biPlanes = 1, biBitCount = 32 };
            var piksel = new byte[w * h * 4];
            if (GetDIBits(bellek, bitmap, 0, (uint)h, piksel, ref baslik, 0) == 0) throw new InvalidOperationException("Ekran okunamadı.");
            return (piksel, w, h);
        }
        finally
        {
            DeleteObject(bitmap);
            DeleteDC(bellek);
            ReleaseDC(IntPtr.Zero, ekran);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct BITMAPINFOHEADER
    {
        public int biSize, biWidth, biHeight;
        public short biPlanes, biBitCount;
        public int biCompression, biSizeImage, biXPelsPerMeter, biYPelsPerMeter, biClrUsed, biClrImportant;
    }

    private delegate bool MonitorEnumProc(IntPtr monitor, IntPtr dc, ref RECT alan, IntPtr veri);

    [DllImport("user32.dll")] private static extern bool SetProcessDPIAware();
    [DllImport("user32.dll")] private static extern int GetSystemMetrics(int index);
    [DllImport("user32.dll")] private static extern bool EnumDisplayMonitors(IntPtr dc, IntPtr alan, MonitorEnumProc geri, IntPtr veri);
    [DllImport("user32.dll")] private static extern IntPtr GetDC(IntPtr pencere);
    [DllImport("user32.dll")] private static extern int ReleaseDC(IntPtr pencere, IntPtr dc);
    [DllImport("gdi32.dll")] private static extern IntPtr CreateCompatibleDC(IntPtr dc);
    [DllImport("gdi32.dll")] private static extern IntPtr CreateCompatibleBitmap(IntPtr dc, int w, int h);
    [DllImport("gdi32.dll")] private static extern IntPtr SelectObject(IntPtr dc, IntPtr nesne);
    [DllImport("gdi32.dll")] private static extern bool BitBlt(IntPtr hedef, int x, int y, int w, int h, IntPtr kaynak, int kx, int ky, int islem);
    [DllImport("gdi32.dll")] private static extern int GetDIBits(IntPtr dc, IntPtr bitmap, uint ilk, uint satir, byte[] piksel, ref BITMAPINFOHEADER bilgi, uint kullanim);
    [DllImport("gdi32.dll")] private static extern bool DeleteObject(IntPtr nesne);
    [DllImport("gdi32.dll")] private static extern bool DeleteDC(IntPtr dc);
}
