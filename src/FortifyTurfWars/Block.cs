using Il2CppInterop.Runtime;
using Il2CppScheduleOne.DevUtilities;
using S2_TW.FybCommon;
using UnityEngine;

namespace FortifyTurfWars;

/// <summary>
/// One block of turf, with its holder and the flag that marks it.
/// </summary>
internal sealed class Block
{
    public int Region;       // index into Regions
    public string Name;      // the block's display name
    public string Spot;      // what its map marker is called
    public Vector3 Corner;   // the marker's position
    public CrewId Owner;     // current holder
    public int Income;       // today's cut, for display only
    public GameObject Flag;  // the flag pole on the block, if any
    public Renderer Cloth;   // its cloth, if any
    public Vector3 Centre;   // where the Flag stood
}
