using System.Net.Http.Json;
using Avalonia.Headless;
using GalmeTro.Ajan;
using Microsoft.AspNetCore.Builder;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(GalmeTro.Tests.TestUygulamasi))]

namespace GalmeTro.Tests;

/// <summary>The agent's own App, on Avalonia's headless platform.</summary>
public static class TestUygulamasi
{
    public static Avalonia.AppBuilder BuildAvaloniaApp() =>
        Avalonia.AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

[CollectionDefinition("Sunucu")]
public class SunucuKoleksiyonu : ICollectionFixture<Sahne>;

/// <summary>The stand-in server on a free local port; what it prints is kept to be read by the tests.</summary>
public sealed class Sahne : IAsyncLifetime
{
    private readonly StringWriter _yazilan = new();
    private readonly TextWriter _cikti;
    private readonly HttpClient _http = new();
    public WebApplication Sunucu { get; } = SunucuUygulama.Olustur(["--urls", "http://127.0.0.1:0"]);
    public string Adres => Sunucu.Urls.First();

    public Sahne()
    {
        _cikti = TextWriter.Synchronized(_yazilan);
        Console.SetOut(_cikti);
    }

    public Task InitializeAsync() => Sunucu.StartAsync();
    public async Task DisposeAsync() => await Sunucu.DisposeAsync();

    public async Task<Baglanti> Ajan(string? kimlikDosyasi = null)
    {
        var ajan = new Baglanti(Adres, kimlikDosyasi ?? Path.Combine(Directory.CreateTempSubdirectory().FullName, "kimlik.json"));
        await ajan.BaslatAsync();
        return ajan;
    }

    /// <summary>Plays the technician, as POST /gonder/{method} does for a person.</summary>
    public async Task Gonder(string yontem, params object[] argumanlar) =>
        (await _http.PostAsJsonAsync($"{Adres}/gonder/{yontem}", argumanlar)).EnsureSuccessStatusCode();

    /// <summary>The first line the stand-in printed that holds every part.</summary>
    public Task<string> Bekle(params string[] parcalar) => Bul(() =>
    {
        lock (_cikti) return _yazilan.ToString().Split('\n').FirstOrDefault(s => parcalar.All(s.Contains));
    });

    public static async Task<T> Bul<T>(Func<T?> bul)
    {
        for (var i = 0; i < 200; i++)
        {
            if (bul() is { } bulunan) return bulunan;
            await Task.Delay(50);
        }
        throw new TimeoutException("beklenen durum gelmedi");
    }
}
