using GalmeTro.Shared;

namespace GalmeTro.Ajan;

/// <summary>Teknisyenin sectigi tanilama modullerini musterinin bilgisayarinda calistirir (Windows komutlari).</summary>
public static class Tanilama
{
    private static readonly TimeSpan Sure = TimeSpan.FromSeconds(90);

    /// <summary>Modul id'si -> PowerShell betigi; her biri Moduller.Hepsi'deki aciklamanin istedigini verir.</summary>
    public static readonly Dictionary<string, string> Komutlar = new()
    {
        ["sysinfo"] = "Get-CimInstance Win32_OperatingSystem | Format-List Caption,Version,OSArchitecture,LastBootUpTime,TotalVisibleMemorySize,FreePhysicalMemory; Get-CimInstance Win32_Processor | Format-List Name,NumberOfCores,NumberOfLogicalProcessors,LoadPercentage; 'Çalışma süresi: ' + ((Get-Date) - (Get-CimInstance Win32_OperatingSystem).LastBootUpTime)",
        ["eventlog"] = "Get-WinEvent -FilterHashtable @{LogName='System','Application'; Level=1,2; StartTime=(Get-Date).AddDays(-7)} -MaxEvents 100 -ErrorAction SilentlyContinue | Format-Table TimeCreated,LogName,ProviderName,Id,Message -AutoSize -Wrap",
        ["crash"] = "Get-WinEvent -FilterHashtable @{LogName='System','Application'; Id=41,1001,6008,1000,1002} -MaxEvents 50 -ErrorAction SilentlyContinue | Format-List TimeCreated,ProviderName,Id,Message",
        ["drivers"] = "Get-CimInstance Win32_PnPEntity | Where-Object { $_.ConfigManagerErrorCode -ne 0 } | Format-Table Name,ConfigManagerErrorCode,Status,DeviceID -AutoSize -Wrap",
        ["updates"] = "Get-HotFix | Sort-Object InstalledOn -Descending | Select-Object -First 20 | Format-Table HotFixID,Description,InstalledOn; 'Bekleyen: ' + ((New-Object -ComObject Microsoft.Update.Session).CreateUpdateSearcher().Search('IsInstalled=0').Updates | ForEach-Object Title | Out-String); 'Yeniden başlatma gerekli: ' + (Test-Path 'HKLM:\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\WindowsUpdate\\Auto Update\\RebootRequired')",
        ["disk"] = "Get-Volume | Where-Object DriveLetter | Format-Table DriveLetter,FileSystemLabel,FileSystem,HealthStatus,@{n='Boş %';e={[int](100*$_.SizeRemaining/[math]::Max(1,$_.Size))}},Size -AutoSize; Get-PhysicalDisk | Format-Table FriendlyName,MediaType,HealthStatus,OperationalStatus; Get-WinEvent -FilterHashtable @{LogName='System'; ProviderName='disk','Ntfs'; Level=1,2,3} -MaxEvents 20 -ErrorAction SilentlyContinue | Format-Table TimeCreated,Id,Message -Wrap",
        ["services"] = "Get-CimInstance Win32_Service -Filter \"StartMode='Auto' AND State<>'Running'\" | Format-Table Name,DisplayName,State,ExitCode -AutoSize",
        ["startup"] = "Get-CimInstance Win32_StartupCommand | Format-Table Name,Command,Location,User -AutoSize -Wrap",
        ["network"] = "Get-NetIPConfiguration -Detailed; Get-DnsClientServerAddress -AddressFamily IPv4 | Format-Table InterfaceAlias,ServerAddresses; Test-NetConnection -InformationLevel Detailed",
        ["security"] = "Get-CimInstance -Namespace root/SecurityCenter2 -ClassName AntivirusProduct | Format-Table displayName,productState; Get-NetFirewallProfile | Format-Table Name,Enabled; Get-CimInstance SoftwareLicensingProduct -Filter 'PartialProductKey IS NOT NULL' | Format-Table Name,LicenseStatus",
        ["performance"] = "Get-Process | Sort-Object CPU -Descending | Select-Object -First 15 Name,Id,CPU,@{n='MB';e={[int]($_.WorkingSet64/1MB)}} | Format-Table; Get-Process | Sort-Object WorkingSet64 -Descending | Select-Object -First 15 Name,Id,@{n='MB';e={[int]($_.WorkingSet64/1MB)}} | Format-Table",
        ["software"] = "Get-ItemProperty 'HKLM:\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\*','HKLM:\\Software\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\*','HKCU:\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\*' | Where-Object DisplayName | Sort-Object DisplayName | Format-Table DisplayName,DisplayVersion,Publisher -AutoSize",
    };

    /// <summary>Raporu Moduller.Ad ile baslar; bilinmeyen modul ya da baslamayan komut da rapor olarak doner.</summary>
    public static async Task<string> CalistirAsync(string id)
    {
        if (!Komutlar.TryGetValue(id, out var betik)) return $"{id}\nBilinmeyen tanılama modülü.";
        var rapor = Moduller.Ad(id) + "\n";
        if (id == "sysinfo")
            rapor += $"İşletim sistemi: {Sistem.IsletimSistemi()}\nYönetici: {(Sistem.YoneticiMi() ? "evet" : "hayır")}\n";
        try
        {
            var (kod, cikti) = await Sistem.CalistirAsync("powershell",
                ["-NoProfile", "-NonInteractive", "-Command", $"& {{ {betik} }} | Out-String -Width 220"], Sure);
            return rapor + cikti + (kod == 0 ? "" : $"\n[Çıkış kodu {kod}]");
        }
        catch (Exception e) { return rapor + "Komut başlatılamadı: " + e.Message; }
    }
}
