/*
 * Hooks TNH_Manager.HoldPointCompleted with a Harmony postfix that runs
 * EF_TnHItemStore_GlobalObject.OnHoldEnd after each call, which signals Plugin.Update to rescan
 * supply points.
 */
using EF.TnHItemStore;
using FistVR;
using HarmonyLib;
using System;
using System.Reflection;
namespace EF.HarmonyPatch.TnHItemStore
{
    public static class HoldEndEventPatch
    {
        public static void Patch(Harmony harmony)
        {
            Console.Write("TnHItemStore:HarmonyPatchInstalled.");
            MethodInfo HoldPointCompleted = typeof(TNH_Manager).GetMethod("HoldPointCompleted", BindingFlags.Public | BindingFlags.Instance);
            MethodInfo OnHoldEnd = typeof(EF_TnHItemStore_GlobalObject).GetMethod("OnHoldEnd");
            harmony.Patch(HoldPointCompleted, postfix: new HarmonyMethod(OnHoldEnd));
        }
    }
}
