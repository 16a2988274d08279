/*
 * Three Blue Tide rivals, two members and the boss, each supplying fixed data through RivalNpc
 * overrides: crew, a unique id, first name, slot number, skin color and clothing asset paths.
 */
namespace FortifyTurfWars;

/// <summary>Blue Tide, rival #3 - CrewId.BlueTide, slot 3.</summary>
public sealed class Tide3 : RivalNpc
{
    internal override CrewId Crew => CrewId.BlueTide;
    /// <summary>
    /// Each id in this file follows the turf_tide_ prefix and differs per rival.
    /// </summary>
    protected override string Id => "turf_tide_3";
    protected override string First => "Malik";
    internal override int Slot => 3;
    /// <summary>
    /// Color32 channels are bytes from 0 to 255; the final 255 is alpha, which makes the skin fully
    /// opaque.
    /// </summary>
    protected override UnityEngine.Color32 Skin => new(110, 76, 55, 255);
    protected override string Top => "Avatar/Layers/Top/T-Shirt";
    protected override string Hat => "Avatar/Accessories/Head/Cap/Cap";
}

/// <summary>Blue Tide, rival #4 - CrewId.BlueTide, slot 4.</summary>
public sealed class Tide4 : RivalNpc
{
    internal override CrewId Crew => CrewId.BlueTide;
    protected override string Id => "turf_tide_4";
    protected override string First => "Cody";
    internal override int Slot => 4;
    protected override UnityEngine.Color32 Skin => new(235, 200, 170, 255);
    protected override string Top => "Avatar/Layers/Top/Buttonup";
    protected override string Hat => "Avatar/Accessories/Head/Beanie/Beanie";
}

/// <summary>Blue Tide's Boss - CrewId.BlueTide, slot 5. No hat.</summary>
public sealed class TideBoss : RivalNpc
{
    internal override CrewId Crew => CrewId.BlueTide;
    protected override string Id => "turf_tide_boss";
    protected override string First => "Kade";
    /// <summary>
    /// Slots run 3, 4, 5 across this file, with the boss taking the last one.
    /// </summary>
    internal override int Slot => 5;
    protected override UnityEngine.Color32 Skin => new(190, 150, 118, 255);
    protected override string Top => "Avatar/Layers/Top/Buttonup";
    protected override string Hat => null;
}
