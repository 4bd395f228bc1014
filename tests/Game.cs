// Plays the plugin loader's and the game's parts for the tests: loads the plugin as the start
// does, builds units, and resets the scene after each test.
using System;
using System.IO;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test constructs this base, so the plugin is loaded before the test body runs. Tests run one
/// at a time because of the assembly attribute above, so one test at a time uses the static loader,
/// the database singleton and Console.Out.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// This GameObject carries the plugin across tests, since Dispose spares it. Unload destroys it
    /// but leaves the field set, so Load builds a new one only if the destroyed object compares
    /// equal to null.
    /// </summary>
    private static GameObject _loader;

    protected GameTest()
    {
        Load();
    }

    protected static TotallyAccurateQualityOfLifePlugin Load()
    {
        if (_loader == null)
        {
            _loader = new GameObject("BepInEx_Manager");
            // Adding the component starts the plugin as Program.Main does, so its Awake patches
            // the game here.
            _loader.AddComponent<TotallyAccurateQualityOfLifePlugin>();
        }

        return _loader.GetComponent<TotallyAccurateQualityOfLifePlugin>();
    }

    protected static void Unload()
    {
        UnityEngine.Object.Destroy(_loader);
        // Destroy takes effect at frame end. Ending the frame here runs the plugin's OnDestroy,
        // which unpatches, before Unload returns.
        Time.EndFrame(0f);
    }

    /// <summary>Destroys what the test made and empties the database.</summary>
    public void Dispose()
    {
        DM.ContentDatabase.Instance().Factions.Clear();
        DM.ContentDatabase.Instance().UnitBlueprints.Clear();
        foreach (UnityEngine.Object obj in Resources.FindObjectsOfTypeAll<UnityEngine.Object>())
        {
            // Components are skipped and go with their GameObjects. Blueprints and factions are
            // Objects too, so they are destroyed.
            if (!(obj is Component) && obj != _loader)
                UnityEngine.Object.Destroy(obj);
        }

        Time.EndFrame(0f);
    }

    protected static void Set(object target, string field, object value)
    {
        AccessTools.Field(target.GetType(), field).SetValue(target, value);
    }

    protected static T Get<T>(object target, string field)
    {
        return (T)AccessTools.Field(target.GetType(), field).GetValue(target);
    }

    protected static UnitBlueprint Blueprint(string entityName, int id = 0, GameObject unitBase = null)
    {
        // Without an id, every blueprint gets DatabaseID 0. Two such blueprints compare equal, so
        // GetUnitBlueprint returns whichever was added first.
        return new UnitBlueprint
        {
            name = entityName,
            UnitBase = unitBase ?? new GameObject(entityName + "_Base"),
            Entity = new DatabaseEntity { Name = entityName, GUID = new DatabaseID(id) }
        };
    }

    /// <summary>A unit with its blueprint and data handler, under parent when one is given.</summary>
    protected static Unit NewUnit(string entityName, int id = 0, Transform parent = null)
    {
        GameObject unitObject = new GameObject(entityName);
        // With a parent, transform.root becomes the parent's root, and that root is what effect
        // and damage lookups search under.
        unitObject.transform.SetParent(parent);
        Unit unit = unitObject.AddComponent<Unit>();
        unit.unitBlueprint = Blueprint(entityName, id);
        unit.data = unitObject.AddComponent<DataHandler>();
        // This back-reference is what MovementHandler reads to move the unit.
        unit.data.unit = unit;
        return unit;
    }

    protected static GameObject Child(Component parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    protected static string CaptureLog(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            // Restoring Console.Out in finally keeps a throwing action from leaving later output,
            // including the plugin Logger's lines, captured.
            Console.SetOut(console);
        }

        return log.ToString();
    }
}
