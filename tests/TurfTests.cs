/*
 * Xunit tests that drive a whole simulated town and check its news, log, app texts, block owners
 * and bank. The assembly attribute turns off parallel runs because every test shares the same
 * static town. Game.Fresh builds and starts that town once per process, then gives each test a
 * newly numbered save, walks the player home and marks the log position so Game.Log returns only
 * that test's lines. The tests change state through Town, Turf, FortifyApi and the network stubs.
 * A few use reflection to reach private members: TurfApp.OnCreatedUI, Rivals.Serialize and Parse,
 * and FortifyApi.Shared.
 */
using System;
using System.Linq;
using Example;
using FortifyTurfWars;
using S2_TW.FybCommon;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FortifyTurfWars.Tests;

/// <summary>One town for all tests, started as the loader starts the mod; each test loads a fresh save.</summary>
public static class Game
{
    /// <summary>
    /// Set on the first Fresh so Town.Build and Town.Start run only once per process; later calls
    /// only load a save.
    /// </summary>
    static bool _up;
    /// <summary>
    /// Bumped before each load, so the first test loads "saves/Test1" and the next "saves/Test2",
    /// and no test reuses another's folder.
    /// </summary>
    static int _save;

    public static void Fresh()
    {
        if (!_up)
        {
            _up = true;
            MelonLoader.MelonLogger.Echo = false;
            Town.Build("Host", 0);
            Town.Start();
        }
        Town.Load("saves/Test" + ++_save);
        Town.WalkTo(Town.Home);
        Town.News();
        // Taken after the load, the walk and the news read, so lines written while setting up are
        // left out of Log.
        Seen = MelonLoader.MelonLogger.History.Count;
    }

    static int Seen;

    /// <summary>The log lines written since the last call to Fresh.</summary>
    public static System.Collections.Generic.IEnumerable<string> Log => MelonLoader.MelonLogger.History.Skip(Seen);

    /// <summary>Sets the clock to a day after today, at a time, and returns that day.</summary>
    public static int Later(int days, int hhmm)
    {
        // Counts from the world's current day, so with today at 10, Later(1, 800) sets day 11 at
        // 800 and returns 11.
        int day = World.Day() + days;
        Town.Clock(day, hhmm);
        return day;
    }
}

public class JobTests
{
    [Fact]
    public void StartLogsAndAFailedStartShowsTheWarningBox()
    {
        Game.Fresh();
        // Checks the whole history rather than Game.Log, because the loaded line is written only
        // by the first Fresh, which may have run in an earlier test.
        Assert.Contains(MelonLoader.MelonLogger.History, l => l.Contains("Turf Wars loaded."));
        // Sandbox.Start gives back a function that takes a command string and returns text; the
        // "broken" command's reply must carry the failure box and its timing line.
        string broken = Sandbox.Start("broken-test")("broken");
        Assert.Contains("Turf Wars couldn't start.", broken);
        Assert.Contains("after 46 s: nothing drawn", broken);
    }

    [Fact]
    public void TakingARivalBlockMakesItYoursAndPaysTheStash()
    {
        Game.Fresh();
        float bank = Town.Bank;
        Assert.True(Town.Take(1));
        Assert.Equal(CrewId.You, Turf.Blocks[1].Owner);
        // Only a lower bound is checked, so the payout may be 600 or more.
        Assert.True(Town.Bank >= bank + 600);
        Assert.Contains(Town.News(), n => n.StartsWith("Northtown is yours"));
    }

    [Fact]
    public void SaveAndLoadKeepTheOwnersAndABrokenSaveStartsFresh()
    {
        Game.Fresh();
        Turf.Blocks[2].Owner = CrewId.You;
        Il2CppScheduleOne.Persistence.SaveManager.Instance.Save();
        string folder = Il2CppScheduleOne.Persistence.LoadManager.Instance.LoadedGameFolderPath;
        Town.Load(folder);
        Assert.Equal(CrewId.You, Turf.Blocks[2].Owner);
        // Replaces the save with JSON whose inner TurfWars value stops after "[0,"; loading it
        // must bring block 2 back to its starting owner, BlueTide.
        System.IO.File.WriteAllText(Town.SaveFile(folder), "{\"TurfWars\":\"{\\\"Owner\\\":[0,\"}");
        Town.Load(folder);
        Assert.Equal(CrewId.BlueTide, Turf.Blocks[2].Owner);
    }

    [Fact]
    public void SixBlocksAreBuiltFromTheMapWithTheStartingOwners()
    {
        Game.Fresh();
        Assert.Equal(Town.Names, Turf.Blocks.Select(b => b.Name));
        // The starting pattern: Benzies, Los Rojos, Blue Tide, Los Rojos, Blue Tide, Benzies.
        Assert.Equal(new[] { CrewId.Benzies, CrewId.LosRojos, CrewId.BlueTide, CrewId.LosRojos, CrewId.BlueTide, CrewId.Benzies }, Turf.Blocks.Select(b => b.Owner));
    }

    [Fact]
    public void DailyIncomeAddsAQuarterOnlyWithAllSix()
    {
        Game.Fresh();
        for (int i = 0; i < 5; i++) Turf.Blocks[i].Owner = CrewId.You;
        // The first five blocks pay 2150 a day. With the sixth the base is 2950, so its own income
        // is 800, and the 1.25 bonus gives 3687.5, which the int cast cuts to 3687. The tribute
        // test expects the same 3687.
        Assert.Equal(250 + 350 + 500 + 450 + 600, Turf.DailyIncome());
        Turf.Blocks[5].Owner = CrewId.You;
        Assert.Equal((int)(2950 * 1.25f), Turf.DailyIncome());
    }

    [Fact]
    public void LoadRefillsAMissingOrWrongLengthOwnerArray()
    {
        Game.Fresh();
        // A two-entry owner array does not match the six blocks. After Load it must hold the full
        // starting pattern as the numbers 1,2,3,2,3,1.
        FortifyApi.SetData("TurfWars", "{\"Owner\":[0,0]}");
        Turf.Load();
        Assert.Equal(new[] { 1, 2, 3, 2, 3, 1 }, Turf.State.Owner);
    }

    [Fact]
    public void GuestReportsAreCreditedOnlyByTheirGrowth()
    {
        Game.Fresh();
        // Guest reports running totals of 4, 4, 9 and 2; the repeat adds nothing and the drop to 2
        // is not taken, so after the run the credited total is 9.
        foreach (int total in new[] { 4, 4, 9, 2 }) FortifyApi.SendRequest("turf_moved", "Guest;123456;" + total);
        Town.Run(3f);
        Assert.Equal(9, Turf.State.Moved["Guest"]);
    }

    [Fact]
    public void TheAppFallsBackToAPlainPageWhenItsScreenCantBeBuilt()
    {
        Game.Fresh();
        // Destroys the built-in Arial font and removes its name so the app screen cannot be built;
        // the finally block puts the name back for later tests.
        UnityEngine.Object.Destroy(Resources.GetBuiltinResource<Font>("Arial.ttf"));
        Resources.BuiltinFonts.Remove("Arial.ttf");
        try
        {
            var app = new TurfApp();
            var container = new GameObject("Container");
            // OnCreatedUI is private, so it is called through reflection with the new container as
            // its only argument.
            typeof(TurfApp).GetMethod("OnCreatedUI", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(app, new object[] { container });
            var texts = container.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text).ToList();
            // The fallback page must be a single Text and nothing else.
            Assert.Single(texts);
            Assert.StartsWith("Turf Wars isn't running.", texts[0]);
        }
        finally { Resources.BuiltinFonts.Add("Arial.ttf"); }
    }

    [Fact]
    public void NearestPlayerFallsBackToTheLocalOneAndRingPointToTheCentre()
    {
        Game.Fresh();
        Town.Me.Health.IsAlive = false;
        // Even with the local player marked dead, the nearest player is still that player; the
        // finally block revives them so later tests are not affected.
        try { Assert.Same(Town.Me, World.NearestPlayer(Vector3.zero)); }
        finally { Town.Me.Health.IsAlive = true; }
        var off = new Vector3(900, 0, 900);
        // For a point far out at (900, 0, 900) the call must succeed and hand back that same
        // point.
        Assert.True(World.RingPoint(off, 10f, 20f, out var at));
        Assert.Equal(off, at);
    }

    [Fact]
    public void TheRivalsBoardSurvivesItsWireFormatAndSkipsBrokenEntries()
    {
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        var rows = new System.Collections.Generic.List<Rivals.Row> { new() { Name = "Host", Blocks = 2, Taken = 3, Moved = 40 }, new() { Name = "Guest", Moved = 7 } };
        string line = (string)typeof(Rivals).GetMethod("Serialize", flags).Invoke(null, new object[] { rows });
        // Appends a row with only a name and one field. Parse must drop it while the two real rows
        // come back intact, with Guest's unset Blocks and Taken read as 0.
        var back = (System.Collections.Generic.List<Rivals.Row>)typeof(Rivals).GetMethod("Parse", flags).Invoke(null, new object[] { line + "|Broken~1" });
        Assert.Equal(new[] { "Host~2~3~40", "Guest~0~0~7" }, back.Select(r => $"{r.Name}~{r.Blocks}~{r.Taken}~{r.Moved}"));
    }

    [Fact]
    public void ArsenalGunsAreFoundAndSometimesCarried()
    {
        Game.Fresh();
        Assert.Contains(MelonLoader.MelonLogger.History, l => l.Contains("Arsenal is installed, so crews also carry its guns (2 to pick from)."));
        // Sixty draws must include at least one Arsenal gun, whose name starts with
        // "WoodArsenal/", and at least one plain pistol.
        var guns = Enumerable.Range(0, 60).Select(_ => Fighter.RandomGun(true)).ToList();
        Assert.Contains(guns, g => g.StartsWith("WoodArsenal/"));
        Assert.Contains(Fighter.Pistol, guns);
    }

    [Fact]
    public void AWarIsLostByRunningAndTheCopsJoinNearAShooter()
    {
        Game.Fresh();
        // Walks to Northtown, starts the war with E, lets it run 4 s and then fires. The police
        // line is looked for in Game.Log so only this test's output counts.
        Town.WalkTo(Town.Spots[1]);
        Town.Press(KeyCode.E);
        Town.Run(4f);
        Town.Shoot();
        Town.Run(1f);
        Assert.Contains(Game.Log, l => l.Contains("Turf: police joined the fight"));
        // Walking home mid-war is what loses it, and Northtown must stay with Los Rojos.
        Town.WalkTo(Town.Home);
        Assert.Contains("Turf war lost: You ran. They keep the corner.", Town.News());
        Assert.Equal(CrewId.LosRojos, Turf.Blocks[1].Owner);
    }

    [Fact]
    public void ACornerIsHeldWhenYouShowUpAndLostWhenYouDont()
    {
        Game.Fresh();
        Turf.Blocks[3].Owner = CrewId.You;
        // Makes tomorrow the attack day on the Docks, which is your block here. Moving the clock
        // to 800 and then to 2330 that day must bring the warning.
        Turf.State.NextAttackDay = World.Day() + 1;
        int day = Game.Later(1, 800);
        Town.Clock(day, 2330);
        Assert.Contains(Town.News(), n => n.StartsWith("They're coming") && n.Contains("your Docks corner"));
        Town.WalkTo(Town.Spots[3]);
        Assert.True(Town.Fight());
        Assert.Contains(Town.News(), n => n.StartsWith("Corner held: You fought"));
        // The second attack is set for the next day. The player stays home while the clock passes
        // 800 and 2330, then 100 on the day after, and the Docks must be lost.
        Turf.State.NextAttackDay = day + 1;
        Town.WalkTo(Town.Home);
        Town.Clock(day + 1, 800);
        Town.Clock(day + 1, 2330);
        Town.Clock(day + 2, 100);
        Assert.Contains(Town.News(), n => n.StartsWith("Docks lost: "));
        Assert.NotEqual(CrewId.You, Turf.Blocks[3].Owner);
    }

    [Fact]
    public void AllSixMakeYouKingpinAndPayTheMorningTribute()
    {
        Game.Fresh();
        for (int i = 0; i < 5; i++) Turf.Blocks[i].Owner = CrewId.You;
        // Taking the last block, the sixth, as five are already held is what triggers the kingpin
        // news.
        Assert.True(Town.Take(5));
        Assert.Contains(Town.News(), n => n.StartsWith("Kingpin: You run the whole town."));
        Town.WalkTo(Town.Home);
        float bank = Town.Bank;
        Game.Later(1, 800);
        // $3,687 is the all-six daily income (2950 × 1.25, cut to an int), paid at 800 the next
        // morning.
        Assert.Contains("Turf tribute: Your 6 block(s) paid $3,687 into the bank.", Town.News());
        Assert.Equal(bank + 3687, Town.Bank);
    }

    [Fact]
    public void RivalCrewsFightOverBlocksAndTheBenziesMoveBackIn()
    {
        Game.Fresh();
        string war = null;
        // Advances one day at 1300 at a time, for at most 12 days, until a "Gang war: " news item
        // appears.
        for (int d = 0; d < 12 && war == null; d++)
        {
            Game.Later(1, 1300);
            war = Town.News().FirstOrDefault(n => n.StartsWith("Gang war: "));
        }
        Assert.NotNull(war);
        // Finds the block named in the war message, with its trailing period trimmed and a space
        // added. That block's current owner must be the crew the message says pushed.
        Block lost = Turf.Blocks[Town.BlockNamed(war.TrimEnd('.') + " ")];
        Assert.Contains(CrewInfo.Title(lost.Owner) + " pushed", war);
        Assert.Contains("Gang war: The Benzies have moved in and taken Downtown and New Hampshire.", Sandbox.Start("benzies-test")("benzies"));
    }

    [Fact]
    public void TheHudShowsTheHintTheWarBannerAndTheNamingPopup()
    {
        Game.Fresh();
        Town.WalkTo(Town.Spots[1]);
        // The hint names the block and its owner, here Northtown and Los Rojos.
        Assert.Equal("[E] Take Northtown from Los Rojos", Town.Hint());
        Town.Press(KeyCode.E);
        Town.Run(1f);
        Assert.StartsWith("TURF WAR  Northtown:  vs Los Rojos", Town.Banner());
        Town.WalkTo(Town.Home);
        Town.Tap("CrewBtn");
        Town.Tap("Rename");
        Assert.Contains(Town.Screen(), t => t.StartsWith("Name your crew"));
        // Escape must close the naming popup without a name being typed.
        Town.Press(KeyCode.Escape);
        Assert.DoesNotContain(Town.Screen(), t => t.StartsWith("Name your crew"));
        Town.Tap("CrewBack");
    }

    [Fact]
    public void TheAppShowsItsPagesAndNamesAndColoursYourCrew()
    {
        Game.Fresh();
        Turf.Blocks[1].Owner = CrewId.You;
        TurfApp.Refresh();
        // One held block, Northtown, pays $350 a day, the second entry in the income sum.
        Assert.Contains(Town.AppTexts(), t => t.StartsWith("You hold 1/6 blocks   -   $350 a day"));
        // Each tap of MapBtn moves to the next page: first the page with the "they're coming"
        // text, then RIVALS, and the tap after the colour check leaves it.
        Town.Tap("MapBtn");
        Assert.Contains(Town.AppTexts(), t => t.Contains("they're coming"));
        Town.Tap("MapBtn");
        Assert.Contains(Town.AppTexts(), t => t.StartsWith("RIVALS"));
        // A row the board leaves empty drops the crew band the block list painted.
        Assert.Equal("CCCCCC", ColorUtility.ToHtmlStringRGB(Town.App.Container.GetComponentsInChildren<UnityEngine.UI.Image>(true).Last(x => x.gameObject.name == "Edge").color));
        Town.Tap("MapBtn");
        Town.Tap("CrewBtn");
        Town.Tap("Rename");
        Town.Type("Southside Kings");
        Town.Press(KeyCode.Return);
        // Picks colour index 4 for the crew; the colour test shows index 4 paints as #14A8A3.
        Town.Tap("Swatch4");
        Assert.Contains("Southside Kings", Town.AppTexts());
        Assert.Equal(4, Turf.State.CrewColour);
        Town.Tap("CrewBack");
        Assert.DoesNotContain("Rename", Town.AppTexts());
    }

    [Fact]
    public void YourCrewsColourRepaintsTheBandAndYourFlagsOnly()
    {
        Game.Fresh();
        Turf.Blocks[1].Owner = CrewId.You;
        YourCrew.SetColour(4);
        Town.Run(1.5f);
        // Block 1 is yours, so both the band and block 1's cloth take colour 4 once 1.5 s have
        // run. Block 0's cloth, still Benzies, must not.
        Assert.Equal("#14A8A3", Town.Colour(Town.Band()));
        Assert.Equal("#14A8A3", Town.Colour(Town.Cloth(1)));
        Assert.NotEqual("#14A8A3", Town.Colour(Town.Cloth(0)));
    }

    [Fact]
    public void HandoversAndGuestReportsFillTheBoardAndANewLeaderIsAnnounced()
    {
        Game.Fresh();
        // Host hands over 20 and Guest reports 5. Board rows are "name~blocks~taken~moved" joined
        // by "|". Host counts 1 block because only block 1 is both yours and marked as taken by
        // Host.
        Town.HandOver(20);
        FortifyApi.SendRequest("turf_moved", "Guest;1;5");
        Turf.State.Taker = new[] { null, "Host", "Guest", "Guest", "Host", null };
        Turf.Blocks[1].Owner = CrewId.You;
        Town.Run(3f);
        Assert.Contains("Host~1~0~20|Guest~0~0~5", FortifyApi.SharedState("turf_board"));
        Assert.Empty(Town.News());
        Turf.Blocks[2].Owner = Turf.Blocks[3].Owner = CrewId.You;
        Town.Run(3f);
        // Blocks 2 and 3 are marked as taken by Guest, so owning them gives Guest 2 blocks against
        // Host's 1, which is a new leader.
        Assert.Contains("Rivals: Guest takes the lead with 2 blocks.", Town.News());
        Turf.Blocks[4].Owner = CrewId.You;
        Town.Run(3f);
        // Block 4 brings Host level with Guest at 2 each; a tie announces nothing.
        Assert.Empty(Town.News());
    }

    [Fact]
    public void AGuestMirrorsTheHostAndAsksItToTakeABlock()
    {
        Game.Fresh();
        var host = Il2CppFishNet.Managing.NetworkManager.StartHost();
        try
        {
            Turf.State.CrewName = "Kings";
            var guest = Sandbox.Start("guest-test");
            guest("guest");
            // Links the guest sandbox to the town so each run also steps the guest. Its commands
            // "app", "walk 2", "press" and "banner" return what the guest sees.
            Town.Beside = guest;
            Town.Run(2f);
            Assert.Contains("Kings hold 0/6 blocks", guest("app"));
            Town.WalkTo(Town.Spots[2] + new Vector3(0, 0, 50));
            Assert.Equal("[E] Take Westside from Blue Tide", guest("walk 2"));
            guest("press");
            Town.Run(1f);
            // The guest's key press must start the war on the host, with the host's crew name
            // shown in capitals in the banner.
            Assert.StartsWith("TURF WAR  Westside:  KINGS vs Blue Tide", Turf.Banner);
            Assert.Equal(Turf.Banner, guest("banner"));
        }
        finally { Town.Beside = null; host.Stop(); }
    }

    [Fact]
    public void AGuestReadsTheHostsLineOnlyWhenItIsComplete()
    {
        Game.Fresh();
        var net = Il2CppFishNet.Managing.NetworkManager.StartClient(7);
        var shared = (System.Collections.Generic.Dictionary<string, string>)typeof(FortifyApi).GetField("Shared", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        try
        {
            // The shared line's first field holds one digit per block owner: 0, 1, 2 read as You,
            // Benzies, Los Rojos, and 3 as Blue Tide. The sixth field is Taken, the ninth Earned,
            // the twelfth the crew name and the thirteenth its colour.
            shared["turf"] = "012312|0|-1|TURF WAR  Docks|x|3|1|2|900|3|1|Kings|4";
            Town.Run(1f);
            Assert.Equal(new[] { CrewId.You, CrewId.Benzies, CrewId.LosRojos }, Turf.Blocks.Take(3).Select(b => b.Owner));
            Assert.Equal((3, 900f, "TURF WAR  Docks", "Kings", 4), (Turf.State.Taken, Turf.State.Earned, Turf.Banner, Turf.State.CrewName, Turf.State.CrewColour));
            // Nine fields with no name or colour are still read: owners and Taken change, the
            // empty banner reads as null, and the crew name stays Kings.
            shared["turf"] = "333333|0|-1||x|5|0|0|0";
            Town.Run(1f);
            Assert.Equal((CrewId.BlueTide, 5, null, "Kings"), (Turf.Blocks[0].Owner, Turf.State.Taken, Turf.Banner, Turf.State.CrewName));
            // An eight-field line is not applied, so the owners and Taken keep the values from the
            // nine-field line.
            shared["turf"] = "000000|0|-1||x|6|0|0";
            Town.Run(1f);
            Assert.Equal((CrewId.BlueTide, 5), (Turf.Blocks[0].Owner, Turf.State.Taken));
        }
        finally { net.Stop(); }
    }

    [Fact]
    public void TheRivalCrewsAreBuiltWithTheirLooksAndRegistered()
    {
        Game.Fresh();
        Assert.Equal(new[] { "Rojo0", "Rojo1", "Rojo2", "Rojo3", "Rojo4", "RojoBoss" }, Crews.Rojos.Select(r => r.GetType().Name));
        Assert.Equal(new[] { "Tide0", "Tide1", "Tide2", "Tide3", "Tide4", "TideBoss" }, Crews.Tide.Select(r => r.GetType().Name));
        var boss = Crews.Tide[5].Appearance;
        // The Blue Tide boss must be 1.08 tall and wear a chest accessory but no head accessory.
        Assert.Equal(1.08f, boss.Height);
        Assert.Contains("Accessory.Chest", boss.Layers.Keys);
        Assert.DoesNotContain("Accessory.Head", boss.Layers.Keys);
    }

    [Fact]
    public void DevKeysWalkToACornerShowTheCrewAndStartAThreat()
    {
        Game.Fresh();
        FortifyApi.DevKeys = true;
        try
        {
            // With dev keys on, Alt+3 moves the player to within 20 units of the third spot,
            // Westside. Alt+B logs the crew and its colour, and semicolon starts a counterattack
            // there; the finally block turns the keys off again.
            Town.Press(KeyCode.Alpha3, alt: true);
            Assert.True(Vector3.Distance(Town.Me.transform.position, Town.Spots[2]) < 20f);
            Town.Press(KeyCode.B, alt: true);
            Town.Press(KeyCode.Semicolon);
            Town.Run(2f);
            Assert.Contains(Game.Log, l => l.Contains("Turf Wars dev: crew You, colour Gold"));
            Assert.Contains(Game.Log, l => l.Contains("Dev: counterattack on Westside now."));
            Assert.Contains(Town.News(), n => n.StartsWith("They're coming") && n.Contains("your Westside corner"));
        }
        finally { FortifyApi.DevKeys = false; }
    }
}
