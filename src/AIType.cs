/// <summary>
/// Kind of NPC, stored as an sbyte on the AI character (AICharacter.AIType). Pirates and bosses are
/// always hostile to the player; outlaws and normal ships follow faction reputation.
/// </summary>
public enum AIType : sbyte {
    Normal,
    Outlaw,
    Pirate,
    Boss
}
