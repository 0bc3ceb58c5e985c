using UnityEngine;
using Bingo;

/// <summary>
/// Sector progress of the level and the colour of each sector. LevelView reads the colours with
/// index sector - 1; sectors past the table start it over.
/// </summary>
public class LevelModel : Model
{
    public int sector = 1;
    public float sectorLength = 2000f;

    public Color[] sectorColors = new Color[]
    {
        new Color(0.15f, 0.55f, 1f, 1f),
        new Color(1f, 0.27f, 0f, 1f),
        new Color(0.6f, 0.2f, 1f, 1f),
        new Color(0.1f, 0.9f, 0.5f, 1f),
        new Color(0.95f, 1f, 0f, 1f)
    };

    public Color[] skyColors = new Color[]
    {
        new Color(0.1f, 0.2f, 0.45f, 1f),
        new Color(0.45f, 0.15f, 0.05f, 1f),
        new Color(0.25f, 0.1f, 0.45f, 1f),
        new Color(0.05f, 0.35f, 0.25f, 1f),
        new Color(0.4f, 0.4f, 0.05f, 1f)
    };

    public Color GetSectorColor(int index)
    {
        return GetColor(sectorColors, index);
    }

    public Color GetSkyColor(int index)
    {
        return GetColor(skyColors, index);
    }

    private Color GetColor(Color[] colors, int index)
    {
        int wrapped = index % colors.Length;
        if (wrapped < 0)
        {
            wrapped += colors.Length;
        }
        return colors[wrapped];
    }
}
