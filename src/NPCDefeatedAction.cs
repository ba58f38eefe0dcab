/// <summary>
/// What a scripted NPC does once NPCDefeatVerify finds it beaten.
/// </summary>
public enum NPCDefeatedAction
{
    None,
    WarpAway
}
