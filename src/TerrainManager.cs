using UnityEngine;

/// <summary>
/// The track's terrain: number of sector patterns, the sky dome tinted per sector, and the warp
/// target of the track's warp trigger.
/// </summary>
public class TerrainManager : MonoSingleton<TerrainManager>
{
    public int maxSector = 5;
    public Renderer dome;

    // Sector and z position the warp trigger sends the ship to.
    public int warpSector;
    public float warpDistance;

    void Start()
    {
        WarpPoint.SetWarpTarget(warpSector, warpDistance);
        WarpPoint.EnableWarp(true);
    }

    public void ChangeDomeColor(Color color)
    {
        dome.material.color = color;
    }
}
