/// <summary>
/// The first three kinds carry a rarity in par2 (Station sets it by quest rank).
/// Item: par1 cargo item type, par2 and par3 the item. Weapon: par1 weapon index (-1 picked by
/// level), par2 rarity. Equipment: par1 equipment id, par2 rarity. Credits and Experience: par1
/// amount. Reputation: par1 faction (-1 the quest's faction), par2 amount.
/// </summary>
public enum QuestRewardType
{
    Item,
    Weapon,
    Equipment,
    Credits,
    Experience,
    Reputation
}
