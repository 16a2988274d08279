// The example: MelonLoader starts Turf Wars in a town laid out on the stand-ins, and the game plays
// its part while each job of the mod runs in turn. Everything printed comes from the mod: its log
// (lines in [FortifyTurfWars]), notifications, the HUD, the Turf app, balances and the save.
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using static Example.Town;

namespace Example;

public static class Program
{
    /// <summary>
    /// Prints a blank line and then the heading, so each phase's output sits under its own title.
    /// </summary>
    static void Job(string title) => Console.WriteLine("\n== " + title);
    static void Say(string what, object text) => Console.WriteLine("  " + what + ": " + text);
    /// <summary>
    /// News returns only the notifications sent since its previous call, so each notification is
    /// printed once and then counts as seen.
    /// </summary>
    static void SayNews() { foreach (var n in News()) Say("notification", n); }

    public static void Main()
    {
        // A fixed seed keeps Unity's random numbers the same on every run, and deleting the saves
        // folder means the first load finds no saved turf data.
        UnityEngine.Random.InitState(7);
        if (Directory.Exists("saves")) Directory.Delete("saves", true);

        Job("Start");
        Build("Host", 1);
        // FortifyApi.Init reads this variable once, so it must be set before the mod starts; the
        // dev-key presses near the end depend on it.
        Environment.SetEnvironmentVariable("FORTIFY_DEV_KEYS", "1");
        Start();
        // Runs in its own load context with separate statics, where Remote.Broken starts the mod
        // and signals the scene without ever building the managers; its answer shows what was
        // drawn at once and what is left after 46 seconds.
        Say("a start with the game's managers missing, in a fresh game", "\n  " + Sandbox.Start("fresh")("broken"));

        Job("Arsenal link, turf load, the six blocks and the rival crews");
        Load("saves/SaveGame_1");
        // Lists the IDs of registered NPCs that begin with "turf_".
        Say("rivals S1API created", string.Join(", ", Il2CppScheduleOne.NPCs.NPCManager.NPCRegistry.Where(n => n != null && n.ID != null && n.ID.StartsWith("turf_")).Select(n => n.ID)));

        Job("Taking Northtown from Los Rojos");
        // The hint is read 20 m from the delivery spot and then at the spot itself; Hint gives the
        // first drawn text containing "[E]" or "run this corner", or null.
        WalkTo(Spots[1] + new Vector3(0, 0, 20));
        Say("hint from 20 m", Hint());
        WalkTo(Spots[1]);
        Say("hint at the corner", Hint());
        Press(KeyCode.E);
        SayNews();
        Run(4f);
        Shoot();
        Run(1f);
        Say("banner", Banner());
        Say("drawn on screen", Screen().FirstOrDefault());
        // Lists the equipped asset path of every NPC that has a combat target; an NPC holding
        // nothing gives an empty entry.
        Say("guns", string.Join(", ", Il2CppScheduleOne.NPCs.NPCManager.NPCRegistry.Where(n => n != null && n.Behaviour.CombatBehaviour.Target != null).Select(n => n.Avatar.CurrentEquippable?.AssetPath)));
        // Fight shoots every half second for up to 240 rounds while the banner shows, and returns
        // true once the banner is gone.
        Say("won", Fight());
        SayNews();
        Say("bank", Bank);

        Job("Losing a war at Suburbia");
        WalkTo(Spots[4]);
        Press(KeyCode.E);
        Run(2f);
        // Walking home two seconds into the war leaves the fight.
        WalkTo(Home);
        SayNews();

        Job("The Turf app and your crew");
        Say("list", string.Join(" | ", AppTexts()));
        Tap("MapBtn");
        Say("map", string.Join(" | ", AppTexts()));
        Tap("MapBtn");
        Say("rivals", string.Join(" | ", AppTexts()));
        Tap("MapBtn");
        Tap("CrewBtn");
        Say("crew page", string.Join(" | ", AppTexts()));
        Tap("Rename");
        Type("Southside Kings");
        Say("popup", string.Join(" | ", Screen()));
        Press(KeyCode.Return);
        Tap("Swatch4");
        Say("crew page", string.Join(" | ", AppTexts()));
        Tap("CrewBack");
        Run(1.5f);
        Say("band", Colour(Band()));
        Say("Northtown's flag", Colour(Cloth(1)));
        Say("Downtown's flag", Colour(Cloth(0)));

        Job("A guest joins, hands over product and takes blocks");
        // Beside makes each of our frames send the guest "frame", so both games tick together.
        var guest = Sandbox.Start("guest");
        guest("guest");
        Beside = guest;
        Run(2f);
        Say("guest's app", guest("app"));
        Say("guest's band", guest("band"));
        guest("handover 12");
        HandOver(20);
        Run(4f);
        foreach (int b in new[] { 2, 3 })
        {
            // The host stays 50 m from the block, while the "walk" command puts the guest 2 m from
            // the spot and returns the guest's hint.
            WalkTo(Spots[b] + new Vector3(0, 0, 50));
            Say("guest at " + Names[b], guest("walk " + b));
            guest("press");
            Run(1f);
            Say("guest sees", guest("banner"));
            Say("won", Fight());
            SayNews();
        }
        Run(3f);
        SayNews();
        // Two taps move the app from the list to the rivals view, and the later tap moves it on
        // again.
        Tap("MapBtn"); Tap("MapBtn");
        Say("rivals", string.Join(" | ", AppTexts()));
        Tap("MapBtn");
        Say("guest's app", guest("app"));
        Beside = null;
        WalkTo(Home);

        Job("Gang wars");
        // Sets the clock to 13:00 on days 1 to 11 and stops at the first notification starting
        // with "Gang war", which the lambda prints as it tests.
        for (int day = 1; day < 12 && !News().Any(n => { if (n.StartsWith("Gang war")) Say("notification", n); return n.StartsWith("Gang war"); }); day++)
            Clock(day, 1300);
        // The save written there records owners [2,2,3,2,3,3], which are Los Rojos and Blue Tide
        // in CrewId order.
        Say("the Benzies come back, in a fresh game on an old save", "\n  " + Sandbox.Start("benzies")("benzies"));

        Job("Defending");
        // The first attack is fought on the block. For the second the player stays away and the
        // clock jumps to 01:00 the next day; the loop ends after two attacks or at day 40.
        for (int day = 12, held = 0; day < 40 && held < 2; day++)
        {
            Clock(day, 800);
            Clock(day, 2330);
            string coming = News().LastOrDefault(n => n.StartsWith("They're coming"));
            if (coming == null) continue;
            Say("notification", coming);
            // Looks for the block's name with a space on each side, so "at Docks tonight" gives 3.
            int b = BlockNamed(coming);
            if (held++ == 0)
            {
                WalkTo(Spots[b]);
                SayNews();
                Say("held", Fight());
            }
            else Clock(day + 1, 100);
            SayNews();
            WalkTo(Home);
        }

        Job("Daily tribute and Kingpin");
        for (int pass = 0; pass < 3; pass++)
            for (int b = 0; b < 6; b++) if (Take(b)) SayNews();
        WalkTo(Home);
        float before = Bank;
        Clock(41, 800);
        SayNews();
        Say("bank", $"{before} -> {Bank}");

        Job("Dev keys");
        Press(KeyCode.Alpha3, alt: true);
        Say("Alt+3 put the player at", Me.transform.position);
        Press(KeyCode.B, alt: true);
        Press(KeyCode.Semicolon);
        Run(2f);
        SayNews();
        WalkTo(Home);

        Job("Save, reload, reset and a broken save");
        Il2CppScheduleOne.Persistence.SaveManager.Instance.Save();
        Say("saved", File.ReadAllText(SaveFile("saves/SaveGame_1")));
        Il2CppScheduleOne.Persistence.LoadManager.Instance.ExitToMenu();
        Load("saves/SaveGame_1");
        var data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(SaveFile("saves/SaveGame_1")));
        // Keeping only the first 40 characters of the TurfWars entry makes the next load read
        // damaged data.
        data["TurfWars"] = data["TurfWars"].Substring(0, 40);
        File.WriteAllText(SaveFile("saves/SaveGame_1"), JsonSerializer.Serialize(data));
        Load("saves/SaveGame_1");
        Console.WriteLine("\nDone.");
    }
}
