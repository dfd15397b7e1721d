namespace CalleRio
{
    /// <summary>
    /// Where the player's subscription stands. User saves only whether it is active, so a restart
    /// reloads None (0) or ClientVerified (1).
    /// </summary>
    public enum SubscriptionState
    {
        None = 0,
        ClientVerified = 1,
        ServerVerified = 2,
        Unsubscribed = 3
    }
}
