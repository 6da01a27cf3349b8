using GalmeTro.Ajan;
using GalmeTro.Shared;
using SkiaSharp;

namespace GalmeTro.Tests;

public class EkranVeGirisTestleri
{
    [Fact]
    public void Ilk_kare_tam_degismeyen_kare_bos_degisen_yalniz_kendi_parcasi()
    {
        using var ekran = new EkranYakala();
        var piksel = new byte[300 * 200 * 4];
        var ilk = Assert.Single(ekran.Parcala(piksel, 300, 200, 80, 1600, 0));
        Assert.True(ilk.TamKare);
        Assert.Equal((0, 0, 300, 200), (ilk.X, ilk.Y, ilk.Genislik, ilk.Yukseklik));
        using (var resim = SKBitmap.Decode(ilk.Jpeg)) Assert.Equal((300, 200), (resim.Width, resim.Height));

        Assert.Empty(ekran.Parcala(piksel, 300, 200, 80, 1600, 0));

        piksel[(150 * 300 + 200) * 4] = 255; // the pixel at (200, 150)
        var parca = Assert.Single(ekran.Parcala(piksel, 300, 200, 80, 1600, 0));
        Assert.False(parca.TamKare);
        Assert.Equal((128, 128, 128, 72), (parca.X, parca.Y, parca.Genislik, parca.Yukseklik));
    }

    [Fact]
    public void Genis_kare_kucultulur_monitor_degisince_yine_tam_kare_gelir()
    {
        using var ekran = new EkranYakala();
        var piksel = new byte[600 * 400 * 4];
        var kare = Assert.Single(ekran.Parcala(piksel, 600, 400, 60, 300, 0));
        Assert.Equal((300, 200), (kare.Genislik, kare.Yukseklik));
        using (var resim = SKBitmap.Decode(kare.Jpeg)) Assert.Equal((300, 200), (resim.Width, resim.Height));

        var diger = Assert.Single(ekran.Parcala(piksel, 600, 400, 60, 300, 1));
        Assert.True(diger.TamKare);
        Assert.Equal(1, diger.Monitor);
    }

    [Fact]
    public void Fare_olayi_monitorun_pikseline_ve_dugme_bayraklarina_cevrilir()
    {
        var (x, y, hareket) = UzakGiris.Cevir(new GirisOlay(GirisTur.FareHareket, 0.5, 0.5, 0, 0, 0, null), 1920, 0, 1920, 1080);
        Assert.Equal((2880, 540), (x, y));
        Assert.Empty(hareket);
        foreach (var (dugme, bas) in new[] { (0, 0x2u), (1, 0x8u), (2, 0x20u) })
        {
            Assert.Equal(bas, Assert.Single(Kayitlar(new GirisOlay(GirisTur.FareBas, 0, 0, dugme, 0, 0, null))).U.mi.dwFlags);
            Assert.Equal(bas << 1, Assert.Single(Kayitlar(new GirisOlay(GirisTur.FareBirak, 0, 0, dugme, 0, 0, null))).U.mi.dwFlags);
        }
        var teker = Assert.Single(Kayitlar(new GirisOlay(GirisTur.FareTeker, 0, 0, 0, -120, 0, null)));
        Assert.Equal((0x800u, -120), (teker.U.mi.dwFlags, teker.U.mi.mouseData));
    }

    [Fact]
    public void Tus_sanal_tus_koduyla_metin_harf_harf_unicode_olarak_cevrilir()
    {
        var bas = Assert.Single(Kayitlar(new GirisOlay(GirisTur.TusBas, 0, 0, 0, 0, 0x41, null)));
        var birak = Assert.Single(Kayitlar(new GirisOlay(GirisTur.TusBirak, 0, 0, 0, 0, 0x41, null)));
        Assert.Equal((1u, (ushort)0x41, 0u), (bas.type, bas.U.ki.wVk, bas.U.ki.dwFlags));
        Assert.Equal((ushort)0x41, birak.U.ki.wVk);
        Assert.Equal(2u, birak.U.ki.dwFlags);

        var metin = Kayitlar(new GirisOlay(GirisTur.Metin, 0, 0, 0, 0, 0, "ağ"));
        Assert.Equal([('a', 4u), ('a', 6u), ('ğ', 4u), ('ğ', 6u)], metin.Select(k => ((char)k.U.ki.wScan, k.U.ki.dwFlags)));
    }

    [Fact]
    public async Task Her_modulun_komutu_var_bilinmeyen_ve_baslamayan_komut_rapor_olur()
    {
        Assert.Equal(Moduller.Hepsi.Select(m => m.Id).Order(), Tanilama.Komutlar.Keys.Order());
        Assert.Equal("yok\nBilinmeyen tanılama modülü.", await Tanilama.CalistirAsync("yok"));
        // This machine has no PowerShell: the command cannot start.
        var rapor = await Tanilama.CalistirAsync("disk");
        Assert.StartsWith("Disk sağlığı ve doluluk\n", rapor);
        Assert.Contains("Komut başlatılamadı", rapor);
    }

    private static UzakGiris.INPUT[] Kayitlar(GirisOlay olay) => UzakGiris.Cevir(olay, 0, 0, 100, 100).Kayitlar;
}
