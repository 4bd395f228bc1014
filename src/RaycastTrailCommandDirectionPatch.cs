/*
 * Rewrites RaycastTrail.Check's IL. It finds the first newobj of a RaycastCommand constructor,
 * then the closest earlier ldfld of deltaPos. It inserts a call to NormalizeDirection right after
 * that load, so the vector on the stack is replaced by its normalized form. If either instruction
 * cannot be found, the IL is returned unchanged and an error is logged.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using Landfall.TABS;

/// <summary>
/// Passes a normalized deltaPos as the direction of the RaycastCommand that
/// RaycastTrail.Check builds for its batched cast.
/// </summary>
[HarmonyPatch(typeof(RaycastTrail), "Check")]
internal static class RaycastTrailCommandDirectionPatch
{
    private static readonly FieldInfo DeltaPositionField = AccessTools.Field(typeof(RaycastTrail), "deltaPos");
    /// <summary>
    /// NormalizeDirection is static and takes and returns a Vector3, so the inserted call leaves
    /// the evaluation stack the same shape.
    /// </summary>
    private static readonly MethodInfo NormalizeDirectionMethod = AccessTools.Method(typeof(RaycastTrailCommandDirectionPatch), nameof(NormalizeDirection));

    private static Vector3 NormalizeDirection(Vector3 direction)
    {
        // Unity's normalized returns the zero vector when the input is too small to normalize.
        return direction.normalized;
    }

    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> code = new List<CodeInstruction>(instructions);
        int constructorIndex = -1;
        for (int i = 0; i < code.Count; i++)
        {
            ConstructorInfo constructor = code[i].operand as ConstructorInfo;
            if (code[i].opcode == OpCodes.Newobj && constructor != null && constructor.DeclaringType == typeof(RaycastCommand))
            {
                constructorIndex = i;
                break;
            }
        }

        if (constructorIndex < 0 || DeltaPositionField == null || NormalizeDirectionMethod == null)
        {
            Debug.LogError("[Totally Accurate Quality of Life] Could not locate RaycastTrail's RaycastCommand direction; the slow-motion projectile fix was not applied.");
            return code;
        }

        int deltaLoadIndex = -1;
        // Scanning backwards from the constructor picks the deltaPos load nearest to it.
        for (int i = constructorIndex - 1; i >= 0; i--)
        {
            FieldInfo field = code[i].operand as FieldInfo;
            if (code[i].opcode == OpCodes.Ldfld && field == DeltaPositionField)
            {
                deltaLoadIndex = i;
                break;
            }
        }

        if (deltaLoadIndex < 0)
        {
            Debug.LogError("[Totally Accurate Quality of Life] Could not locate RaycastTrail.deltaPos for the RaycastCommand; the slow-motion projectile fix was not applied.");
            return code;
        }

        // Placed immediately after the ldfld, the call pops the loaded vector and pushes its
        // normalized copy.
        code.Insert(deltaLoadIndex + 1, new CodeInstruction(OpCodes.Call, NormalizeDirectionMethod));
        Debug.Log("[Totally Accurate Quality of Life] Normalized the RaycastTrail batched ray direction.");
        return code;
    }
}
