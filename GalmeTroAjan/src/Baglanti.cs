using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using GalmeTro.Shared;
using Microsoft.AspNetCore.SignalR.Client;

namespace GalmeTro.Ajan;

/// <summary>
/// Sunucuyla SignalR baglantisi: kayit, ve tek etkin oturum boyunca teknisyenden gelen cagrilar.
/// </summary>
public sealed class Baglanti : IAsyncDisposable
{
    private readonly string _kimlikDosyasi;
    private readonly Dictionary<string, FileStream> _dosyalar = new();
    private bool _bagli;
    private string? _kim;
    private AkisAyar _akis = new();
    private CancellationTokenSource? _akisIptal;
    private SohbetPenceresi? _sohbet;
    /// <summary>Panoda son gorulen ya da teknisyenin koydugu metin; geri gonderilmez.</summary>
    private string? _pano;

    public HubConnection Hub { get; }
    public AjanKayitSonuc? Kimlik { get; private set; }
    /// <summary>Onay verilince kurulan tek etkin oturum; AkisAyar, Giris ve Kare ona aittir.</summary>
    public string? Oturum { get; private set; }
    /// <summary>Onay ve sohbet pencerelerinin sahibi, pano erisimi de onun uzerinden.</summary>
    public Window? Pencere { get; set; }
    /// <summary>Durum ya da kimlik degisti; herhangi bir thread'den gelir.</summary>
    public event Action? Degisti;

    public string Durum => !_bagli ? "Sunucuya bağlanıyor…" : _kim is null ? "Bağlantıya hazır" : $"Bağlı: {_kim}";

    public Baglanti(string sunucu, string kimlikDosyasi)
    {
        _kimlikDosyasi = kimlikDosyasi;
        try { Kimlik = JsonSerializer.Deserialize<AjanKayitSonuc>(File.ReadAllText(kimlikDosyasi)); } catch { }
        Hub = new HubConnectionBuilder().WithUrl(sunucu + UzakSabit.HubYolu).WithAutomaticReconnect(new SurekliDene()).Build();
        Hub.Reconnecting += _ => { _bagli = false; Degisti?.Invoke(); return Task.CompletedTask; };
        Hub.Reconnected += _ => Kayitli("AjanKaydet", Kaydet);
        // Onay ve tanilama uzun surer; beklenirse arkadan gelen cagrilar sirada kalir.
        Hub.On<OnayIstek>(nameof(OnayIstek), i => { _ = Kayitli(nameof(OnayIstek), () => OnayIstek(i)); });
        Hub.On<string, string[]>(nameof(Tanilama), (o, m) => { _ = Kayitli(nameof(Tanilama), () => Tanila(o, m)); });
        Dinle<AkisAyar>(nameof(AkisAyar), AkisAyar);
        Dinle<GirisOlay>("Giris", o => { if (Oturum != null) UzakGiris.Oynat(o, _akis.Monitor); return Task.CompletedTask; });
        Dinle<Sohbet>(nameof(Sohbet), Sohbet);
        Dinle<Pano>(nameof(Pano), Pano);
        Dinle<DosyaBasla>(nameof(DosyaBasla), DosyaBasla);
        Dinle<DosyaParca>(nameof(DosyaParca), async p => { if (_dosyalar.TryGetValue(p.DosyaId, out var f)) await f.WriteAsync(p.Veri); });
        Dinle<DosyaBitti>(nameof(DosyaBitti), DosyaBitti);
        Dinle<OturumBitti>(nameof(OturumBitti), _ => { OturumuKapat(); return Task.CompletedTask; });
    }

    /// <summary>Sunucu cevap verene dek dener, sonra kaydolur. Kopunca istemci kendisi yeniden baglanir.</summary>
    public async Task BaslatAsync()
    {
        while (true)
        {
            try { await Hub.StartAsync(); break; }
            catch (Exception e) { Program.Gunlukle("sunucuya bağlanılamadı: " + e.Message); await Task.Delay(3000); }
        }
        await Kaydet();
    }

    private async Task Kaydet()
    {
        Kimlik = await Hub.InvokeAsync<AjanKayitSonuc>("AjanKaydet", new AjanKayit(Kimlik?.Id, Kimlik?.Parola ?? "",
            Environment.MachineName, Environment.UserName, Sistem.Platform, Guncelleme.Surum, Sistem.ParmakIzi()));
        Sistem.GizliYaz(_kimlikDosyasi, JsonSerializer.Serialize(Kimlik));
        _bagli = true;
        Degisti?.Invoke();
    }

    private async Task OnayIstek(OnayIstek istek)
    {
        var kabul = istek.Otomatik || await Dispatcher.UIThread.InvokeAsync(() => new OnayPenceresi(istek).ShowDialog<bool>(Pencere!));
        await Hub.InvokeAsync(nameof(OnayYanit), new OnayYanit(istek.Oturum, kabul));
        if (!kabul) return;
        OturumuKapat();
        Oturum = istek.Oturum;
        _kim = OnayPenceresi.Kim(istek);
        Degisti?.Invoke();
        _ = Kayitli("pano", () => PanoIzle(istek.Oturum));
        using var ekran = new EkranYakala();
        await Hub.InvokeAsync(nameof(OturumBasladi), new OturumBasladi(istek.Oturum, ekran.Bilgi()));
    }

    private void OturumuKapat()
    {
        Oturum = null;
        _kim = null;
        _akisIptal?.Cancel();
        _akisIptal = null;
        if (_sohbet is { } sohbet) Dispatcher.UIThread.Post(sohbet.Close);
        _sohbet = null;
        Degisti?.Invoke();
    }

    private Task AkisAyar(AkisAyar ayar)
    {
        if (Oturum is not { } oturum) return Task.CompletedTask;
        _akis = ayar;
        if (_akisIptal is null)
        {
            // Dongu hatayla biterse sonraki AkisAyar onu yeniden baslatabilir.
            var iptal = _akisIptal = new CancellationTokenSource();
            _ = Kayitli("akış", async () =>
            {
                try { await Akis(oturum, iptal.Token); }
                finally { if (_akisIptal == iptal) _akisIptal = null; }
            });
        }
        return Task.CompletedTask;
    }

    private async Task Akis(string oturum, CancellationToken iptal)
    {
        using var ekran = new EkranYakala();
        var bilgi = ekran.Bilgi();
        while (!iptal.IsCancellationRequested)
        {
            var ayar = _akis;
            foreach (var kare in ekran.DegisenParcalar(ayar.Kalite, ayar.AzamiGenislik, ayar.Monitor))
                await Hub.InvokeAsync(nameof(Kare), oturum, kare, iptal);
            if (ekran.Bilgi() is var yeni && yeni != bilgi)
            {
                bilgi = yeni;
                await Hub.InvokeAsync(nameof(EkranGuncellendi), new EkranGuncellendi(oturum, yeni), iptal);
            }
            await Task.Delay(1000 / Math.Clamp(ayar.Fps, 1, 60), iptal);
        }
    }

    private async Task Sohbet(Sohbet mesaj)
    {
        if (mesaj.Oturum != Oturum) return;
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (_sohbet is null)
            {
                var sohbet = _sohbet = new SohbetPenceresi(metin => Hub.InvokeAsync(nameof(Sohbet), new Sohbet(mesaj.Oturum, Environment.UserName, metin)));
                sohbet.Closed += (_, _) => { if (_sohbet == sohbet) _sohbet = null; };
                sohbet.Show(Pencere!);
            }
            _sohbet.Ekle(mesaj.Metin, false);
        });
    }

    private async Task Pano(Pano pano)
    {
        if (pano.Oturum != Oturum) return;
        _pano = pano.Metin;
        await Dispatcher.UIThread.InvokeAsync(() => Pencere!.Clipboard!.SetTextAsync(pano.Metin));
    }

    /// <summary>Oturum surdukce musterinin panosuna saniyede bir bakar; degisen metni teknisyene yollar.</summary>
    private async Task PanoIzle(string oturum)
    {
        _pano = await PanoOku();
        while (Oturum == oturum)
        {
            await Task.Delay(1000);
            var metin = await PanoOku();
            if (metin is null || metin == _pano || Oturum != oturum) continue;
            _pano = metin;
            await Hub.InvokeAsync(nameof(Pano), new Pano(oturum, metin));
        }
    }

    private Task<string?> PanoOku() =>
        Dispatcher.UIThread.InvokeAsync(() => Pencere?.Clipboard is { } pano ? pano.TryGetTextAsync() : Task.FromResult<string?>(null));

    private Task DosyaBasla(DosyaBasla basla)
    {
        if (basla.Oturum != Oturum) return Task.CompletedTask;
        var klasor = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        Directory.CreateDirectory(klasor);
        _dosyalar[basla.DosyaId] = File.Create(Path.Combine(klasor, Path.GetFileName(basla.Ad)));
        return Task.CompletedTask;
    }

    private async Task DosyaBitti(DosyaBitti bitti)
    {
        if (!_dosyalar.Remove(bitti.DosyaId, out var dosya)) return;
        await dosya.DisposeAsync();
        // Basarisiz biten aktarimin yarim kalan parcasi silinir.
        if (!bitti.Basarili) File.Delete(dosya.Name);
        await Hub.InvokeAsync(nameof(DosyaBitti), new DosyaBitti(bitti.Oturum, bitti.DosyaId, bitti.Basarili));
    }

    /// <summary>Her modul ayri calisir ve biter bitmez raporlanir; yavas olan digerlerini bekletmez.</summary>
    private Task Tanila(string oturum, string[] moduller) => oturum != Oturum ? Task.CompletedTask :
        Task.WhenAll(moduller.Select(async id => await Hub.InvokeAsync("TanilamaSonuc", oturum, id, await Tanilama.CalistirAsync(id))));

    private void Dinle<T>(string ad, Func<T, Task> isle) => Hub.On<T>(ad, x => Kayitli(ad, () => isle(x)));

    private static async Task Kayitli(string ad, Func<Task> isle)
    {
        try { await isle(); }
        catch (OperationCanceledException) { }
        catch (Exception e) { Program.Gunlukle($"{ad} hatası: {e}"); }
    }

    /// <summary>Musteri programi oturum sirasinda kapatirsa teknisyene bildirilir.</summary>
    public async ValueTask DisposeAsync()
    {
        if (Oturum is { } oturum && Hub.State == HubConnectionState.Connected)
            await Hub.InvokeAsync(nameof(OturumBitti), new OturumBitti(oturum, "Müşteri programı kapattı"));
        OturumuKapat();
        await Hub.DisposeAsync();
    }

    private sealed class SurekliDene : IRetryPolicy
    {
        public TimeSpan? NextRetryDelay(RetryContext baglam) => TimeSpan.FromSeconds(Math.Min(30, 2 + 2 * baglam.PreviousRetryCount));
    }
}
