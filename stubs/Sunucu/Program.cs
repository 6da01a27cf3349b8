// Stand-in for the real GalmeTro server, which is not in this repository: it hosts the agent hub,
// hands out ids and passwords, prints every call an agent makes, and lets a person or a test play
// the technician with POST /gonder/{method}. Only for trying the agent on this machine.
using System.Security.Cryptography;
using System.Text.Json;
using GalmeTro.Shared;
using Microsoft.AspNetCore.SignalR;

await SunucuUygulama.Olustur(args).RunAsync();

public static class SunucuUygulama
{
    public static WebApplication Olustur(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSignalR(o => o.MaximumReceiveMessageSize = 64 * 1024 * 1024);
        var app = builder.Build();
        app.MapHub<AjanHub>(UzakSabit.HubYolu);
        app.MapPost("/gonder/{method}", async (string method, JsonElement[] argumanlar, IHubContext<AjanHub> hub) =>
        {
            await hub.Clients.All.SendCoreAsync(method, argumanlar.Cast<object?>().ToArray());
            return Results.Ok();
        });
        app.MapGet("/api/surum", () => app.Configuration["SUNUCU_SURUM"] ?? UzakSabit.Surum);
        app.MapGet("/api/indir", () => app.Configuration["SUNUCU_GUNCELLEME"] is { Length: > 0 } dosya
            ? Results.File(Path.GetFullPath(dosya), "application/octet-stream", "GalmeTro.exe") : Results.NotFound());
        return app;
    }
}

public class AjanHub : Hub
{
    // id -> the Parmak it was registered with, for as long as this process runs.
    private static readonly Dictionary<string, string> Parmaklar = new();

    private static void Yaz(string ad, params object?[] argumanlar) =>
        Console.WriteLine($"{ad} {JsonSerializer.Serialize(argumanlar)}");

    public AjanKayitSonuc AjanKaydet(AjanKayit kayit)
    {
        Yaz(nameof(AjanKaydet), kayit);
        lock (Parmaklar)
        {
            // The requested id is kept when it is new here or comes from the same machine.
            var id = kayit.IstenenId;
            if (string.IsNullOrEmpty(id) || (Parmaklar.TryGetValue(id, out var parmak) && parmak != kayit.Parmak))
                do id = RandomNumberGenerator.GetInt32(100_000_000, 1_000_000_000).ToString();
                while (Parmaklar.ContainsKey(id));
            var parola = kayit.Parola is { Length: > 0 } p ? p : RandomNumberGenerator.GetString("abcdefghkmnprstuvyz23456789", 6);
            Parmaklar[id] = kayit.Parmak;
            return new AjanKayitSonuc(id, parola);
        }
    }

    public void OnayYanit(OnayYanit yanit) => Yaz(nameof(OnayYanit), yanit);
    public void OturumBasladi(OturumBasladi olay) => Yaz(nameof(OturumBasladi), olay);
    public void Kare(string oturum, Kare kare) =>
        Yaz(nameof(Kare), oturum, new { kare.X, kare.Y, kare.Genislik, kare.Yukseklik, kare.TamKare, kare.Monitor, Bayt = kare.Jpeg.Length });
    public void EkranGuncellendi(EkranGuncellendi olay) => Yaz(nameof(EkranGuncellendi), olay);
    public void Sohbet(Sohbet mesaj) => Yaz(nameof(Sohbet), mesaj);
    public void Pano(Pano pano) => Yaz(nameof(Pano), pano);
    public void DosyaBitti(DosyaBitti olay) => Yaz(nameof(DosyaBitti), olay);
    public void TanilamaSonuc(string oturum, string modul, string metin) => Yaz(nameof(TanilamaSonuc), oturum, modul, metin);
    public void OturumBitti(OturumBitti olay) => Yaz(nameof(OturumBitti), olay);
}
