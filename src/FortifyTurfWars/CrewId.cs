namespace FortifyTurfWars;

/// <summary>
/// Who holds a block. Saved as ints in TurfSave.Owner and sent as one digit per block, so the
/// values stay 0 to 9; RivalNpc.Holding uses them as an offset.
/// </summary>
internal enum CrewId
{
    You,
    Benzies,
    LosRojos,
    BlueTide,
    Nobody,
}
