using HarmonyLib;
using System;
using System.Reflection;

/// <summary>Skips SCPE's screen-space fog rendering while the main menu scene is active.</summary>
[HarmonyPatch]
internal static class MainMenuFogUiPatch
{
    /// <summary>
    /// Looks SCPE.FogRenderer up by name, so no compile-time reference to SCPE is needed. Returns
    /// null when that type is not loaded.
    /// </summary>
    private static MethodBase TargetMethod()
    {
        Type fogRenderer = AccessTools.TypeByName("SCPE.FogRenderer");
        return fogRenderer == null ? null : AccessTools.Method(fogRenderer, "Render");
    }

    /// <summary>
    /// Returning false skips the fog Render call while the main menu scene is active.
    /// </summary>
    private static bool Prefix()
    {
        return !TABSSceneManager.IsInMainMenuScene();
    }
}
