using UnityEngine;
using UnityEngine.UI;

public class CameraBobber : MonoBehaviour
{

    private float startx;
    private float starty;

    private float staticx;
    private float staticy;

    public float speed = 1.0F;
    public float scale = 2.0f;

    private Vector3 originalPosition;

    void Start()
    {
        startx = Random.Range(1, 900);
        starty = Random.Range(1, 900);
        staticx = Random.Range(1, 900);
        staticy = Random.Range(1, 900);

        originalPosition = transform.localPosition;
    }

    void Update()
    {
        startx = startx + (Time.deltaTime * speed);
        starty = starty + (Time.deltaTime * speed);

        float x = (Mathf.PerlinNoise(startx, staticy)-.5f);
        float y = (Mathf.PerlinNoise(staticx, starty)-.5f);

        transform.localPosition = new Vector3(
            x * scale,
            y * scale,
            transform.localPosition.z
        );

    }

}
