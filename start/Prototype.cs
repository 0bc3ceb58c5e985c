using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The small prototype scene for Ship.cs: a floor (layer 9), the hovercraft with its Ship component
/// flying along +z, two layer-10 obstacles ahead of it, and the score text.
/// </summary>
static partial class Scene
{
    public static void BuildPrototype()
    {
        // Floor: top face at y = 0, 200 wide, from z = -100 to 4900.
        Transform level = Child(null, "Level").transform;
        for (int i = 0; i < 5; i++)
        {
            Box(level, "Floor" + i, Floor, new Vector3(0f, -0.5f, 400f + i * 1000f), new Vector3(200f, 1f, 1000f), false);
        }

        // Obstacles ahead. The craft speeds up from rest, and its forward ray (3 units, layer 10) only
        // sees a box while it moves less than 3 units a frame, so they stand close: an unsteered craft
        // reaches the first one after about 1.3 s (about 2 units a frame) and the run ends there.
        Box(level, "Obstacle0", Obstacle, new Vector3(0f, 5f, 80f), new Vector3(10f, 10f, 4f), false);
        Box(level, "Obstacle1", Obstacle, new Vector3(20f, 5f, 160f), new Vector3(10f, 10f, 4f), false);

        GameObject hover = Child(null, "Hovercraft", new Vector3(0f, 3f, 0f), Player);
        hover.AddComponent<Rigidbody>();
        BoxCollider col = hover.AddComponent<BoxCollider>();
        col.size = new Vector3(2f, 1f, 2f);
        // Child 0 is the model the ship banks.
        Child(hover.transform, "Model");
        ParticleSystem explosion = Particles(null, "Explosion");

        RectTransform canvas = Ui(null, "Canvas", new Vector2(1920, 1080));
        Text score = Label(canvas, "TextScore", "0");

        Camera cam = Add<Camera>(hover.transform, "Main Camera");
        cam.transform.localPosition = new Vector3(0f, 3f, -10f);
        cam.gameObject.tag = "MainCamera";

        Ship ship = hover.AddComponent<Ship>();
        // The hover lift scales with jumpForce / 4 (zero gives none), and a jump pushes up with
        // jumpForce against gravity: 40 lifts the craft over the obstacles and holds it about 3 units
        // over the floor otherwise.
        ship.jumpForce = 40f;
        // Sideways force per unit of steering: enough to clear the first obstacle with a touch held
        // from the start.
        ship.turnSpeed = 20f;
        ship.p_explosion = explosion;
        ship.t_score = score;
    }
}
