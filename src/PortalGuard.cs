using System;
using HarmonyLib;

namespace MeldeTix;

// On a client, refuses the removal of a portal that someone else built.
// The owner is the creator stored on the portal's ZDO; a portal with no
// recorded creator, or one of the player's own, is removed as usual.

[HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Remove))]
internal static class PortalGuard
{
    static bool Prefix(WearNTear __instance)
    {
        try
        {
            // Servers and games without a local player skip the check, and the removal goes ahead.
            if (ZNet.instance == null || ZNet.instance.IsServer() || Player.m_localPlayer == null) return true;
            // Only pieces with a TeleportWorld component are portals; every other piece is removed
            // as usual.
            if (__instance == null || __instance.GetComponent<TeleportWorld>() == null) return true;

            ZNetView view = __instance.GetComponent<ZNetView>();
            // Without a valid network view there is no creator to read, so the removal is allowed.
            ZDO zdo = view != null && view.IsValid() ? view.GetZDO() : null;
            if (zdo == null) return true;

            long owner = zdo.GetLong(ZDOVars.s_creator, 0L);
            // A creator of 0 means none was recorded.
            if (owner == 0L || owner == Player.m_localPlayer.GetPlayerID()) return true;

            Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                "This portal belongs to someone else.");
            // Returning false skips the game's Remove, so the portal stays.
            return false;
        }
        catch (Exception e)
        {
            MeldeTixPlugin.Log.LogWarning("Portal guard failed: " + e.Message);
            return true;
        }
    }
}
