using System.Diagnostics;
using GalmeTro.Shared;

namespace GalmeTro.Ajan;

/// <summary>
/// Acilista surum kontrolu: sunucuda daha yeni surum varsa indirir, calisan dosyanin yerine koyar
/// ve yenisini baslatir.
/// </summary>
public static class Guncelleme
{
    public static string Surum => UzakSabit.Surum;

    private static string EskiYolu(string exe) => Path.Combine(Path.GetDirectoryName(exe)!, "GalmeTro.old");

    /// <summary>Onceki guncellemeden kalan GalmeTro.old silinir; kilitliyse sonraki acilisa kalir.</summary>
    public static void Temizle()
    {
        if (Environment.ProcessPath is not { } exe) return;
        try { File.Delete(EskiYolu(exe)); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// True: yeni surum yerlesti ve baslatildi, bu kopya cikmali. Ayni ya da eski surumde hicbir
    /// dosyaya dokunulmaz.
    /// </summary>
    public static async Task<bool> VarsaUygulaAsync(string? sunucu = null, string? exe = null)
    {
        sunucu ??= Program.SunucuAdresi;
        exe ??= Environment.ProcessPath ?? throw new InvalidOperationException("Program yolu bulunamadı.");
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        var yeni = (await http.GetStringAsync(sunucu + "/api/surum")).Trim();
        if (!Version.TryParse(yeni, out var y) || y <= Version.Parse(Surum)) return false;

        // Once yanina indirilir; yarim kalan indirme calisan dosyayi bozmaz.
        var indirilen = Path.Combine(Path.GetDirectoryName(exe)!, "GalmeTro.exe.yeni");
        await File.WriteAllBytesAsync(indirilen, await http.GetByteArrayAsync(sunucu + "/api/indir"));
        var eski = EskiYolu(exe);
        File.Delete(eski);
        // Windows calisan dosyanin silinmesine izin vermez ama yeniden adlandirilmasina izin verir.
        File.Move(exe, eski);
        File.Move(indirilen, exe);
        Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false })?.Dispose();
        return true;
    }
}
