using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using GalmeTro.Shared;

namespace GalmeTro.Ajan;

/// <summary>Avalonia uygulamasi (XAML'siz). Kurulu degilse kurar ve kurulu kopyaya birakir.</summary>
public sealed class App : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime masaustu)
        {
            if (OperatingSystem.IsWindows() && !Kurulum.KuruluMu())
            {
                Kurulum.Kur();
                // Ana dongu baslayinca kapanir; kurulu kopya calismaya devam eder.
                Dispatcher.UIThread.Post(() => masaustu.Shutdown());
            }
            else
            {
                var baglanti = new Baglanti(Program.SunucuAdresi, Path.Combine(Sistem.VeriKlasoru("ajan"), "kimlik.json"));
                masaustu.ShutdownMode = ShutdownMode.OnMainWindowClose;
                masaustu.MainWindow = new AnaPencere(baglanti);
                masaustu.Exit += (_, _) => Task.Run(() => baglanti.DisposeAsync().AsTask()).Wait(TimeSpan.FromSeconds(3));
                _ = baglanti.BaslatAsync();
            }
        }
        base.OnFrameworkInitializationCompleted();
    }
}
