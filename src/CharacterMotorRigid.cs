/*
 * Moves a Rigidbody along the world z axis from left and right input. Update reads input into
 * movementAvailable and moveVector, and FixedUpdate turns that state into velocity changes. Moving
 * accelerates only below maxVelocity; releasing both keys applies a braking push until speed drops
 * to 0.5.
 */
using UnityEngine;

public class CharacterMotorRigid : MonoBehaviour 
{
    private bool movementAvailable;
    private Vector3 moveVector = Vector3.zero;
    public float moveSpeed = 50f;
    public float maxVelocity = 6f;
    public float drag = 2.5f;
    public float jumpSpeed = 5f;

	void Start () 
    {
	    
	}
	
	void Update () 
    {
        KeyboardInput();
	}

    

    void FixedUpdate()
    {
        if (movementAvailable)
        {
            if (GetComponent<Rigidbody>().velocity.magnitude < maxVelocity)
            {
                // In FixedUpdate, Time.deltaTime returns the fixed step. At 0.02 s with moveSpeed
                // 50, that adds 1 unit of velocity per step along moveVector. moveVector.y is
                // included here, so the jump value only acts while a move key is held.
                GetComponent<Rigidbody>().AddForce(moveVector * Time.deltaTime * moveSpeed, ForceMode.VelocityChange);
            }
        }
        if (!movementAvailable)
        {
            if (GetComponent<Rigidbody>().velocity.magnitude > 0.5f)
            {
                // Takes the sign of the velocity along the object's local z and pushes the
                // opposite way along world z. With drag 2.5 and a 0.02 s step, that is 0.05 per
                // step.
                GetComponent<Rigidbody>().AddForce(new Vector3(0, 0, 
                    Mathf.Sign(transform.InverseTransformDirection(GetComponent<Rigidbody>().velocity).z) * -1f) * 
                    Time.deltaTime * drag, ForceMode.VelocityChange);
            }
        }
    }

    public void KeyboardInput()
    {
        if (InputManager.GetButtonDown("MoveLeft"))
        {
            movementAvailable = true;
            moveVector.z = -1f;
        }
        if (InputManager.GetButtonDown("MoveRight"))
        {
            movementAvailable = true;
            moveVector.z = 1f;
        }
        if (InputManager.GetButtonUp("MoveRight") || InputManager.GetButtonUp("MoveLeft"))
        {
            // After one key is released, movement continues if the other key is still held, and
            // left takes priority for direction. When neither key is held, the z value is not
            // applied because movement is off.
            movementAvailable = InputManager.GetButton("MoveLeft") || InputManager.GetButton("MoveRight");
            moveVector.z = InputManager.GetButton("MoveLeft") ? -1f : 1f;
        }
        // JUMP PHYSICS
        if (Input.GetKeyDown(KeyCode.Space))
        {
            moveVector.y = 10f;
        }
        if (Input.GetKeyUp(KeyCode.Space))
        {
            moveVector.y = 0f;
        }
    }
}
