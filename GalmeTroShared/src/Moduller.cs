using System.Linq;

namespace GalmeTro.Shared;

/// <summary>Teknisyenin seçtiği tanılama.</summary>
public record TanilamaModulu(string Id, string Baslik, string Aciklama);

public static class Moduller
{
    /// <summary>
    /// Ad looks up ids here with an exact, case-sensitive match. An unknown id is shown as the raw
    /// id instead of a title.
    /// </summary>
    public static readonly TanilamaModulu[] Hepsi =
    {
        new("sysinfo", "Sistem bilgisi", "İşletim sistemi, işlemci, bellek, çalışma süresi"),
        new("eventlog", "Hata günlükleri", "Son 7 günün sistem ve uygulama hataları"),
        new("crash", "Mavi ekran / çökmeler", "Beklenmedik kapanmalar, mavi ekran ve program çökmeleri"),
        new("drivers", "Eksik / hatalı sürücüler", "Sorunlu ya da sürücüsü olmayan aygıtlar"),
        new("updates", "Güncellemeler", "Son güncellemeler, bekleyenler, yeniden başlatma ihtiyacı"),
        new("disk", "Disk sağlığı ve doluluk", "Doluluk oranları, disk sağlığı, disk hataları"),
        new("services", "Durmuş servisler", "Çalışması gerekip duran servisler"),
        new("startup", "Başlangıç programları", "Bilgisayarla birlikte açılan programlar"),
        new("network", "Ağ ve internet", "IP ayarları, DNS, internet erişim testi"),
        new("security", "Güvenlik", "Antivirüs, güvenlik duvarı, lisans durumu"),
        new("performance", "Anlık performans", "En çok işlemci ve bellek kullanan programlar"),
        new("software", "Yüklü programlar", "Kurulu yazılımların listesi"),
    };

    /// <summary>
    /// If nothing matches, the id itself comes back, so callers always get displayable text for
    /// non-null input.
    /// </summary>
    public static string Ad(string id) => Hepsi.FirstOrDefault(m => m.Id == id)?.Baslik ?? id;
}
