/*
 * Rotatable laser emitter that casts a ray along its local right axis each simulation tick,
 * stretches its beam sprite to the first hit, and fails the level when that hit is tagged Player.
 * Function toggles it on and off, and startOnPlay decides its state after loading, editing and
 * Reset. OnAfterReset repeats the hit placement after a reset so the beam shows the right length
 * before the next tick.
 */
using UnityEngine;

public class Laser : Actionable
{
    private float maxDistance;
    public Transform laserOrigin;
    public Transform laserEnd;
    Vector2 laserEndOffset;
    public Vector2 laserLineOffset;
    public LayerMask layermask;
    public TiledSpriteRenderer spriteRenderer;
    bool isOn;
    [FMODUnity.EventRef]
    public string sound;
    /// <summary>
    /// One-element buffer: RaycastNonAlloc stores only the first hit and allocates no new array.
    /// </summary>
    private RaycastHit2D[] hits = new RaycastHit2D[1];
    private Vector2 dir;
    bool startOnPlay = true; //is the laser on or off when the simulation is started

    public override void Initialize()
    {
        base.Initialize();
        maxDistance = 100f;
        laserEndOffset = new Vector2(0f, 0f);
        laserLineOffset = new Vector2(-0.34f, 0f);
        isOn = true;
        canRotate = true;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        startOnPlay = GUI.Toggle(new Rect(0f, sch * 0.09f, sch * 0.2f, sch * 0.05f), startOnPlay, "Start On Play");
        if (GUI.changed)
        {
            if (startOnPlay)
            {
                TurnOn();
            }
            else
            {
                TurnOff();
            }
        }
    }

    public override void SetParameters(string[] data)
    {
        startOnPlay = bool.Parse(data[0]);
        if (startOnPlay)
        {
            TurnOn();
        }
        else
        {
            TurnOff();
        }
    }

    public override string GetInfo()
    {
        return base.GetInfo() + LevelSave.paramSepChar + startOnPlay;
    }

    public override void UpdateSim()
    {
        if (!isActivated)
        {
            return;
        }
        if (isOn)
        {
            // Kept in a field so OnAfterReset can reuse the last direction.
            dir = transform.TransformDirection(Vector2.right);
            // Only colliders with z within one unit of the laser are hit.
            int hitAmmount = Physics2D.RaycastNonAlloc(laserOrigin.position, dir, hits, maxDistance, layermask, transform.position.z - 1, transform.position.z + 1);

            if (hitAmmount > 0)
            {
                if (hits[0].collider != null)
                {
                    // Beam and end point are updated only when the hit point has moved.
                    if (new Vector2(laserEnd.position.x, laserEnd.position.y) != hits[0].point)
                    {
                        // Beam length is hit distance plus laserLineOffset.x: distance 5 with
                        // offset -0.34 gives 4.66.
                        spriteRenderer.size = new Vector2(hits[0].distance + laserLineOffset.x, 1f);
                        laserEnd.position = new Vector3(hits[0].point.x + laserEndOffset.x, hits[0].point.y, laserEnd.position.z);
                    }
                    if (hits[0].collider.tag == "Player")
                    {
                        GameManager.FailedLevel();
                    }
                }
            }
            else
            {
                // With no hit the beam spans the full range: length 99.66 and an end point 100
                // units along dir.
                spriteRenderer.size = new Vector2(maxDistance + laserLineOffset.x, 1f);
                laserEnd.position = new Vector3(laserOrigin.position.x + dir.x * maxDistance + laserEndOffset.x, laserOrigin.position.y + dir.y * maxDistance, laserEnd.position.z);
            }
        }
    }

    void TurnOn()
    {
        isOn = true;
        laserEnd.gameObject.SetActive(true);
        spriteRenderer.gameObject.SetActive(true);
    }

    void TurnOff()
    {
        isOn = false;
        laserEnd.gameObject.SetActive(false);
        spriteRenderer.gameObject.SetActive(false);
    }

    //Kill player when hitting the trigger (meaning if the player gets in front of the laser while it is off)
    void OnTriggerEnter2D(Collider2D other)
    {
        if (isActivated && other.tag == "Player")
        {
            if (isOn)
            {
                GameManager.FailedLevel();
            }
        }
    }

    public override void Function(Objectt caller)
    {
        if (isOn)
        {
            TurnOff();
        }
        else
        {
            TurnOn();
        }
    }

    public override void OnAfterReset()
    {
        // Uses dir as last set by UpdateSim.
        if (isOn)
        {
            int hitAmmount = Physics2D.RaycastNonAlloc(laserOrigin.position, dir, hits, maxDistance, layermask, transform.position.z - 1, transform.position.z + 1);

            if (hitAmmount > 0)
            {
                if (hits[0].collider != null)
                {
                    if (new Vector2(laserEnd.position.x, laserEnd.position.y) != hits[0].point)
                    {
                        spriteRenderer.size = new Vector2(hits[0].distance + laserLineOffset.x, 1f);
                        laserEnd.position = new Vector3(hits[0].point.x + laserEndOffset.x, hits[0].point.y, laserEnd.position.z);
                    }
                }
            }
        }
    }

    public override void Reset()
    {
        // Restores the state chosen in the editor before the base reset.
        if (startOnPlay)
        {
            TurnOn();
        }
        else
        {
            TurnOff();
        }
        base.Reset();
    }
}
