// Sector contents (issue 19): asteroid and debris fields, jump gates, drifting objects, armed and laden
// NPCs, loot detection, drones and the scripted NPC defeat, all placed by the game's own spawning.
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class SectorJobTests
{
    readonly ITestOutputHelper output;
    public SectorJobTests(ITestOutputHelper o) { output = o; }

    [Fact]
    public void Scratch()
    {
        try
        {
            SpaceShip ship = Harness.NewGame(3);
            TSector s = GameData.data.GetCurrentSector();
            output.WriteLine("player " + ship.transform.position + " fields " + s.asteroidFields.Count + " debris " + s.debrisFields.Count + " gates " + s.jumpGates.Count + " drift " + s.driftingObjects.Count);
            output.WriteLine("asteroids " + Object.FindObjectsOfType<Asteroid>().Length + " gates " + Object.FindObjectsOfType<JumpGateControl>().Length + " coll " + Object.FindObjectsOfType<Collectible>().Length);
            foreach (var g in s.jumpGates) output.WriteLine("gate " + g.x + "," + g.y + " -> " + g.targetX + "," + g.targetY);
            output.WriteLine("geology " + PChar.Char.geology);
        }
        finally { Harness.End(); }
    }
}
