using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using GalmeTro.Shared;

namespace GalmeTro.Ajan;

/// <summary>
/// Baglanti istegi geldiginde gosterilen izin penceresi.
/// 60 sn icinde onay gelmezse otomatik reddedilir. Yaratma Ui thread'inde var sayilir.
/// </summary>
public class OnayPenceresi : Window
{
    private readonly Button _kabul;
    private readonly DispatcherTimer _sayac;
    /// <summary>
    /// Seconds left before automatic rejection; also shown on the accept button.
    /// </summary>
    private int _kalan = 60;

    public OnayPenceresi(OnayIstek istek)
    {
        Title = "GalmeTro — bağlantı isteği";
        Width = 420; Height = 260;
        CanResize = false;
        Topmost = true;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Background = Brushes.White;

        var koyu = new SolidColorBrush(Color.FromRgb(27, 60, 68));
        var panel = new StackPanel { Margin = new Avalonia.Thickness(24), Spacing = 10 };
        panel.Children.Add(new TextBlock
        {
            Text = "Bilgisayarınıza bağlanmak isteniyor",
            FontSize = 18, FontWeight = Avalonia.Media.FontWeight.SemiBold, Foreground = koyu,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap
        });
        panel.Children.Add(new TextBlock
        {
            Text = $"{Kim(istek)} ekranınızı görmek ve yardım etmek için izin istiyor.",
            FontSize = 14, Foreground = koyu, TextWrapping = Avalonia.Media.TextWrapping.Wrap
        });
        panel.Children.Add(new TextBlock
        {
            Text = "İzin verirseniz teknisyen ekranınızı görebilir ve fare/klavyeyi kullanabilir. " +
                   "Bağlantıyı istediğiniz an programı kapatarak sonlandırabilirsiniz.",
            FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(93, 122, 130)),
            TextWrapping = Avalonia.Media.TextWrapping.Wrap
        });

        var butonlar = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 12,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right, Margin = new Avalonia.Thickness(0, 8, 0, 0) };
        var reddet = new Button { Content = "Reddet", Padding = new Avalonia.Thickness(18, 10), FontSize = 14 };
        _kabul = new Button
        {
            Content = $"Kabul et ({_kalan})", Padding = new Avalonia.Thickness(18, 10), FontSize = 14,
            FontWeight = Avalonia.Media.FontWeight.Bold,
            Background = new SolidColorBrush(Color.FromRgb(255, 66, 0)), Foreground = Brushes.White
        };
        reddet.Click += (_, _) => Kapat(false);
        _kabul.Click += (_, _) => Kapat(true);
        butonlar.Children.Add(reddet);
        butonlar.Children.Add(_kabul);
        panel.Children.Add(butonlar);
        Content = panel;

        _sayac = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _sayac.Tick += (_, _) =>
        {
            // Decrements before checking, so the button shows 59 down to 1 and the 60th tick
            // rejects. Timeout always counts as refusal, never consent.
            if (--_kalan <= 0) { Kapat(false); return; }
            _kabul.Content = $"Kabul et ({_kalan})";
        };
        _sayac.Start();
    }

    /// <summary>Teknisyen ve varsa sahibi; ana pencere de oturumdaki kisiyi boyle gosterir.</summary>
    internal static string Kim(OnayIstek istek)
    {
        // A blank technician name or owner falls back to a generic label or is left out, so the
        // sentence never shows empty parentheses.
        var kim = string.IsNullOrWhiteSpace(istek.TeknisyenAd) ? "Destek teknisyeni" : istek.TeknisyenAd;
        var sahip = string.IsNullOrWhiteSpace(istek.Sahip) ? "" : $" ({istek.Sahip})";
        return kim + sahip;
    }

    /// <summary>
    /// The timer is stopped first so a pending tick cannot call Close a second time. The bool
    /// becomes the dialog result for the caller.
    /// </summary>
    private void Kapat(bool kabul)
    {
        _sayac.Stop();
        Close(kabul);
    }
}
