using System.Runtime.InteropServices;
using GalmeTro.Shared;

namespace GalmeTro.Ajan;

/// <summary>
/// Teknisyenin fare ve klavye olaylarini musterinin ekraninda oynatir. Olayin girdi kayitlarina
/// cevrilmesi (Cevir) SendInput cagrisindan ayridir.
/// </summary>
public static class UzakGiris
{
    private const uint KEYEVENTF_KEYUP = 0x2, KEYEVENTF_UNICODE = 0x4, MOUSEEVENTF_WHEEL = 0x800;

    /// <summary>Olayi yayinlanan monitorun uzerinde oynatir (yalniz Windows).</summary>
    public static void Oynat(GirisOlay olay, int monitor)
    {
        var m = EkranYakala.Monitorler()[monitor];
        var (x, y, kayitlar) = Cevir(olay, m.Left, m.Top, m.Right - m.Left, m.Bottom - m.Top);
        if (olay.Tur is GirisTur.FareHareket or GirisTur.FareBas or GirisTur.FareBirak or GirisTur.FareTeker) SetCursorPos(x, y);
        if (kayitlar.Length > 0 && SendInput((uint)kayitlar.Length, kayitlar, Marshal.SizeOf<INPUT>()) != kayitlar.Length)
            throw new InvalidOperationException("SendInput girdiyi kabul etmedi: " + Marshal.GetLastWin32Error());
    }

    /// <summary>X, Y monitorun kesirleridir (0-1); doner: imlecin piksel yeri ve SendInput kayitlari.</summary>
    public static (int X, int Y, INPUT[] Kayitlar) Cevir(GirisOlay olay, int sol, int ust, int genislik, int yukseklik)
    {
        var x = sol + Math.Clamp((int)(olay.X * genislik), 0, genislik - 1);
        var y = ust + Math.Clamp((int)(olay.Y * yukseklik), 0, yukseklik - 1);
        // Sol, sag, orta: basma bayragi; birakma bayragi hep bir sonraki bittir.
        uint bas = olay.Dugme switch { 1 => 0x8u, 2 => 0x20u, _ => 0x2u };
        INPUT[] kayitlar = olay.Tur switch
        {
            GirisTur.FareBas => [Fare(bas, 0)],
            GirisTur.FareBirak => [Fare(bas << 1, 0)],
            GirisTur.FareTeker => [Fare(MOUSEEVENTF_WHEEL, olay.Teker)],
            GirisTur.TusBas => [Tus((ushort)olay.Tus, (char)0, 0)],
            GirisTur.TusBirak => [Tus((ushort)olay.Tus, (char)0, KEYEVENTF_KEYUP)],
            GirisTur.Metin => (olay.Metin ?? "").SelectMany(c => new[] { Tus(0, c, KEYEVENTF_UNICODE), Tus(0, c, KEYEVENTF_UNICODE | KEYEVENTF_KEYUP) }).ToArray(),
            _ => [],
        };
        return (x, y, kayitlar);
    }

    private static INPUT Fare(uint bayrak, int veri) => new() { type = 0, U = new GIRDI { mi = new MOUSEINPUT { mouseData = veri, dwFlags = bayrak } } };
    private static INPUT Tus(ushort vk, char c, uint bayrak) => new() { type = 1, U = new GIRDI { ki = new KEYBDINPUT { wVk = vk, wScan = c, dwFlags = bayrak } } };

    [StructLayout(LayoutKind.Sequential)]
    public struct INPUT { public uint type; public GIRDI U; }

    [StructLayout(LayoutKind.Explicit)]
    public struct GIRDI { [FieldOffset(0)] public MOUSEINPUT mi; [FieldOffset(0)] public KEYBDINPUT ki; }

    [StructLayout(LayoutKind.Sequential)]
    public struct MOUSEINPUT { public int dx, dy, mouseData; public uint dwFlags, time; public IntPtr dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    public struct KEYBDINPUT { public ushort wVk, wScan; public uint dwFlags, time; public IntPtr dwExtraInfo; }

    [DllImport("user32.dll", SetLastError = true)] private static extern uint SendInput(uint sayi, INPUT[] girdiler, int boyut);
    [DllImport("user32.dll")] private static extern bool SetCursorPos(int x, int y);
}
