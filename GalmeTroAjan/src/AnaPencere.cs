using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using GalmeTro.Shared;

namespace GalmeTro.Ajan;

/// <summary>Ana pencere: musterinin teknisyene soyleyecegi kimlik ve parola, baglanti durumu.</summary>
public sealed class AnaPencere : Window
{
    private readonly TextBlock _id, _parola, _durum;

    public AnaPencere(Baglanti baglanti)
    {
        Title = "GalmeTro uzak destek";
        Width = 360; Height = 270;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Background = Brushes.White;

        var koyu = new SolidColorBrush(Color.FromRgb(27, 60, 68));
        var soluk = new SolidColorBrush(Color.FromRgb(93, 122, 130));
        var panel = new StackPanel { Margin = new Avalonia.Thickness(24), Spacing = 6 };
        panel.Children.Add(new TextBlock { Text = "Destek ekibine bu bilgileri verin", FontSize = 16,
            FontWeight = FontWeight.SemiBold, Foreground = koyu, Margin = new Avalonia.Thickness(0, 0, 0, 10) });
        panel.Children.Add(new TextBlock { Text = "Kimlik", FontSize = 12, Foreground = soluk });
        panel.Children.Add(_id = new TextBlock { FontSize = 28, FontWeight = FontWeight.Bold, Foreground = koyu });
        panel.Children.Add(new TextBlock { Text = "Parola", FontSize = 12, Foreground = soluk });
        panel.Children.Add(_parola = new TextBlock { FontSize = 22, FontWeight = FontWeight.Bold, Foreground = koyu });
        panel.Children.Add(_durum = new TextBlock { FontSize = 13, Margin = new Avalonia.Thickness(0, 14, 0, 0),
            Foreground = new SolidColorBrush(Color.FromRgb(255, 66, 0)), TextWrapping = TextWrapping.Wrap });
        Content = panel;

        baglanti.Pencere = this;
        baglanti.Degisti += () => Dispatcher.UIThread.Post(() => Goster(baglanti));
        Goster(baglanti);
    }

    private void Goster(Baglanti baglanti)
    {
        _id.Text = Bicim.Id(baglanti.Kimlik?.Id ?? "");
        _parola.Text = baglanti.Kimlik?.Parola is { Length: > 0 } parola ? parola : "—";
        _durum.Text = baglanti.Durum;
    }
}
