using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using GalmeTro.Ajan;
using GalmeTro.Shared;

namespace GalmeTro.Tests;

[Collection("Sunucu")]
public class BaglantiTestleri(Sahne sahne)
{
    [Fact]
    public async Task Kayit_saklanir_ve_sonraki_kayit_ayni_kimligi_ister()
    {
        var dosya = Path.Combine(Directory.CreateTempSubdirectory().FullName, "kimlik.json");
        AjanKayitSonuc ilk;
        await using (var ajan = await sahne.Ajan(dosya)) ilk = ajan.Kimlik!;
        Assert.Matches("^[0-9]{9}$", ilk.Id);
        Assert.NotEmpty(ilk.Parola);
        Assert.Contains(ilk.Id, File.ReadAllText(dosya));

        await using var yeniden = await sahne.Ajan(dosya);
        Assert.Equal(ilk, yeniden.Kimlik);
        await sahne.Bekle("AjanKaydet", $"\"IstenenId\":\"{ilk.Id}\"");
    }

    [AvaloniaFact]
    public async Task Otomatik_onay_sorulmadan_kabul_edilir_ve_kapanis_bildirilir()
    {
        var ajan = await sahne.Ajan();
        await sahne.Gonder("OnayIstek", new OnayIstek("oto-1", "Ayşe", "", true));
        await sahne.Bekle("OnayYanit", "oto-1", "true");
        await Sahne.Bul(() => ajan.Oturum);

        await ajan.DisposeAsync();
        await sahne.Bekle("OturumBitti", "oto-1");
    }

    [AvaloniaFact]
    public async Task Onay_penceresi_Reddet_ve_Kabul_cevabini_yollar_oturum_sunucuyla_biter()
    {
        await using var ajan = await sahne.Ajan();
        var ana = new AnaPencere(ajan);
        ana.Show();
        foreach (var (oturum, dugme, kabul) in new[] { ("onay-ret", "Reddet", "false"), ("onay-kabul", "Kabul", "true") })
        {
            await sahne.Gonder("OnayIstek", new OnayIstek(oturum, "Ayşe", "Destek", false));
            var pencere = await Sahne.Bul(() => ana.OwnedWindows.OfType<OnayPenceresi>().FirstOrDefault());
            pencere.GetLogicalDescendants().OfType<Button>().First(b => ((string)b.Content!).StartsWith(dugme))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await sahne.Bekle("OnayYanit", oturum, kabul);
            if (kabul == "false") Assert.Null(ajan.Oturum);
        }
        await Sahne.Bul(() => ajan.Oturum == "onay-kabul" ? ajan.Oturum : null);
        await Sahne.Bul(() => Yazi(ana, "Bağlı: Ayşe (Destek)"));

        await sahne.Gonder("OturumBitti", new OturumBitti("onay-kabul", "bitti"));
        await Sahne.Bul(() => Yazi(ana, "Bağlantıya hazır"));
        Assert.Null(ajan.Oturum);
    }

    [AvaloniaFact]
    public async Task Sohbet_penceresi_ilk_mesajla_acilir_cevap_sunucuya_gider()
    {
        await using var ajan = await Oturumda("sohbet-1");
        var ana = new AnaPencere(ajan);
        ana.Show();
        await sahne.Gonder("Sohbet", new Sohbet("sohbet-1", "Ayşe", "merhaba"));
        var pencere = await Sahne.Bul(() => ana.OwnedWindows.OfType<SohbetPenceresi>().FirstOrDefault());
        await Sahne.Bul(() => Yazi(pencere, "merhaba"));

        pencere.GetLogicalDescendants().OfType<TextBox>().Single().Text = "selam";
        pencere.GetLogicalDescendants().OfType<Button>().Single().RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await sahne.Bekle("Sohbet", "sohbet-1", "\"Metin\":\"selam\"");

        await sahne.Gonder("OturumBitti", new OturumBitti("sohbet-1", "bitti"));
        await Sahne.Bul(() => pencere.IsVisible ? null : "kapandı");
    }

    [AvaloniaFact]
    public async Task Dosya_parcalari_indirilenlere_yazilir_basarisizsa_silinir()
    {
        await using var ajan = await Oturumda("dosya-1");
        var ad = $"galmetro-{Guid.NewGuid():N}.bin";
        var yol = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", ad);
        byte[] bir = [1, 2, 3], iki = [4, 5];
        await sahne.Gonder("DosyaBasla", new DosyaBasla("dosya-1", "d-tam", "alt/../" + ad, 5));
        await sahne.Gonder("DosyaParca", new DosyaParca("dosya-1", "d-tam", bir));
        await sahne.Gonder("DosyaParca", new DosyaParca("dosya-1", "d-tam", iki));
        await sahne.Gonder("DosyaBitti", new DosyaBitti("dosya-1", "d-tam", true));
        await sahne.Bekle("DosyaBitti", "d-tam", "true");
        Assert.Equal([1, 2, 3, 4, 5], File.ReadAllBytes(yol));
        File.Delete(yol);

        await sahne.Gonder("DosyaBasla", new DosyaBasla("dosya-1", "d-yarim", ad, 5));
        await sahne.Gonder("DosyaParca", new DosyaParca("dosya-1", "d-yarim", bir));
        await sahne.Gonder("DosyaBitti", new DosyaBitti("dosya-1", "d-yarim", false));
        await sahne.Bekle("DosyaBitti", "d-yarim", "false");
        Assert.False(File.Exists(yol));
    }

    private async Task<Baglanti> Oturumda(string oturum)
    {
        var ajan = await sahne.Ajan();
        await sahne.Gonder("OnayIstek", new OnayIstek(oturum, "Ayşe", "", true));
        await Sahne.Bul(() => ajan.Oturum);
        return ajan;
    }

    private static string? Yazi(Window pencere, string metin) =>
        pencere.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == metin) ? metin : null;
}
