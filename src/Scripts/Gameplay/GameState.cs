/// <summary>
/// The game's phase: waiting to start, in play, or over.
/// </summary>
public enum GameState {
    WAITING,
    PLAYING,
    OVER
}
