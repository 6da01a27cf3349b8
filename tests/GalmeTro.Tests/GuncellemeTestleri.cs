using System.ComponentModel;
using GalmeTro.Ajan;

namespace GalmeTro.Tests;

public class GuncellemeTestleri
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own empty folder and the file
    /// list check sees only its own files.
    /// </summary>
    private readonly string _klasor = Directory.CreateTempSubdirectory().FullName;
    private string Exe => Path.Combine(_klasor, "GalmeTro.exe");

    [Fact]
    public async Task Yeni_surum_calisan_dosyanin_yerine_gecer_eskisi_GalmeTro_old_olur()
    {
        File.WriteAllText(Exe, "eski");
        var yeni = Path.Combine(_klasor, "sunucudaki");
        File.WriteAllText(yeni, "yeni");
        // The server reports version 9.0.0 and offers the file written above as the update.
        await using var sunucu = await Sunucu("--SUNUCU_SURUM=9.0.0", $"--SUNUCU_GUNCELLEME={yeni}");

        // The downloaded bytes are no program, so starting them fails here (on Windows too), after the swap.
        await Assert.ThrowsAsync<Win32Exception>(() => Guncelleme.VarsaUygulaAsync(sunucu.Urls.First(), Exe));
        Assert.Equal("eski", File.ReadAllText(Path.Combine(_klasor, "GalmeTro.old")));
        Assert.Equal("yeni", File.ReadAllText(Exe));
    }

    [Fact]
    public async Task Ayni_surumde_hicbir_dosyaya_dokunulmaz()
    {
        File.WriteAllText(Exe, "eski");
        await using var sunucu = await Sunucu();
        Assert.False(await Guncelleme.VarsaUygulaAsync(sunucu.Urls.First(), Exe));
        // Only the executable remains: no GalmeTro.old and no downloaded file were written.
        Assert.Equal([Exe], Directory.GetFiles(_klasor));
    }

    private static async Task<Microsoft.AspNetCore.Builder.WebApplication> Sunucu(params string[] ayarlar)
    {
        // Port 0 lets the OS pick a free port; Urls holds the real address once StartAsync has
        // run.
        var sunucu = SunucuUygulama.Olustur(["--urls", "http://127.0.0.1:0", .. ayarlar]);
        await sunucu.StartAsync();
        return sunucu;
    }
}
