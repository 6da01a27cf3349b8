using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace GalmeTro.Shared;

/// <summary>
/// Cihaza özel yollar ve komut çalıştırma. İşletim sistemine özgü farklar tek yerde.
/// </summary>
public static class Sistem
{
    [DllImport("libc", EntryPoint = "geteuid")]
    private static extern uint geteuid();

    /// <summary>Bu ajan yalnız Windows üzerinde çalışır.</summary>
    public static bool Windows => true;

    /// <summary>Parmak izinde kullanılan platform adı.</summary>
    public static string Platform => "windows";

    /// <summary>Cihazdaki veri klasörünün istenen alt klasörünü oluşturup yolunu döner.</summary>
    public static string VeriKlasoru(string alt)
    {
        var tam = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalmeTro"), alt);
        Directory.CreateDirectory(tam);
        return tam;
    }

    /// <summary>Gizli içeriği BOM'suz UTF-8 olarak dosyaya yazar.</summary>
    public static void GizliYaz(string yol, string icerik)
        => File.WriteAllText(yol, icerik, new UTF8Encoding(false));

    /// <summary>Cihazı benzersiz tanıyan anahtar.</summary>
    public static string ParmakIzi()
    {
        var kaynak = "";
        try { kaynak = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", "") as string ?? ""; }
        catch { }
        // The registry value may be missing or unreadable. The machine name is then used, and the
        // fingerprint changes if the machine is renamed.
        if (string.IsNullOrWhiteSpace(kaynak)) kaynak = Environment.MachineName;
        // The prefix keeps this hash distinct from a bare hash of the same GUID. The result is
        // always 64 lowercase hex characters.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("galmetro:" + kaynak))).ToLowerInvariant();
    }

    // ---- komut çalıştırma ----
    public static async Task<(int kod, string cikti)> CalistirAsync(
        string dosya, IEnumerable<string> argumanlar, TimeSpan sure, string? girdi = null, int azamiKarakter = 400_000)
    {
        var psi = new ProcessStartInfo(dosya)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = girdi != null,
            UseShellExecute = false,
            CreateNoWindow = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
        };
        foreach (var a in argumanlar) psi.ArgumentList.Add(a);
        using var p = new Process { StartInfo = psi };
        var cikti = new StringBuilder();
        var kilit = new object();
        Action<string?> ekle = x =>
        {
            if (x == null) return;
            // The limit is checked before appending, so one long line can push the length past
            // azamiKarakter.
            lock (kilit) { if (cikti.Length < azamiKarakter) cikti.AppendLine(x); }
        };
        p.OutputDataReceived += (_, e) => ekle(e.Data);
        p.ErrorDataReceived += (_, e) => ekle(e.Data);
        p.Start();
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        if (girdi != null)
        {
            await p.StandardInput.WriteAsync(girdi);
            // Closing stdin signals end of input; a child reading to EOF would otherwise wait
            // until timeout.
            p.StandardInput.Close();
        }
        // The time limit starts only after the input is written.
        using var cts = new CancellationTokenSource(sure);
        try { await p.WaitForExitAsync(cts.Token); }
        catch (OperationCanceledException)
        {
            // Kill(true) also ends child processes started by the command.
            p.Kill(true);
            // This note goes through the same limit, so it is dropped when output is already full.
            ekle($"\n[Süre sınırı ({sure.TotalSeconds:0} sn) aşıldı, işlem durduruldu.]");
            lock (kilit) return (-1, cikti.ToString());
        }
        // Asenkron okuyucuların da bitmesini bekler.
        p.WaitForExit();
        var metin = cikti.ToString();
        // Output is truncated only once it reaches the limit, so output of exactly azamiKarakter
        // characters is also marked.
        if (metin.Length >= azamiKarakter) metin += "\n[Çıktı kısaltıldı.]";
        return (p.ExitCode, metin);
    }

    public static string IsletimSistemi() =>
        RuntimeInformation.OSDescription + " (" +
        RuntimeInformation.OSArchitecture + ")";

    /// <summary>Ajan yönetici hakkıyla mı çalışıyor.</summary>
    public static bool YoneticiMi()
    {
        try
        {
            using var kimlik = System.Security.Principal.WindowsIdentity.GetCurrent();
            return new System.Security.Principal.WindowsPrincipal(kimlik)
                .IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
        catch { return false; }
    }
}
