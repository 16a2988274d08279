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
    static bool _up;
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
    }
}

public class JobTests
{
    [Fact]
    public void StartLogsAndAFailedStartShowsTheWarningBox()
    {
        Game.Fresh();
        Assert.Contains(MelonLoader.MelonLogger.History, l => l.Contains("Turf Wars loaded."));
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
        System.IO.File.WriteAllText(Town.SaveFile(folder), "{\"TurfWars\":\"{\\\"Owner\\\":[0,\"}");
        Town.Load(folder);
        Assert.Equal(CrewId.BlueTide, Turf.Blocks[2].Owner);
    }

    [Fact]
    public void SixBlocksAreBuiltFromTheMapWithTheStartingOwners()
    {
        Game.Fresh();
        Assert.Equal(Town.Names, Turf.Blocks.Select(b => b.Name));
        Assert.Equal(new[] { CrewId.Benzies, CrewId.LosRojos, CrewId.BlueTide, CrewId.LosRojos, CrewId.BlueTide, CrewId.Benzies }, Turf.Blocks.Select(b => b.Owner));
    }

    [Fact]
    public void DailyIncomeAddsAQuarterOnlyWithAllSix()
    {
        Game.Fresh();
        for (int i = 0; i < 5; i++) Turf.Blocks[i].Owner = CrewId.You;
        Assert.Equal(250 + 350 + 500 + 450 + 600, Turf.DailyIncome());
        Turf.Blocks[5].Owner = CrewId.You;
        Assert.Equal((int)(2950 * 1.25f), Turf.DailyIncome());
    }

    [Fact]
    public void LoadRefillsAMissingOrWrongLengthOwnerArray()
    {
        Game.Fresh();
        FortifyApi.SetData("TurfWars", "{\"Owner\":[0,0]}");
        Turf.Load();
        Assert.Equal(new[] { 1, 2, 3, 2, 3, 1 }, Turf.State.Owner);
    }

    [Fact]
    public void GuestReportsAreCreditedOnlyByTheirGrowth()
    {
        Game.Fresh();
        foreach (int total in new[] { 4, 4, 9, 2 }) FortifyApi.SendRequest("turf_moved", "Guest;123456;" + total);
        Town.Run(3f);
        Assert.Equal(9, Turf.State.Moved["Guest"]);
    }

    [Fact]
    public void TheAppFallsBackToAPlainPageWhenItsScreenCantBeBuilt()
    {
        Game.Fresh();
        UnityEngine.Object.Destroy(Resources.GetBuiltinResource<Font>("Arial.ttf"));
        Resources.BuiltinFonts.Remove("Arial.ttf");
        try
        {
            var app = new TurfApp();
            var container = new GameObject("Container");
            typeof(TurfApp).GetMethod("OnCreatedUI", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(app, new object[] { container });
            var texts = container.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text).ToList();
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
        try { Assert.Same(Town.Me, World.NearestPlayer(Vector3.zero)); }
        finally { Town.Me.Health.IsAlive = true; }
        var off = new Vector3(900, 0, 900);
        Assert.True(World.RingPoint(off, 10f, 20f, out var at));
        Assert.Equal(off, at);
    }

    [Fact]
    public void TheRivalsBoardSurvivesItsWireFormatAndSkipsBrokenEntries()
    {
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        var rows = new System.Collections.Generic.List<Rivals.Row> { new() { Name = "Host", Blocks = 2, Taken = 3, Moved = 40 }, new() { Name = "Guest", Moved = 7 } };
        string line = (string)typeof(Rivals).GetMethod("Serialize", flags).Invoke(null, new object[] { rows });
        var back = (System.Collections.Generic.List<Rivals.Row>)typeof(Rivals).GetMethod("Parse", flags).Invoke(null, new object[] { line + "|Broken~1" });
        Assert.Equal(new[] { "Host~2~3~40", "Guest~0~0~7" }, back.Select(r => $"{r.Name}~{r.Blocks}~{r.Taken}~{r.Moved}"));
    }
}
