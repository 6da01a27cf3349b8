using System.Diagnostics;
using System.Text;
using Microsoft.Win32;

namespace GalmeTro.Ajan;

/// <summary>
/// Kullanici duzeyi kalici kurulum: yerel APPDATA'ya kopyalar, oturum acilinca
/// baslatan run anahtari birakir, masaustune ve Baslat menusune kisayol ekler.
/// Yonetici yetkisi GEREKTIRMEZ.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public static partial class Kurulum
{
    /// <summary>
    /// Per-user folder under LocalApplicationData, so install and update never need administrator
    /// rights.
    /// </summary>
    public static string HedefKlasor =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "GalmeTro");

    public static string HedefExe => Path.Combine(HedefKlasor, "GalmeTro.exe");

    /// <summary>
    /// Counts as installed only when this process runs from HedefExe itself. Compared
    /// case-insensitively because Windows paths are case-insensitive. Any failure reads as not
    /// installed.
    /// </summary>
    public static bool KuruluMu()
    {
        try { return string.Equals(Environment.ProcessPath, HedefExe, StringComparison.OrdinalIgnoreCase); }
        catch { return false; }
    }

    /// <summary>
    /// Steps run in order: copy, autostart entry, shortcuts, then launch the installed copy. Only a
    /// missing process path or a failed copy or registry write throws; shortcut failures are
    /// swallowed.
    /// </summary>
    public static void Kur()
    {
        var kaynak = Environment.ProcessPath ?? throw new InvalidOperationException("Program yolu bulunamadı.");
        Directory.CreateDirectory(HedefKlasor);
        // Copying a file onto itself would fail, so the copy is skipped when already running from
        // the target. Overwrite is on so a newer build replaces an older one.
        if (!string.Equals(kaynak, HedefExe, StringComparison.OrdinalIgnoreCase))
            File.Copy(kaynak, HedefExe, true);

        // Oturum acilisinda arka planda baslat (yonetici gerektirmez)
        using (var run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            run?.SetValue("GalmeTro", $"\"{HedefExe}\"");

        // Shortcut errors are caught inside KisayolOlustur, and the Start menu step has its own
        // try, so neither can stop the launch below.
        KisayolOlustur(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "GalmeTro.lnk"));
        var bas = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "GalmeTro");
        try { Directory.CreateDirectory(bas); KisayolOlustur(Path.Combine(bas, "GalmeTro.lnk")); } catch { }

        // arka planda ayaga kaldir (oturumu bekleme)
        Process.Start(new ProcessStartInfo(HedefExe) { UseShellExecute = true });
    }

    // Kisayol (.lnk) yazimi COM ShellLink ile.
    private static void KisayolOlustur(string dosya)
    {
        // Any COM failure just leaves that shortcut missing; installation still continues.
        try
        {
            var kisayol = (IShellLinkW)new ShellLink();
            kisayol.SetPath(HedefExe);
            kisayol.SetWorkingDirectory(HedefKlasor);
            kisayol.SetDescription("GalmeTro uzak destek");
            ((IPersistFile)kisayol).Save(dosya, false);
        }
        catch { }
    }

    /// <summary>
    /// COM calls go by vtable slot, so every method must stay declared in the native order,
    /// including unused ones. Reordering or removing one makes SetPath and the others call the
    /// wrong slot.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("000214F9-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellLinkW
    {
        void GetPath([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] StringBuilder f, int cch, IntPtr p, uint fl);
        void GetIDList(out IntPtr pidl);
        void SetIDList(IntPtr pidl);
        void GetDescription([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] StringBuilder f, int cch);
        void SetDescription([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string psz);
        void GetWorkingDirectory([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] StringBuilder f, int cch);
        void SetWorkingDirectory([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string psz);
        void GetArguments([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] StringBuilder f, int cch);
        void SetArguments([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string psz);
        void GetHotkey(out short pwHotkey);
        void SetHotkey(short wHotkey);
        void GetShowCmd(out int piShowCmd);
        void SetShowCmd(int iShowCmd);
        void GetIconLocation([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] StringBuilder f, int cch, out int i);
        void SetIconLocation([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string f, int i);
        void SetRelativePath([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string psz, uint dw);
        void Resolve(IntPtr hwnd, uint fFlags);
        void SetPath([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string psz);
    }

    /// <summary>Windows kabugunun kisayol nesnesi (CLSID_ShellLink).</summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("00021401-0000-0000-C000-000000000046")]
    private class ShellLink { }

    /// <summary>
    /// Same slot-order rule as above. Save is called with fRemember false, so the link object does
    /// not adopt the file as its current file.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("0000010B-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    private interface IPersistFile
    {
        void GetClassID(out Guid pClassID);
        [System.Runtime.InteropServices.PreserveSig] int IsDirty();
        void Load([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszFileName, uint dwMode);
        void Save([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string? pszFileName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)] bool fRemember);
        void SaveCompleted([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszFileName);
        void GetCurFile([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string ppszFileName);
    }
}
