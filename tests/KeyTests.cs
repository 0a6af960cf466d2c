/*
 * Drives the plugin's keys through whole frames: each test boots a fresh session, runs frames,
 * presses keys that count for the next frame only, and then checks Engine.Current, the saved
 * config, the log and what the last frame drew.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace LaptopMode.Tests
{
    public class KeyTests
    {
        [Fact]
        public void F8CyclesPresetsSavesEachAndShowsBanner()
        {
            Host.Boot();
            // This first frame applies the default preset, balanced, so the first F8 moves on from
            // it to potato.
            EngineLoop.Frame();
            foreach (var (id, label) in new[] { ("potato", "Potato"), ("off", "Off (game's own settings)"), ("balanced", "Balanced") })
            {
                Host.Press(Key.F8);
                Assert.Equal(id, Engine.Current.Id);
                Assert.Contains("Preset = " + id + "\n", File.ReadAllText(Host.Cfg));
                Assert.Contains("applied " + label + ": scale", Host.Log.ToString());
                Assert.Contains(GUI.Drawn, d => d.text == "Laptop Mode: " + label);
            }
            // The banner outlasts the last press by more than 2.4 s of frame time and is gone
            // before 2.6 s.
            EngineLoop.Wait(2.4f);
            Assert.Contains(GUI.Drawn, d => d.text == "Laptop Mode: Balanced");
            EngineLoop.Wait(0.2f);
            Assert.DoesNotContain(GUI.Drawn, d => d.text.StartsWith("Laptop Mode"));
        }

        [Fact]
        public void FpsCounterDrawsTheRateAndF9HidesAndShowsIt()
        {
            Host.Boot();
            EngineLoop.Wait(1.1f);     // past the first half-second window, at balanced's cap
            Assert.Equal(new[] { "60 FPS", "60 FPS" }, GUI.Drawn.Select(d => d.text));
            var (shadow, text) = (GUI.Drawn[0], GUI.Drawn[1]);
            // The shadow is drawn first, one pixel right of and below the text, at 0.6 alpha.
            Assert.Equal((Screen.width - 111f, 7f, 0.6f), (shadow.rect.x, shadow.rect.y, shadow.color.a));
            Assert.Equal((Screen.width - 112f, 6f, 1f), (text.rect.x, text.rect.y, text.color.a));
            Host.Press(Key.F9);
            Assert.Empty(GUI.Drawn);
            Assert.Contains("ShowFps = false\n", File.ReadAllText(Host.Cfg));
            Host.Press(Key.F9);
            Assert.Equal(2, GUI.Drawn.Count);
        }

        [Fact]
        public void LogsTheAverageFpsEvery30Seconds()
        {
            Host.Boot();
            EngineLoop.Wait(29.9f);
            Assert.DoesNotContain("fps avg", Host.Log.ToString());
            // By now 60.1 s have passed in all, so exactly two 30-second averages are logged.
            EngineLoop.Wait(30.2f);
            Assert.Equal(2, Regex.Matches(Host.Log.ToString(), @"fps avg 60\.0 over 30 s \(balanced\)").Count);
        }

        [Fact]
        public void KeyWithNoInputSystemNameIsSeenThroughTheLegacyInput()
        {
            Host.Boot("[Keys]\nCyclePreset = Alpha1");
            EngineLoop.Frame();
            // Alpha1 has no Key member, so this press goes through the legacy Input, which is
            // cleared again at the end of the frame that reads it.
            Input.Press(KeyCode.Alpha1);
            EngineLoop.Frame();
            Assert.Equal("potato", Engine.Current.Id);
        }

        [Fact]
        public void SelectWrapsBelowTheFirstPreset()
        {
            Host.Boot();
            // Going below index 0 wraps to the last preset, off.
            Host.Runner.Select(-1, false);
            Assert.Equal("off", Engine.Current.Id);
        }

        [Fact]
        public void WhileTestingTheChoiceIsNotSaved()
        {
            Host.Boot();
            EngineLoop.Frame();
            Host.Runner.testing = true;
            Host.Press(Key.F8);
            // The preset still switches, but the config keeps the balanced it held.
            Assert.Equal("potato", Engine.Current.Id);
            Assert.Contains("Preset = balanced\n", File.ReadAllText(Host.Cfg));
        }
    }
}
