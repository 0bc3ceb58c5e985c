using UnityEngine;

/// <summary>
/// A short fixed track along +z (no track generator is part of the game's code): floor boxes on
/// layer 9 with their top at y = 0, obstacles (10) beside the ship's line for near misses, a boost pad
/// (14), a ramp (16), a pattern trigger (23), an exit point with its gates and exit trigger (22), an
/// entry point, a warp gate (29), decorations, and walls across the track near its end.
/// The ship starts at (0, 8, 0) and flies at x = 0 unless steered, 300 units a second (900 boosted).
/// </summary>
static partial class Scene
{
    static void BuildTrack(Transform inGame)
    {
        Transform track = Child(inGame, "Track").transform;

        // 2000 wide (orbs are placed up to 400 to either side, and steering is fast), 1 thick, 1000
        // long each, from z = -500 to 15500.
        for (int i = 0; i < 16; i++)
        {
            Box(track, "Floor" + i, Floor, new Vector3(0f, -0.5f, i * 1000f), new Vector3(2000f, 1f, 1000f), false);
        }

        Transform sector = Child(track, "Sector1").transform;

        // Triggers and walls are 40 deep: a boosted or warping ship moves up to about 30 units per
        // fixed step, and contacts are only seen where the boxes overlap at a step.

        Box(sector, "PatternTrigger", PatternTrigger, new Vector3(0f, 25f, 400f), new Vector3(2000f, 50f, 40f), true);

        // Near misses: the faces are 15 units from the ship's line (the near-miss rays reach 20).
        Box(sector, "Obstacle0", Obstacle, new Vector3(25f, 10f, 700f), new Vector3(20f, 20f, 20f), false);
        Box(sector, "Obstacle1", Obstacle, new Vector3(-25f, 10f, 1400f), new Vector3(20f, 20f, 20f), false);

        // Tall enough to reach the hovering ship (its box spans y 7..9).
        GameObject boost = Box(sector, "BoostPad", BoostLayer, new Vector3(0f, 6f, 1000f), new Vector3(40f, 12f, 40f), true);
        boost.AddComponent<Boost>();

        Box(sector, "Ramp", Ramp, new Vector3(0f, 1f, 1800f), new Vector3(40f, 2f, 40f), true);

        // Entry points: one stands turned on its side and rotates upright, one rises and sinks, once
        // the ship is 1100..1400 units away; each is put back once the ship is 1100 past it.
        GameObject entry = Child(sector, "EntryPoint", new Vector3(-150f, 20f, 2200f));
        entry.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
        entry.AddComponent<EntryPoint>().animation = EntryAnimation.RotateToZero;
        Child(entry.transform, "EntryPointArt");
        GameObject mover = Child(sector, "EntryPointMove", new Vector3(150f, 20f, 2600f));
        EntryPoint moving = mover.AddComponent<EntryPoint>();
        moving.animation = EntryAnimation.MoveTo;
        moving.movePos = new Vector3(150f, 60f, 2600f);

        GameObject ring = Child(sector, "RotatingRing", new Vector3(150f, 40f, 2200f));
        ring.AddComponent<RotateSelf>().rotateAxis = new Vector3(0f, 0f, 10f);

        // The exit point: its own trigger closes the gates (children 0 and 1) behind the ship; the
        // exit trigger (layer 22) just after it ends the sector.
        GameObject exit = Box(sector, "ExitPoint", ExitPointLayer, new Vector3(0f, 25f, 3000f), new Vector3(2000f, 50f, 40f), true);
        Box(exit.transform, "GateLeft", ExitPointLayer, new Vector3(-200f, 0f, 0f), new Vector3(20f, 50f, 20f), false);
        Box(exit.transform, "GateRight", ExitPointLayer, new Vector3(200f, 0f, 0f), new Vector3(20f, 50f, 20f), false);
        Box(exit.transform, "ExitTrigger", ExitTrigger, new Vector3(0f, 0f, 50f), new Vector3(2000f, 50f, 40f), true);
        exit.AddComponent<ExitPoint>();

        Box(track, "PatternTrigger2", PatternTrigger, new Vector3(0f, 25f, 3400f), new Vector3(2000f, 50f, 40f), true);

        // The warp gate: WarpGate registers itself with WarpPoint and closes when the ship passes.
        GameObject warpHolder = Child(track, "WarpPoint", new Vector3(0f, 0f, 3800f));
        GameObject gate = Box(warpHolder.transform, "WarpGate", Warp, new Vector3(0f, 20f, 0f), new Vector3(200f, 40f, 40f), true);
        gate.AddComponent<WarpGate>();

        // The terrain holds the warp: created after the gate, so its Start finds the gate registered
        // when it sets the target (z = 5000, sector 3) and arms it.
        TerrainManager terrain = Add<TerrainManager>(track, "TerrainManager");
        terrain.maxSector = 5;
        terrain.dome = Add<Renderer>(terrain.transform, "Dome");
        terrain.dome.material = BlankMaterial("Dome");
        terrain.warpSector = 3;
        terrain.warpDistance = 5000f;

        // Walls across the whole track: a run ends at the first, or at the second when an
        // invincibility power-up lets it through.
        Box(track, "Wall", Obstacle, new Vector3(0f, 20f, 11000f), new Vector3(2000f, 40f, 40f), false);
        Box(track, "EndWall", Obstacle, new Vector3(0f, 20f, 14000f), new Vector3(2000f, 40f, 40f), false);
    }
}
