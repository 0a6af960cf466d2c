using System;
using System.Collections;
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

// Engine and the stand-ins keep static state, as in one game session: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LaptopMode.Tests
{
    static class Host
    {
        internal static readonly string Cfg = Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg");
        internal static StringWriter Log;

        // The game's start with the plugin loaded as the mod loader does, before the first frame;
        // cfg is the config file that the player left.
        internal static void Boot(string cfg = "")
        {
            Game.Start();
            // patches and Engine's records last as long as the process; a session starts without them
            new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
            foreach (var f in typeof(Engine).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (f.GetValue(null) is IDictionary d) d.Clear();
            typeof(Engine).GetField("decoApplied", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Engine.Current = null;
            Engine.GameSettingsSeen = false;
            Directory.CreateDirectory(Path.GetDirectoryName(Cfg));
            File.WriteAllText(Cfg, cfg);
            Console.SetOut(Log = new StringWriter());
            Chainloader.Load(typeof(Plugin).Assembly);
        }

        internal static Runner Runner => Object.FindObjectsByType<Runner>()[0];

        internal static void Press(Key k)
        {
            Keyboard.current.Press(k);
            EngineLoop.Frame();
        }

        // The player changes a setting in the game's menu: the pref, then the menu's handler.
        internal static void Menu(string pref, int v, Action<ButtonManager> handler)
        {
            PlayerPrefs.SetInt(pref, v);
            handler(Object.FindObjectsByType<ButtonManager>()[0]);
        }
    }
}
