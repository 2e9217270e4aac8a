namespace EvneDor.MiderelTrollRace2.LeaderboardOverride {
    /// <summary>
    /// The game's leaderboards; a value's name is its leaderboard key.
    /// </summary>
    public enum LeaderboardType {
        ALLTIME,
        Single,
    }
}
