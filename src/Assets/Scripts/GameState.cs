/// <summary>
/// 一局的状态
/// </summary>
public enum GameState
{
    /// <summary>
    /// Set by Init and kept until the opening deal ends.
    /// </summary>
    ToBegin,
    /// <summary>
    /// The only state in which player clicks are handled.
    /// </summary>
    InGame,
    /// <summary>
    /// Set on a win, on ending the game and on a bomb blowing. Clicks are then ignored.
    /// </summary>
    Over,
}
