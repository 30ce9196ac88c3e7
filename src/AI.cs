/*
 * Walks a prop back and forth along x between its start position and walkLimit units to the right
 * once activated, and fails the level when the player enters its trigger. Activate switches
 * physics and movement on or off together, and walkLimit is edited in the properties panel and
 * saved as one extra value after the base info.
 */
using UnityEngine;

public class AI : Prop
{
    public float startPos;
    private int walkLimit;
    private float moveSpeed;
    private float xDir;

    public bool canMove;
	public GameObject eyes;

    void Awake()
    {
        selectionCollider = GetComponent<BoxCollider2D>();
        startPos = transform.position.x;
        walkLimit = 3;
        moveSpeed = 200;
        canMove = false;
        // Stays kinematic until activated so gravity and collisions don't move it while idle.
        GetComponent<Rigidbody2D>().isKinematic = true;
    }

    public override void Activate(bool activate)
    {
        base.Activate(activate);
        GetComponent<Rigidbody2D>().isKinematic = !activate;
        canMove = activate;
        // Re-captures the start so the patrol begins where the prop now stands, and at that spot
        // Move picks xDir 1 straight away.
        startPos = transform.position.x;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        GUI.Label(new Rect(0, sch * 0.09f, (sch * 0.2f), (sch * 0.05f)), "WalkLimit: " + walkLimit);

        if(GUI.Button(new Rect(sch * 0.25f, sch * 0.09f, sch * 0.05f, sch * 0.05f), ">"))
        {
            walkLimit += 1;
        }
        if (GUI.Button(new Rect(sch * 0.2f, sch * 0.09f, sch * 0.05f, sch * 0.05f), "<"))
        {
            // Keeps walkLimit at least 1: from 1, 1 - 1 = 0 fails the test and the value stays.
            if(walkLimit - 1 > 0)
            {
                walkLimit -= 1;
            }
        }
    }

    public override void SetParameters(string[] data)
    {
        walkLimit = int.Parse(data[0]);
    }

    public override string GetInfo()
    {
        char ch = LevelSave.paramSepChar;
        return base.GetInfo() + ch + walkLimit;
    }

    void Update()
    {
        if (canMove)
        {
            Move();
        }
    }

    void Move()
    {
        // Example: with startPos 2 and walkLimit 3 it turns left near x 5 and right near x 2, each
        // within 0.2.
        if (Utilities.ValuesAlmostEqual(transform.position.x, startPos + walkLimit, 0.2f))
        {
            xDir = -1;
			eyes.transform.localScale = new Vector3 (-1, 1, 1);
        }
        if (Utilities.ValuesAlmostEqual(transform.position.x, startPos, 0.2f))
        {
            xDir = 1;
			eyes.transform.localScale = new Vector3 (1, 1, 1);
        }

        GetComponent<Rigidbody2D>().velocity = new Vector2(xDir * moveSpeed * Time.deltaTime, GetComponent<Rigidbody2D>().velocity.y);
    }

    public override void Reset () {
		//nothing
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(other.tag == "Player")
        {
            GameManager.FailedLevel();
        }
    }

}
