/*
 * Self-targeted ore refining buff, kept on across saves. When created, the buff receives quantity,
 * turbo flag, energy drain, refine rate and skill. Rate and skill are pushed again after each ship
 * update, so the skill bonus is rechecked. AI activates it while cargo holds ore.
 */
using System;
using UnityEngine;

public class AE_Refinery : AE_BuffBased
{
    int refineRate; // Max per second
    int refineSkill;
    protected bool turbo;

    protected override bool showBuffIcon { get { return isPlayer; } }

    public AE_Refinery(int newRate, int newSkill)
    {
        this.targetIsSelf = true;
		this.saveState = true;
        this.refineRate = newRate;
        this.refineSkill = newSkill;
    }

    protected override bool AfterInstantiateBuffGO()
    {
        this.buffGO.GetComponent<BuffRefinery>().qnt = this.qnt;
        this.buffGO.GetComponent<BuffRefinery>().turbo = this.turbo;
        this.AddEnergyChange(1);
        ApplyEffects();
        return true;
    }

    void ApplyEffects()
    {
        int bonus = 0;
        // A player with OreRefining adds 10 to both: rate 5 and skill 20 become 15 and 30.
        if (this.isPlayer && PChar.Char.SK[(int)Skill.SkillID.OreRefining] == 1) bonus = 10;
        this.buffGO.GetComponent<BuffRefinery>().refineRate = refineRate + bonus;
        this.buffGO.GetComponent<BuffRefinery>().refineSkill = refineSkill + bonus;
    }

    public override void AfterShipUpdate()
    {
        base.AfterShipUpdate();
        if (this.buffGO != null) ApplyEffects();
    }

    public override void AfterActivate()
    {
        this.ShowBuffIconGO(this.qnt > 1 ? this.qnt.ToString("0") : string.Empty, 0);
    }

    public override bool ShouldBeActivated(AIControl aiControl)
    {
        return ss.cs.HasAnyOreInShipCargo();
    }
}
