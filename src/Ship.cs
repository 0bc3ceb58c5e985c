/*
 * Controls a hovering craft. Update reads keyboard and touch input, checks for a head-on hit and
 * refreshes the score text, while FixedUpdate turns that input into Rigidbody forces. Probes
 * downward against layer 9 handle hovering and leaving the track, and a forward probe against
 * layer 10 detects crashes. Once a crash sets isend, FixedUpdate applies no more forces, but
 * Update keeps updating the score. The first child acts as the visible model: it is hidden on a
 * crash and rolled toward the turn direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class Ship : MonoBehaviour
{
    public float speed = 90f;
    public float turnSpeed = 5f;
    public float hoverForce = 65f;
    public float hoverHeight = 3.5f;
    public float rotateSpeed = 1f;

    public float jumpForce;

    private float m_deadZone = 0.1f;

    public ParticleSystem p_system;
    public ParticleSystem p_explosion;

    public Text t_score;

    private float powerInput;
    private float turnInput;
    private Rigidbody rigidBody;
    private Transform ship;
    private float m_currTurn;
    private bool isend;
    private bool start;
    private float axis;
    private float boosTime;
    private float boostInterval =1f;
    private bool startBoost;
    private bool jump;
    private float clamp;
    private float clamp2;

    void Awake()
    {
        rigidBody = GetComponent<Rigidbody>();
        // Needs at least one child, because GetChild(0) throws otherwise.
        ship = transform.GetChild(0);
    }

    void Start () {
        boosTime = Time.time;
    }

    void Update()
    {
        // Space gives one second at speed 500, after which speed is set to 200 rather than back to
        // its starting value.
        if (Input.GetKeyDown(KeyCode.Space) && startBoost == false)
        {
            boosTime = Time.time;
            startBoost = true;
            speed = 500;
        }

        if (Input.GetKeyDown(KeyCode.Tab) && jump == false)
        {
            jump = true;
        }

        if (startBoost == true && boosTime + boostInterval < Time.time)
        {
            speed = 200;
            startBoost = false;
        }
        // Forward thrust is constant and the turn resets every frame, so a turn lasts only while a
        // touch keeps setting it.
        powerInput = 1f;
        m_currTurn = 0f;

        for (var i = 0; i < Input.touchCount; ++i)
        {
            var touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Began ||touch.phase == TouchPhase.Stationary|| touch.phase == TouchPhase.Moved)
            {
                if (touch.position.x < Screen.width / 2)
                {
                    // The axis eases toward -1 or 1 at rate deltaTime*5, which is about 0.083 of
                    // the gap per frame at 60 fps. Starting from 0 it reaches 0.083 and then about
                    // 0.16, so it passes the 0.1 dead zone on the second frame.
                    axis = Mathf.Lerp(axis, -1f, Time.deltaTime * 5.0f);
                }
                else if (touch.position.x > Screen.width / 2)
                {
                    axis = Mathf.Lerp(axis, 1f, Time.deltaTime * 5.0f);
                }

                if (Mathf.Abs(axis) > m_deadZone)
                {
                    m_currTurn = axis;
                }
            }

            if (touch.phase == TouchPhase.Ended)
            {
                axis = 0;
            }
        }

        RaycastHit hit;
        // The mask 1<<10 limits the 3-unit forward probe to layer 10, and the isend check makes
        // the crash effect fire only once.
        if (Physics.Raycast(transform.position, transform.forward, out hit, 3, (1 << 10)) && !isend)
        {
            p_explosion.transform.position = hit.point;
            p_explosion.Play();
            ship.gameObject.SetActive(false);

            Debug.Log("Hit it");
            isend = true;
            // 충돌로 인한 파괴된 기체
        }

        SetScore(transform.position.z);
    }

    void FixedUpdate()
    {
        if (isend)
        {
            return;
        }

        RaycastHit hit;
        if (Physics.Raycast(transform.position, -Vector3.up, out hit, hoverHeight, (1 << 9)))
        {
            // Lift grows as the craft sinks. With hoverHeight 3.5 and ground 1.75 below,
            // proportionalHeight is 0.5. The force is also scaled by jumpForce/4, so a zero
            // jumpForce gives no lift.
            var proportionalHeight = (hoverHeight - hit.distance) / hoverHeight;
            var appliedHoverForce = Vector3.up * proportionalHeight * hoverForce * (jumpForce /4f);
            rigidBody.AddRelativeForce(appliedHoverForce, ForceMode.Acceleration);
        }


        if (!Physics.Raycast(transform.position, -Vector3.up, out hit, hoverHeight + 10f, (1 << 9)))
        {
            // 트랙을 벗어났을 경우.
            if(!Physics.Raycast(transform.position, -Vector3.up, out hit, 50f, (1 << 9)))
            {
                // A jump is cleared only when no layer-9 ground lies within 50 units below; after
                // that, downward force and levelling take over.
                jump = false;
            }
            if(jump == false)
            {
                rigidBody.AddRelativeForce(-Vector3.up * (jumpForce /4f), ForceMode.Force);
                rigidBody.rotation = Quaternion.Lerp(rigidBody.rotation, Quaternion.Euler(Vector3.zero), Time.fixedDeltaTime * 5f);
            }
        }

        if(jump == true)
        {
            rigidBody.AddForce(Vector3.up * jumpForce, ForceMode.Force);
        }


        var force = new Vector3((m_currTurn )* turnSpeed, 0, powerInput * speed);
        rigidBody.AddRelativeForce(force);

        // clamp2 becomes a 50-degree roll about z, signed by the turn direction, and is applied to
        // the model on top of a fixed 180-degree yaw.
        if (m_currTurn != 0)
        {
            if (m_currTurn > 0)
            {
                clamp = 15f;
                clamp2 = 50f;
            }
            else if (m_currTurn < 0)
            {
                clamp = -15f;
                clamp2 = -50f;
            }
            
        }
        else
        {
            clamp = 0f;
            clamp2 = 0f;
        }

        var rot = new Vector3(0, clamp, 0);
        var rot2 = new Vector3(0, 180, clamp2);

        ship.localRotation = Quaternion.Lerp(ship.localRotation, Quaternion.Euler(rot2), Time.fixedDeltaTime * 5f);
    }

    void SetScore(float score)
    {
        // n0 rounds to a whole number with group separators, so a z of 12345.6 shows as 12,346
        // under an English culture.
        t_score.text = string.Format("{0:n0}", Mathf.RoundToInt(score));
    }
}
