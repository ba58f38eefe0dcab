using UnityEngine;

/// <summary>
/// An asteroid of an asteroid field (GameManager places them from TSector.asteroidFields). It takes
/// damage like any entity (melee weapons deal a quarter), but it only breaks when the player's geology
/// reaches requiredGeology. Mined by the player's side, it drops its ore as the field's crystal
/// crystalID and gives geology and mining XP.
/// </summary>
public class Asteroid : Entity
{
    public int asteroidFieldIndex = -1;
    public int crystalID;
    public int requiredGeology;
    public bool minable = true;

    void OnEnable()
    {
        Mining.Register(this, PChar.Char != null ? PChar.Geology(true) : 0);
    }

    void OnDisable()
    {
        Mining.Unregister(this);
    }

    protected override void Start()
    {
        base.Start();
        currHP = baseHP;
        ffSys = new FriendlyFireSystem(null, null, null); // no side: a ship that rams it hits it (Entity.OnCollisionEnter)
    }

    public void VerifyRequisite(int geology)
    {
        minable = geology >= requiredGeology;
    }

    public override bool CanDie()
    {
        return minable;
    }

    public override void Die()
    {
        if (dmgByPlayer >= baseHP * 0.2f && loots != null && PChar.Char != null)
        {
            for (int i = 0; i < loots.Count; i++)
            {
                int qnt = Mathf.RoundToInt(Random.Range(1, 4) * (1f + PChar.miningLootBonus));
                Collectible c = LootSystem.instance.InstantiateDrop(loots[i].itemType, loots[i].itemID, loots[i].rarity, transform.position, qnt);
                if (c == null) continue;
                c.asteroidFieldIndex = asteroidFieldIndex;
                c.crystalID = crystalID;
            }
            TSector sector = GameData.data.GetCurrentSector();
            PChar.EarnXP(baseHP * 0.2f, 2, sector != null ? sector.level : -1);
            PChar.GeologyUp();
        }
        loots = null;
        base.Die();
    }
}
