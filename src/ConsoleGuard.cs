using HarmonyLib;

namespace MeldeTix;

// `pos` prints the player's position.  On a client connected to a world, typing it into the console is refused here;
// the server itself, and a game with no world, run the command as usual.
[HarmonyPatch(typeof(Terminal), nameof(Terminal.TryRunCommand))]
internal static class ConsoleGuard
{
    /// <summary>
    /// Returning false skips the game's own command handling, so the typed line is never run;
    /// returning true lets it run unchanged.
    /// </summary>
    static bool Prefix(Terminal __instance, string text)
    {
        try
        {
            // No world, or we are the server: the command does what it is meant to do.
            if (string.IsNullOrEmpty(text) || ZNet.instance == null || ZNet.instance.IsServer()) return true;

            // Only the first word is compared, so "pos" with arguments, extra spaces or tabs, or
            // in any letter case is refused just the same.
            string[] words = text.Trim().Split([' ', '\t'], System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !string.Equals(words[0], "pos", System.StringComparison.OrdinalIgnoreCase))
                return true;

            __instance.AddString("pos is turned off on this server: you are lost.");
            return false;
        }
        catch (System.Exception e)
        {
            MeldeTixPlugin.Log.LogWarning("Console guard failed: " + e.Message);
            // Returning true on failure falls back to the game's normal behaviour.
            return true; // Never keep a player out of the console because this mod misbehaved.
        }
    }
}
