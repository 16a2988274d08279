/*
 * Maps each CrewId to a lowercase name, a capitalised title, a colour and a boss name through
 * switch expressions. The player's crew takes its name, title and colour from YourCrew, and any
 * value without a case falls to the default: "nobody", "Nobody", grey or an empty boss.
 */
using UnityEngine;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Product;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Vehicles;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.Messages;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.EntityFramework;
using Il2CppScheduleOne.Quests.Flows;
using Il2CppScheduleOne.Vehicles.Modification;
using EldeLio.Compat;

namespace FortifyTurfWars;

// Names, colours and bosses of the crews.
internal static class CrewInfo
{
    /// <summary>
    /// Lowercase form for use inside a sentence ("seized by the Benzies"); Title gives the same
    /// crews capitalised for the start of a line.
    /// </summary>
    public static string Name(CrewId c) => c switch
    {
        CrewId.You       => YourCrew.Name,
        CrewId.Benzies   => "the Benzies",
        CrewId.LosRojos  => "Los Rojos",
        CrewId.BlueTide  => "Blue Tide",
        _                => "nobody",
    };

    public static string Title(CrewId c) => c switch
    {
        CrewId.You       => YourCrew.Title,
        CrewId.Benzies   => "The Benzies",
        CrewId.LosRojos  => "Los Rojos",
        CrewId.BlueTide  => "Blue Tide",
        _                => "Nobody",
    };

    public static Color Colour(CrewId c) => c switch
    {
        CrewId.You       => YourCrew.Colour,
        CrewId.Benzies   => new Color(0.12f, 0.45f, 0.18f),
        CrewId.LosRojos  => new Color(0.75f, 0.10f, 0.08f),
        CrewId.BlueTide  => new Color(0.10f, 0.30f, 0.80f),
        _                => Color.gray,
    };

    /// <summary>
    /// CrewId.You has no case here, so the player's crew gets the same empty string as an unknown
    /// crew.
    /// </summary>
    public static string Boss(CrewId c) => c switch
    {
        CrewId.Benzies   => "a Benzies lieutenant",
        CrewId.LosRojos  => "Rojo",
        CrewId.BlueTide  => "Captain Kade",
        _                => "",
    };
}
