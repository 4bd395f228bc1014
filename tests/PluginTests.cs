/*
 * Checks that loading the plugin patches 32 game methods, that unloading removes them all, and
 * that a stale instance's teardown leaves a reloaded plugin's patches in place.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Xunit;

public class PluginTests : GameTest
{
    private static int PatchedCount()
    {
        // Counts only patches whose owners include the plugin's id, so patches made by any other
        // owner are ignored.
        return Harmony.GetAllPatchedMethods().Count(method =>
            Harmony.GetPatchInfo(method).Owners.Contains(TotallyAccurateQualityOfLifePlugin.PluginGuid));
    }

    [Fact]
    public void LoadPatchesAll32GameMethodsAndDestroyRemovesThem()
    {
        Assert.Equal(32, PatchedCount());
        TotallyAccurateQualityOfLifePlugin first = Load();
        Unload();
        Assert.Equal(0, PatchedCount());

        // A second OnDestroy of the unloaded plugin leaves the reloaded plugin's patches alone.
        Load();
        // OnDestroy is non-public, so it is invoked through reflection on the first, already
        // destroyed instance.
        typeof(TotallyAccurateQualityOfLifePlugin).GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(first, null);
        Assert.Equal(32, PatchedCount());
    }
}
