/*
 * Holds a role's ShipBonus assets and passes each to the ShipBonus hook for the matching stage,
 * always at level 1. The stages are pre-bonuses and bonuses on the ship, bonuses on a character,
 * and fleet-ship bonuses. Null slots in the array are skipped. The callers decide the order of the
 * stages.
 */
using System;
using UnityEngine;

/// <summary>
/// The bonuses a ship gets for its role (GameDefinitions.shipRoleDef, set in the Predefinitions
/// asset), at level 1.
/// </summary>
[Serializable]
public class ShipRoleDefinition
{
    public string roleName = string.Empty;
    [Tooltip("Bonuses on the ship, its pilot, and (SB_FleetShipBonuses) its escorting fleet ships.")]
    public ShipBonus[] bonuses = new ShipBonus[0];

    public void ApplyPreShipBonuses(SpaceShip ss)
    {
        for (int i = 0; i < bonuses.Length; i++) {
            if (bonuses[i] != null) bonuses[i].ApplyPreBonus(ss, 1);
        }
    }

    public void ApplyShipBonuses(SpaceShip ss)
    {
        for (int i = 0; i < bonuses.Length; i++) {
            if (bonuses[i] != null) bonuses[i].ApplyBonus(ss, 1);
        }
    }

    public void ApplyCharacterBonuses(BaseCharacter character)
    {
        for (int i = 0; i < bonuses.Length; i++) {
            if (bonuses[i] != null) bonuses[i].ApplyBonus(character, 1);
        }
    }

    public void ApplyFleetShipBonuses(SpaceShip ss)
    {
        for (int i = 0; i < bonuses.Length; i++) {
            if (bonuses[i] != null) bonuses[i].ApplyFleetShipBonus(ss, 1);
        }
    }
}
