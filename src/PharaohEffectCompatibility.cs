/*
 * Shared checks for the Pharaoh patches. One recognizes a Pharaoh effect by "E_Pharaoh" in its
 * GameObject name. The other calls a rig unusual when leg data is missing, fewer than four
 * rigidbodies have positive mass, or those rigidbodies average under one mass unit.
 */
using System;
using UnityEngine;
using Landfall.TABS;

internal static class PharaohEffectCompatibility
{
    internal static bool IsPharaohEffect(Component component)
    {
        return component != null && component.gameObject.name.IndexOf("E_Pharaoh", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    internal static bool HasUnusualRig(Unit unit)
    {
        if (unit == null)
            return false;

        DataHandler dataHandler = unit.GetComponentInChildren<DataHandler>();
        if (dataHandler == null)
            return false;

        bool missingLegData = dataHandler.legLeft == null || dataHandler.legRight == null;
        RigidbodyHolder holder = dataHandler.GetComponent<RigidbodyHolder>();
        Rigidbody[] rigs = holder != null ? holder.AllRigs : null;
        // With no rigidbody array, only the missing leg data decides.
        if (rigs == null || rigs.Length == 0)
            return missingLegData;

        float totalMass = 0f;
        int validRigs = 0;
        for (int i = 0; i < rigs.Length; i++)
        {
            if (rigs[i] == null || rigs[i].mass <= 0f)
                continue;

            totalMass += rigs[i].mass;
            validRigs++;
        }

        // Example: positive masses 0.5, 0.5, 0.8 and 1.2 average 0.75, so tinyRigs is true.
        bool tinyRigs = validRigs > 0 && totalMass / validRigs < 1f;
        return missingLegData || validRigs < 4 || tinyRigs;
    }

}
