namespace meldaNix.lorviRo
{
    /// <summary>Verlaufsart des Podests (Feld Bühne._PodestCurveType, noch ohne Werte benutzt).</summary>
    enum PodestType { }
}
