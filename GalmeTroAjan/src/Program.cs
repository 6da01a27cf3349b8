using System.Runtime.InteropServices;
using Avalonia;

namespace GalmeTro.Ajan;

internal static class Program
{
    public const string Sunucu = "https://sunucu.example";

    /// <summary>GALMETRO_SUNUCU ortam degiskeni verilmisse o, yoksa Sunucu (hub ve guncelleme ayni adresi okur).</summary>
    public static string SunucuAdresi => Environment.GetEnvironmentVariable("GALMETRO_SUNUCU") is { Length: > 0 } a ? a.TrimEnd('/') : Sunucu;

    /// <summary>
    /// The UI and the COM shortcut objects need a single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        Gunlukle($"başladı sürüm={Guncelleme.Surum} os={Environment.OSVersion} 64bit={Environment.Is64BitProcess} args=[{string.Join(' ', args)}]");
        // Handlers are set before anything else so crashes during update or startup still reach
        // the log.
        AppDomain.CurrentDomain.UnhandledException += (_, e) => Gunlukle("YAKALANMAYAN: " + (e.ExceptionObject as Exception));
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Gunlukle("GÖREV HATASI: " + e.Exception);
            // Marking the exception observed keeps an unobserved task failure from ending the
            // process.
            e.SetObserved();
        };
        try
        {
            // güncelleme kontrolü (yakala-testi gibi teşhis modlarında atlanır)
            if (args.Length == 0 || args[0] != "yakala-testi")
            {
                try
                {
                    Guncelleme.Temizle();
                    Gunlukle("güncelleme kontrolü");
                    // Main is synchronous, so it blocks here. True means a new version took over,
                    // and this copy must exit so both don't run.
                    if (Guncelleme.VarsaUygulaAsync().GetAwaiter().GetResult())
                    {
                        Gunlukle("güncellendi, çıkılıyor");
                        return;
                    }
                }
                catch (Exception ge) { Gunlukle("güncelleme atlandı: " + ge.Message); }
            }
            // teşhis: ekranı tek kare olarak diske yazıp çıkar (ajan kur doğrulaması)
            if (args.Length > 0 && args[0] == "yakala-testi")
            {
                using var ekran = new EkranYakala();
                var bilgi = ekran.Bilgi();
                var parcalar = ekran.DegisenParcalar(60, 1600);
                var cikti = Path.Combine(Path.GetTempPath(), "galmetro-yakala");
                Directory.CreateDirectory(cikti);
                // With no full frame, no file is written and the size is reported as 0.
                var tam = parcalar.FirstOrDefault(p => p.TamKare);
                if (tam is not null) File.WriteAllBytes(Path.Combine(cikti, "ekran.jpg"), tam.Jpeg);
                Console.WriteLine($"ekran={bilgi.Genislik}x{bilgi.Yukseklik} parca={parcalar.Count} ilkKareBayt={tam?.Jpeg.Length ?? 0} klasor={cikti}");
                return;
            }
            Gunlukle("arayüz başlıyor");
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
            Gunlukle("normal çıkış");
        }
        catch (Exception ex)
        {
            Gunlukle("MAIN HATA: " + ex);
            // Shows the log path so the user can report a startup failure instead of the app
            // closing silently.
            Hata($"GalmeTro açılırken bir sorun oldu:\n\n{ex.Message}\n\nAyrıntı kaydı burada:\n{GunlukYolu()}\n\nBu dosyanın fotoğrafını destek ekibine gönderin.");
        }
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace()
        // Yazilimsal (CPU) cizim kullanilir.
        .With(new Win32PlatformOptions { RenderingMode = new[] { Win32RenderingMode.Software } });

    // Hata mesaji kutusu (user32 P/Invoke) — sessiz cikis yerine fotograf alinabilir.
    [DllImport("User32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);

    /// <summary>
    /// If the shared data folder can't be resolved, the log falls back to the temp folder.
    /// </summary>
    private static string GunlukYolu()
    {
        try { return Path.Combine(GalmeTro.Shared.Sistem.VeriKlasoru("gunluk"), "hata.log"); }
        catch { return Path.Combine(Path.GetTempPath(), "galmetro-hata.log"); }
    }

    internal static void Gunlukle(string satir)
    {
        // Logging must never throw, since it runs inside exception handlers too.
        try { File.AppendAllText(GunlukYolu(), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}  {satir}\n"); } catch { }
    }

    private static void Hata(string mesaj)
    {
        // 0x10 is the error-icon style. Any failure is ignored because this is the last resort.
        try { MessageBoxW(IntPtr.Zero, mesaj, "GalmeTro", 0x10); } catch { }
    }
}
