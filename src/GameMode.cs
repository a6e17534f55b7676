/// <summary>
/// How the current level is played. Challenge levels are Normal with a challenge set on their level data.
/// </summary>
public enum GameMode
{
    Normal,
    Endless
}
