using BepInEx;
using HarmonyLib;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public sealed class TotallyAccurateQualityOfLifePlugin : BaseUnityPlugin
{
    public const string PluginGuid = "meltara.totallyaccurateqol";
    public const string PluginName = "Totally Accurate Quality of Life";
    public const string PluginVersion = "2.0.0";

    private Harmony _harmony;

    private void Awake()
    {
        _harmony = new Harmony(PluginGuid);
        _harmony.PatchAll(typeof(TotallyAccurateQualityOfLifePlugin).Assembly);
        Logger.LogInfo(PluginName + " by Meltara loaded.");
    }

    private void OnDestroy()
    {
        if (_harmony != null)
        {
            // UnpatchAll with this plugin's Harmony id removes only the patches registered under it.
            // Clearing the field makes a second OnDestroy do nothing.
            _harmony.UnpatchAll(_harmony.Id);
            _harmony = null;
        }
    }
}
