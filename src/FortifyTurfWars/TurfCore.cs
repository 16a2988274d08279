/*
 * Mod entry point. On start it ties Turf's state to the shared Fortify API's load, save and unload
 * events and patches the customer handover so deals reach the Rivals board; a failed patch only
 * logs. It sets _ok once Boot runs through. While _ok holds and a game is loaded, each frame
 * advances the streets, the Turf app, the crew and the top-left banner line, and OnGUI draws the
 * war banner, then the crew editor or the corner hint. If start-up failed, updates do nothing
 * and OnGUI shows a warning box for 45 seconds after each load of the main scene.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using MelonLoader;
using S2_TW.FybCommon;
using S1UI = S1API.UI.UIFactory;
using UnityEngine;
using UI = UnityEngine.UI;

namespace FortifyTurfWars;

/// <summary>
///     Fortify Turf Wars. Crews hold the town's blocks; walk up to a crew's corner and press E
///     to take it.
///
///     <para>
///     It works on its own, and alongside Fortify Your Base and Nightlife when they're installed.
///     </para>
/// </summary>
public sealed class TurfCore : MelonMod
{
    internal static MelonLogger.Instance Log;

    private static bool _ok;

    /// <summary>
    /// The app reads this to choose between its normal screens and the NotRunning message.
    /// </summary>
    internal static bool Ok => _ok;

    public override void OnInitializeMelon()
    {
        Log = LoggerInstance;
        CreatorFix.Init(HarmonyInstance);
        try { Boot(); }
        catch (Exception e) { _ok = false; Log.Error("Turf Wars couldn't start: " + e.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer."); }
    }

    public override void OnSceneWasInitialized(int buildIndex, string sceneName)
    {
        // _arsenalTold limits this to once per session, not once per load of Main.
        if (!_arsenalTold && sceneName == "Main")
        {
            _arsenalTold = true;
            // Said once, when the first game scene loads.
            try
            {
                if (ArsenalLink.Present)
                    Log.Msg("Turf Wars: Arsenal is installed, so crews also carry its guns (" + ArsenalLink.Guns.Count + " to pick from).");
            }
            catch { }
        }
        if (!_ok && sceneName == "Main")
            _warnUntil = Time.unscaledTime + 45f;
    }
    private static bool _arsenalTold;
    private static float _warnUntil;

    private void Boot()
    {
        FortifyApi.Init(this, "FortifyTurfWars", "Turf Wars", new[] { "turf_" });
        FortifyApi.SetNotifyIcon("m1911");

        // Turf's saved state follows the shared API's load, save and unload.
        FortifyApi.AfterLoad += Turf.Load;
        FortifyApi.BeforeSave += Turf.Save;
        FortifyApi.Unloaded += Turf.Reset;

        // The Rivals board counts deals through a postfix on the customer's handover, found by
        // name. If it can't be patched, the board just doesn't count deals.
        try
        {
            var hand = AccessTools.Method(typeof(Il2CppScheduleOne.Economy.Customer), "ProcessHandover");
            // A failed lookup skips the patch quietly; only an exception is logged.
            if (hand != null)
                HarmonyInstance.Patch(hand, postfix: new HarmonyMethod(typeof(TurfCore), nameof(Handover)));
        }
        catch (Exception e) { Log.Warning("Turf Wars: the Rivals board can't count deals (" + e.Message + ")."); }

        // Set last, so an uncaught throw above leaves the mod off.
        _ok = true;
        Log.Msg("Turf Wars loaded. Walk up to a crew's corner and press E to take it. Works on its own; with Fortify Your Base and Nightlife installed too, you get the full experience.");
    }

    /// <summary>
    /// Harmony matches these parameters to ProcessHandover's by name; errors are swallowed so the
    /// game's own handover carries on.
    /// </summary>
    private static void Handover(Il2CppSystem.Collections.Generic.List<Il2CppScheduleOne.ItemFramework.ItemInstance> items, bool handoverByPlayer)
    {
        try { Rivals.HandedOver(items, handoverByPlayer); } catch { }
    }

    public override void OnUpdate()
    {
        if (!_ok) return;
        Tick();
    }

    /// <summary>
    ///     Runs every frame: the streets, the app, the crew and the top line, then the dev keys.
    /// </summary>
    private static void Tick()
    {
        // Out of a game, take our line off the game's feed, or it outlives the save it came from.
        if (!global::S2_TW.FybCommon.FortifyApi.InGame)
        {
            if (_topShown != null)
            {
                try { Schedule2.GameUi.Banner(null); } catch { }
                _topShown = null;
            }
            return;
        }
        global::S2_TW.FybCommon.FortifyApi.Frame();

        // While a crew war is running, our streets sit still.
        if (Schedule2.Game.CrewWar.Active) return;

        try
        {
            Turf.Update();
            TurfApp.Tick();
            YourCrew.Update();
            YourCrew.UpdateBands();
            TopText();
        }
        catch (Exception e) { if (Time.frameCount % 600 == 0) Log.Warning("Turf: " + e.Message); }

        // Dev keys, with left Alt held. 1-6 walk to a block's corner; B is the crew's dev look.
        if (!global::S2_TW.FybCommon.FortifyApi.DevKeys || !global::S2_TW.FybCommon.FortifyApi.KeyHeld(KeyCode.LeftAlt)) return;
        for (int i = 0; i < 6; i++)
            if (global::S2_TW.FybCommon.FortifyApi.KeyDown(KeyCode.Alpha1 + i)) Turf.DevTeleport(i);
        if (global::S2_TW.FybCommon.FortifyApi.KeyDown(KeyCode.B)) YourCrew.DevLook();
    }

    // Our HUD line goes through the game's top-left feed. It isn't built on every scene, so
    // nothing waits on it, and when it isn't there we say nothing.
    private static string _topShown;

    internal static void TopText()
    {
        // Only touch the game's feed when something's changed, not every frame.
        string want = Turf.Banner;
        // Null equals null, so an absent banner isn't cleared again every frame.
        if (want == _topShown) return;
        // _topShown moves on only when the feed reports that it took the line, so a false return
        // tries again next frame.
        try { if (Schedule2.GameUi.Banner(want)) _topShown = want; }
        catch { _topShown = want; }   // don't retry a feed that isn't built, every frame
    }

    // Never inlined: the draw stays a call of its own.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Draw()
    {
        if (!global::S2_TW.FybCommon.FortifyApi.InGame) return;
        try
        {
            // The contested banner takes space only while Turf.Banner has text.
            if (!string.IsNullOrEmpty(Turf.Banner))
            {
                var r = new Rect(Screen.width * 0.5f - 330f, 46f, 660f, 34f);
                FortifyApi.UiFill(r, new Color(0.35f, 0.04f, 0.04f, 0.8f));
                FortifyApi.UiText(r, Turf.Banner, 18, Color.white, TextAnchor.MiddleCenter, true);
            }
            // While the crew editor is open it replaces the hint.
            if (YourCrew.Open)
            {
                YourCrew.DrawGui();
                return;
            }
            global::S2_TW.FybCommon.FortifyApi.Hint(Turf.Hint);
        }
        catch { }
    }

    /// <summary>
    ///     Draws the crew editor or the hint while running; if the mod didn't start, shows a
    ///     warning box for a while after the game scene loads.
    /// </summary>
    public override void OnGUI()
    {
        // Draw runs only after a clean start; otherwise the warning-box path runs.
        if (_ok) { Draw(); return; }
        if (Time.unscaledTime < _warnUntil)
        {
            try
            {
                // 660 wide and centred: the left edge is half the screen width minus 330, and the
                // box is 120 down.
                var r = new Rect(Screen.width * 0.5f - 330f, 120f, 660f, 54f);
                GUI.color = new Color(1f, 0.6f, 0.4f);
                GUI.Box(r, "Turf Wars couldn't start.\nIt needs S1API (Bars fork) 3.2.3 or newer. Details are in MelonLoader/Latest.log.");
                GUI.color = Color.white;
            }
            catch { } // If this drawing fails, never crash the hook method
        }
    }
}
