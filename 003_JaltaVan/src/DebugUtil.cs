/*
 * The switch for the game's extra debug checks and logs; off unless a debug tool turns it on.
 */
public static class DebugUtil
{
    public static bool enabled = false;
}
