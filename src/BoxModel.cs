using Bingo;

/// <summary>
/// Settings of the obstacle boxes.
/// </summary>
public class BoxModel : Model
{
    public float obstacleRadius;
}
