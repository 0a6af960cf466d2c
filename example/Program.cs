// The host's part: starts the game's stand-in at its title, loads the plugin as the mod loader
// does, then runs frames from typed commands, one a line.
using System;
using System.Globalization;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
const string usage = "commands: wait SECONDS | key NAME (F1..F12, Alpha1) | scene NAME | menu shadows|ao|fps|fpsfield|decorations VALUE | show";
Game.Start();
Chainloader.Load(Assembly.Load("LaptopMode"));
string line;
while ((line = Console.ReadLine()) != null)
{
    var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        if (w.Length == 2 && w[0] == "wait" && float.TryParse(w[1], out var s)) EngineLoop.Wait(s);
        else if (w.Length == 2 && w[0] == "key" && Enum.TryParse(w[1], out KeyCode k) && Enum.IsDefined(k)) Press(k);
        else if (w.Length == 2 && w[0] == "scene") SceneManager.LoadScene(w[1]);
        else if (w.Length == 3 && w[0] == "menu" && int.TryParse(w[2], out var v) && Menu(w[1], v)) { }
        else if (w.Length == 1 && w[0] == "show") Show();
        else if (w.Length > 0) Console.WriteLine(usage);
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
    }
}

// The game reads its keys through the Input System; a name that is no Input System key goes
// through the legacy input.
static void Press(KeyCode k)
{
    if (Enum.TryParse(k.ToString(), out Key key)) Keyboard.current.Press(key);
    else Input.Press(k);
}

// The player changes a setting in the game's menu: the pref is set and its handler called.
static bool Menu(string what, int v)
{
    var m = UnityEngine.Object.FindObjectsByType<ButtonManager>()[0];
    (string pref, Action call) = what switch
    {
        "shadows" => ("ShadowQuality", () => m.ChangeShadowQuality(v)),
        "ao" => ("AmbientOcclusion", m.AmbientOcclusionToggle),
        "fps" => ("MaxFPS", m.MaxFPSSliderChange),
        "fpsfield" => ("MaxFPS", m.MaxFPSInputFieldChange),
        "decorations" => ("Decorations", m.DecorationsToggle),
        _ => ((string, Action))(null, null),
    };
    if (pref == null) return false;
    PlayerPrefs.SetInt(pref, v);
    call();
    return true;
}

static void Show()
{
    Console.WriteLine(Game.Values());
    foreach (var (text, r, color) in GUI.Drawn)
        Console.WriteLine($"drawn \"{text}\" at {r.x},{r.y}{(color.a < 1 ? " (shadow)" : "")}");
}
