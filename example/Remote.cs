// What a copy of the game in a sandbox is asked to do: join as a guest and play its part, or run
// a start of its own (a failed start-up, an old save). Answers come back as text.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Example;

public static class Remote
{
    public static string Do(string command)
    {
        string[] c = command.Split(' ', 2);
        switch (c[0])
        {
            case "frame": Town.Frame(); return null;
            case "guest":
                MelonLoader.MelonLogger.Tag = "    guest| ";
                Town.Build("Guest", 2);
                Town.Start();
                Town.Load("saves/Guest");
                return null;
            case "walk": Town.WalkTo(Town.Spots[int.Parse(c[1])] + new Vector3(0, 0, 2)); return Town.Hint();
            case "press": Town.Press(KeyCode.E); return null;
            case "banner": return Town.Banner();
            case "hint": return Town.Hint();
            case "app": return string.Join(" / ", Town.AppTexts());
            case "band": return Town.Colour(Town.Band());
            case "handover": Town.HandOver(int.Parse(c[1])); return null;
            case "broken": return Broken();
            case "benzies": return Benzies();
        }
        return "unknown command " + command;
    }

    // The mod started where the game's managers aren't there.
    static string Broken()
    {
        MelonLoader.MelonLogger.Tag = "    fresh| ";
        Town.Start();
        Town.Mod.OnSceneWasInitialized(1, "Main");
        Town.Frame();
        string box = string.Join(" ", Town.Screen());
        Town.Run(46f);
        return "box: " + box + "\n  after 46 s: " + (Town.Screen().Count == 0 ? "nothing drawn" : string.Join(" ", Town.Screen()));
    }

    // A fresh start of the game on an old save in which the Benzies had been pushed off every block.
    static string Benzies()
    {
        MelonLoader.MelonLogger.Tag = "    fresh| ";
        Town.Build("Host", 0);
        Town.Start();
        string folder = "saves/SaveGame_2";
        Directory.CreateDirectory(Path.Combine(folder, "Mods"));
        File.WriteAllText(Town.SaveFile(folder), JsonSerializer.Serialize(new Dictionary<string, string> { ["TurfWars"] = "{\"Owner\":[2,2,3,2,3,3]}" }));
        Town.Load(folder);
        return string.Join("\n  ", Town.News());
    }
}
