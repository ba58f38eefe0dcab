/// <summary>
/// GameDataInfo.gameMode as a name: 0 the normal game, 1 the arena, 2 mother base (starts with 5000
/// more credits and buys faction gear without reputation).
/// </summary>
public enum GameMode
{
    Normal,
    Arena,
    MotherBase
}
