using HarmonyLib;
using UnityEngine;

namespace MeldeTix;

// When the local player dies, the position is recorded as a death marker.
[HarmonyPatch(typeof(Player), "OnDeath")]
internal static class PlayerOnDeathPatch
{
    static void Prefix(Player __instance)
    {
        // Other players' deaths also run through OnDeath on this client; only the local player's
        // death is recorded.
        if (__instance == null || __instance != Player.m_localPlayer || MeldeTixPlugin.Instance == null) return;

        MeldeTixPlugin.Instance.RecordDeath(__instance.transform.position);
    }
}

// When one of this player's graves is destroyed, the nearest death marker goes with it.
// The grave's owner and position are read from its ZDO while it is still there.
[HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.OnZDODestroyed))]
internal static class GraveDestroyedPatch
{
    /// <summary>
    /// Prefabs are compared by stable hash, computed once here rather than on every destroyed
    /// object.
    /// </summary>
    static readonly int Tombstone = "Player_tombstone".GetStableHashCode();

    static void Prefix(ZDO zdo)
    {
        // A throw in a Prefix here would come back into the game's own code.
        try
        {
            // OnZDODestroyed fires for every networked object, so non-graves are filtered out
            // first, before any other lookup.
            if (zdo == null || zdo.GetPrefab() != Tombstone || MeldeTixPlugin.Instance == null) return;

            // Only where there is a local player: a dedicated server never sets m_localPlayer
            // and would otherwise look at every grave in its world.
            if (Player.m_localPlayer == null || Game.instance == null) return;

            // Only the player's own grave.
            long mine = Game.instance.GetPlayerProfile().GetPlayerID();
            // A grave carries its owner's player id; 0 is the default when none is stored.
            if (zdo.GetLong(ZDOVars.s_owner, 0L) != mine) return;

            MeldeTixPlugin.Instance.GraveEmptied(zdo.GetPosition());
        }
        catch (System.Exception e) { MeldeTixPlugin.Instance?.LogGraveProblem(e); }
    }
}
