namespace GalmeTro.Shared;

/// <summary>
/// Mouse and key actions come as press and release pairs; Metin carries text input.
/// </summary>
public enum GirisTur { FareHareket, FareBas, FareBirak, FareTeker, TusBas, TusBirak, Metin }
