using System.Text.Json;
using GalmeTro.Shared;

namespace GalmeTro.Tests;

public class PaylasilanTestleri
{
    [Fact]
    public void Bicim_ve_modul_adlari()
    {
        Assert.Equal("123 456 78", Bicim.Id("12345678"));
        // An empty id is shown as a dash.
        Assert.Equal("—", Bicim.Id(""));
        Assert.Equal("Sistem bilgisi", Moduller.Ad("sysinfo"));
        // Unknown module names come back unchanged.
        Assert.Equal("yok", Moduller.Ad("yok"));
    }

    [Fact]
    public void AjanKayit_parametresiz_kurulur_ve_JSONdan_okunur()
    {
        Assert.Null(new AjanKayit().IstenenId);
        // Record equality compares by value, so the read copy equals one built with the same
        // fields.
        Assert.Equal(new AjanKayit("1", Parmak: "p"), JsonSerializer.Deserialize<AjanKayit>("""{"IstenenId":"1","Parmak":"p"}"""));
    }

    [Fact]
    public async Task CalistirAsync_kod_cikti_sure_siniri_ve_kisaltma()
    {
        var (kod, cikti) = await Sistem.CalistirAsync("sh", ["-c", "echo merhaba; echo hata >&2; exit 3"], TimeSpan.FromSeconds(10));
        Assert.Equal(3, kod);
        Assert.Contains("merhaba", cikti);
        // Standard error is merged into the same output.
        Assert.Contains("hata", cikti);

        var (sureKod, sureCikti) = await Sistem.CalistirAsync("sleep", ["10"], TimeSpan.FromMilliseconds(300));
        Assert.Equal(-1, sureKod);
        Assert.Contains("Süre sınırı", sureCikti);
        // A detached writer keeps the output coming after the limit; reading it must not race the readers.
        for (var i = 0; i < 8; i++)
        {
            // int.MaxValue turns truncation off so the whole stream is checked; any line other
            // than "y", empty or the time-limit note means writes interleaved.
            var (_, akan) = await Sistem.CalistirAsync("sh", ["-c", "(yes 2>/dev/null | head -c 10000000 &); sleep 10"], TimeSpan.FromMilliseconds(300), azamiKarakter: int.MaxValue);
            Assert.All(akan.Split('\n'), x => Assert.True(x is "y" or "" || x.StartsWith("[Süre")));
        }

        var (_, uzun) = await Sistem.CalistirAsync("seq", ["1", "1000"], TimeSpan.FromSeconds(10), azamiKarakter: 50);
        Assert.EndsWith("[Çıktı kısaltıldı.]", uzun);
        // 1000 numbers are far over 50 characters; with the marker the result still stays under
        // 100.
        Assert.True(uzun.Length < 100);
    }
}
