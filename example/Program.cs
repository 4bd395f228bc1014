// The start: does the plugin loader's part. It adds the plugin to a GameObject, so Awake patches
// the game, lists the game methods that now carry the plugin's patches, then destroys the
// GameObject and ends the frame, so OnDestroy unpatches them.
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

internal static class Program
{
    private static void Main()
    {
        GameObject loader = new GameObject("BepInEx_Manager");
        loader.AddComponent<TotallyAccurateQualityOfLifePlugin>();
        MethodBase[] patched = PluginPatchedMethods();
        Console.WriteLine("Patched game methods: " + patched.Length);
        foreach (MethodBase method in patched)
            Console.WriteLine("  " + method.DeclaringType.FullName + "." + method.Name);

        UnityEngine.Object.Destroy(loader);
        Time.EndFrame(0f);
        Console.WriteLine("After unload: " + PluginPatchedMethods().Length + " patched.");
    }

    private static MethodBase[] PluginPatchedMethods()
    {
        return Harmony.GetAllPatchedMethods()
            .Where(method => Harmony.GetPatchInfo(method).Owners.Contains(TotallyAccurateQualityOfLifePlugin.PluginGuid))
            .OrderBy(method => method.DeclaringType.FullName + "." + method.Name)
            .ToArray();
    }
}
