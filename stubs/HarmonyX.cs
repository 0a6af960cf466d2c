// Stand-in for HarmonyX's PatchAll(Type), which Lib.Harmony lacks: it hands on to Lib.Harmony's
// class processor, which patches the methods of that one class.
using System;

namespace HarmonyLib
{
    public static class HarmonyX
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
