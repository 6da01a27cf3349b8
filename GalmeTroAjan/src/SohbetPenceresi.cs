using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using GalmeTro.Shared;

namespace GalmeTro.Ajan;

/// <summary>Kucuk sohbet penceresi.</summary>
public sealed class SohbetPenceresi : Window
{
    private static readonly Color Koyu = Color.FromRgb(27, 60, 68), Teal = Color.FromRgb(33, 118, 132);
    private readonly StackPanel _liste = new() { Spacing = 6 };
    private readonly ScrollViewer _kaydir;
    private readonly TextBox _giris = new() { Watermark = "Mesaj yazın…" };
    private readonly Func<string, Task> _gonder;

    public SohbetPenceresi(Func<string, Task> gonder)
    {
        _gonder = gonder;
        Title = "GalmeTro — Sohbet"; Width = 320; Height = 440;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Background = new SolidColorBrush(Color.FromRgb(244, 247, 248));
        _kaydir = new ScrollViewer { Content = _liste, VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto };
        var gonderBtn = new Button { Content = "Gönder", Margin = new Avalonia.Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center, Background = new SolidColorBrush(Teal), Foreground = Brushes.White,
            Padding = new Avalonia.Thickness(0, 8) };
        gonderBtn.Click += async (_, _) => await Yolla();
        // Handled stops Enter from also inserting a newline into the box.
        _giris.KeyDown += async (_, e) => { if (e.Key == Avalonia.Input.Key.Enter) { e.Handled = true; await Yolla(); } };
        var alt = new DockPanel { Margin = new Avalonia.Thickness(12) };
        var baslik = new TextBlock { Text = "Destek ekibiyle sohbet", FontWeight = FontWeight.Bold,
            Foreground = new SolidColorBrush(Koyu), Margin = new Avalonia.Thickness(0, 0, 0, 8) };
        DockPanel.SetDock(baslik, Dock.Top);
        DockPanel.SetDock(gonderBtn, Dock.Bottom);
        // Bottom-docked children stack in the order they are added: the button is added first, so
        // it sits lowest with the input just above it. The scroll viewer is added last and fills
        // the remaining space.
        DockPanel.SetDock(_giris, Dock.Bottom);
        alt.Children.Add(baslik);
        alt.Children.Add(gonderBtn);
        alt.Children.Add(_giris);
        alt.Children.Add(_kaydir); // dolgu
        Content = alt;
    }

    public void Ekle(string metin, bool benden)
    {
        var balon = new Border
        {
            Background = new SolidColorBrush(benden ? Teal : Color.FromRgb(225, 232, 234)),
            CornerRadius = new Avalonia.CornerRadius(8), Padding = new Avalonia.Thickness(9, 6),
            HorizontalAlignment = benden ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            Child = new TextBlock { Text = metin, Foreground = benden ? Brushes.White : new SolidColorBrush(Koyu),
                TextWrapping = TextWrapping.Wrap, MaxWidth = 230 }
        };
        _liste.Children.Add(balon);
        // Posted at Background priority so the scroll runs after layout has measured the new
        // bubble; scrolling right away would stop short of it.
        Dispatcher.UIThread.Post(() => _kaydir.ScrollToEnd(), DispatcherPriority.Background);
    }

    private async Task Yolla()
    {
        // Whitespace-only input is ignored. The box is cleared and the message shown locally
        // before the send is awaited, so a slow send cannot send the same text twice. A send
        // failure still leaves the bubble visible.
        var metin = (_giris.Text ?? "").Trim();
        if (metin.Length == 0) return;
        _giris.Text = "";
        Ekle(metin, true);
        await _gonder(metin);
    }
}
