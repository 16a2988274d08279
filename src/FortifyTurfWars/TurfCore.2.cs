using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using S2_TW.FybCommon;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Persistence.Datas;
using Il2CppScheduleOne.Persistence.Loaders;
using Schedule2.Game;

namespace FortifyTurfWars
{
    public sealed class TurfCore : MelonMod
    {
        internal static MelonLogger.Instance Log;

        private static bool _ok;
        private static float _warnUntil;

        internal static bool Ok => _ok;

        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            // A failed Boot leaves _ok false. Updates then do nothing, and OnGUI shows the warning
            // box instead.
            try { Boot(); }
            catch (Exception e) { _ok = false; Log.Error("Turf Wars couldn't start: " + e.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer."); }
        }

        static bool _arsenalTold;

        public override void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
            // Told once per session, on the first load of Main.
            if (!_arsenalTold && sceneName == "Main")
            {
                _arsenalTold = true;
                try { if (ArsenalLink.Present) Log.Msg($"Turf Wars: Arsenal is installed, so crews also carry its guns ({ArsenalLink.Guns.Count} to pick from)."); } catch { }
            }
            // Each time Main loads while not running, the warning box shows for the next 45 s of
            // real time.
            if (_ok || sceneName != "Main") return;
            _warnUntil = UnityEngine.Time.unscaledTime + 45f;
        }

        void Boot()
        {
            FortifyApi.Init(this, "FortifyTurfWars", "Turf Wars", new[] { "turf_" });
            FortifyApi.SetNotifyIcon("m1911");
            FortifyApi.AfterLoad += Turf.Load;
            FortifyApi.BeforeSave += Turf.Save;
            FortifyApi.Unloaded += Turf.Reset;

            // who hands deals over, for the Rivals board. A postfix, so nothing of
            // the game's own handover can break because of it.
            try
            {
                var m = AccessTools.Method(typeof(Customer), "ProcessHandover");
                // If the method isn't found, nothing is patched. The Rivals board then just counts
                // no deals, and startup still succeeds.
                if (m != null) HarmonyInstance.Patch(m, postfix: new HarmonyMethod(typeof(TurfCore), nameof(Handover)));
            }
            catch (Exception e) { Log.Warning("Turf Wars: the Rivals board can't count deals (" + e.Message + ")."); }

            // Reached only after the save hooks are registered. A failed patch above does not stop
            // it.
            _ok = true;
            Log.Msg("Turf Wars loaded. Walk up to a crew's corner and press E to take it. Works on its own; with Fortify Your Base and Nightlife installed too, you get the full experience.");
        }


        // called after the game has handed goods over to a customer
        static void Handover(Il2CppSystem.Collections.Generic.List<ItemInstance> items, bool handoverByPlayer)
        {
            // Harmony binds postfix parameters to the patched method's parameters by name.
            // Renaming items or handoverByPlayer stops them being filled.
            try { Rivals.HandedOver(items, handoverByPlayer); }
            catch { }
        }

        public override void OnUpdate()
        {
            if (!_ok) return;
            Tick();
        }

        static void Tick()
        {
            if (!FortifyApi.InGame)
                return;
            FortifyApi.Frame();
            // the crew war takes priority and owns the screen while it runs
            if (CrewWar.Active) return;

            try
            {
                Turf.Update();
                TurfApp.Tick();
                YourCrew.Update();
                YourCrew.UpdateBands();
            }
            catch (Exception e) { if (Time.frameCount % 600 == 0) Log.Warning("Turf: " + e.Message); }

            // dev keys (hold Left Alt): 1-6 teleport to a block, B looks at your crew
            if (FortifyApi.DevKeys && FortifyApi.KeyHeld(KeyCode.LeftAlt))
            {
                // KeyCode.Alpha1 to Alpha6 are consecutive values, so i = 0..5 maps to keys 1 to 6
                // and blocks 0 to 5.
                for (int i = 0; i < 6; i++) if (FortifyApi.KeyDown(KeyCode.Alpha1 + i)) Turf.DevTeleport(i);
                if (FortifyApi.KeyDown(KeyCode.B)) YourCrew.DevLook();
            }
        }

        public override void OnGUI()
        {
            // While running, the start-up warning is never drawn.
            if (_ok) { Draw(); return; }
            if (Time.unscaledTime >= _warnUntil) return;
            try
            {
                var r = new Rect(Screen.width * 0.5f - 330f, 120f, 660f, 54f);
                GUI.color = new Color(1f, 0.6f, 0.4f);
                GUI.Box(r, "Turf Wars couldn't start.\nIt needs S1API (Bars fork) 3.2.3 or newer. Details are in MelonLoader/Latest.log.");
                GUI.color = Color.white;
            }
            catch { }
        }

        // Shows the contested-turf line, then the naming popup or the hint line.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Draw()
        {
            if (!FortifyApi.InGame)
                return;
            try
            {
                // The contested banner takes space only while Turf.Banner has text.
                if (!string.IsNullOrEmpty(Turf.Banner))
                {
                    var r = new Rect(Screen.width * 0.5f - 330f, 46f, 660f, 34f);
                    FortifyApi.UiFill(r, new Color(0.35f, 0.04f, 0.04f, 0.8f));
                    FortifyApi.UiText(r, Turf.Banner, 18, Color.white, TextAnchor.MiddleCenter, true);
                }
                // the crew-naming popup sits where the hint line sits
                if (YourCrew.Open) YourCrew.DrawGui();
                else FortifyApi.Hint(Turf.Hint);
            }
            catch { }
        }
    }
}
