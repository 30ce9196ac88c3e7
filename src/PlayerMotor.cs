///<summary>
/// Handles the overall physics of the player so the character defies gravity and moves around.
///</summary>
using UnityEngine;
using System.Collections.Generic;

	/// <summary>
	/// Moves the player in fixed simulation steps: UpdateInput caches input, UpdateSimulation runs
	/// UpdateSim (ray probing, jump, gravity, collision clamping, squash scaling), and
	/// DisplayLerpedState and RestoreFixedUpdateState interpolate the drawn position between steps.
	/// </summary>
	[Debug]
	public class PlayerMotor : MonoBehaviour
	{
		public const int MAXFALLINGVELOCITY = -20;
		public const float MAXJUMPVELOCITY = 8.9f;

		[FMODUnity.EventRef]
		public string jumpSound;
		[FMODUnity.EventRef]
		public string jumpLandSound;
		[FMODUnity.EventRef]
		public string running;
		/// <summary>
		/// Looping sound created from running in Start and attached to this transform so it follows
		/// the player; runParam holds its "run" parameter.
		/// </summary>
		public FMOD.Studio.EventInstance runEvn;
		public FMOD.Studio.ParameterInstance runParam;

		//Key Variables
		public Vector2 velocity = Vector2.zero;
		/// <summary>
		/// Pending vertical launch set by Jump; UpdateJump applies any non-zero y on the next step
		/// and clears it. velocity is 100 times the per-step displacement: UpdateMotorNew moves by
		/// velocity * 0.01, so velocity.y 8.9 moves 0.089 units.
		/// </summary>
		public Vector2 reserveVelocity = Vector2.zero;
		/// <summary>
		/// Extra per-step displacement from ModifyVelocity (recentring after a squash or stretch,
		/// riding a moving floor, pushing out of walls); zeroed at the start of every
		/// ModifyVelocity and added to the position unscaled.
		/// </summary>
		public Vector2 objectsDelta = Vector2.zero;
		/// <summary>
		/// Horizontal velocity is input times this, with no acceleration; it also normalizes the
		/// animator's xVel.
		/// </summary>
		public float moveSpeed;

		//State Checkers
		private bool disableMovement = false;
		/// <summary>
		/// Found in Awake; its half-size feeds TriggerRadiusX and TriggerRadiusY. Climb and
		/// ContollerMode switch it off while the player is in transit.
		/// </summary>
		BoxCollider2D triggerCollider;

		/// <summary>
		/// Set by JumpInternal; a press only starts a jump while this is false. It is cleared on
		/// release after the ghost time, after a reserved jump, and by Climb(false).
		/// </summary>
		public bool jump;
		/// <summary>
		/// Rebuilt by each ModifyVelocity call, which sets it false and then true only when the
		/// closest floor is reached.
		/// </summary>
		public bool grounded;

		public SkinnedMeshRenderer skinnedMeshObject;
		public GameObject sprite;

		public Material flattenMat;

		//Static Instance

		public static PlayerMotor instance;

		//Animator
		private Animator animator;

		/// <summary>
		/// Listeners per event, filled by AddListener and invoked from JumpInternal (jumped) and
		/// ModifyVelocity (hitGround).
		/// </summary>
		public delegate void EventDelegate();
		public static Dictionary<events, EventDelegate> eventHandler;

		public enum events
		{
			hitGround,
			jumped
		}

		/// <summary>
		/// Creates the dictionary on first use and seeds a missing key with null so += can combine
		/// onto it; adding the same method twice makes it run twice per event.
		/// </summary>
		public static void AddListener(events evnt, EventDelegate method)
		{
			if (eventHandler == null)
			{
				eventHandler = new Dictionary<events, EventDelegate>();
			}

			if (!eventHandler.ContainsKey(evnt))
			{
				eventHandler.Add(evnt, null);
			}

			eventHandler[evnt] += method;
		}

		/// <summary>
		/// True from press until release of Action, not a one-frame pulse.
		/// </summary>
		private static bool actionInput = false;
		/// <summary>
		/// Latest Horizontal axis value, read into velocity.x on each simulation step.
		/// </summary>
		private static float horizontalInput = 0;
		/// <summary>
		/// UpdateInput picks down over up over held; UpdateJump resets up to na once handled, and
		/// down to na when it starts a jump.
		/// </summary>
		public enum JumpInput 
		{
			down,
			up,
			held,
			na
		}
		public JumpInput jumpInput;
		/// <summary>
		/// Positions after the latest and the previous step. DisplayLerpedState blends them, and
		/// RestoreFixedUpdateState returns the transform to currentState so the next step does not
		/// start from an interpolated position.
		/// </summary>
		private Vector3 currentState;
		private Vector3 previousState;

		/// <summary>
		/// Incremented by every JumpInternal call, including reserved and buffered jumps.
		/// </summary>
		public static int jumpCount = 0;

		//Extra variables
		public float heightRadius;
		/// <summary>
		/// Current half-size of the body; ModifyVelocity shrinks the radii when squeezed and grows
		/// them back by 0.01 per step toward the defaults captured in Awake.
		/// </summary>
		public float widthRadius;
		private float heightRadiusDefault;
		private float widthRadiusDefault;

		//Height constants
		public static float TriggerRadiusX 
		{ 
			// Half the trigger box size, e.g. a width of 1.2 gives 0.6.
			get 
			{ 
				return instance.triggerCollider.size.x * 0.5f; 
			} 
		}

		public static float TriggerRadiusY
		{
			get
			{
				return instance.triggerCollider.size.y * 0.5f;
			}
		}

		public static float PlayerHeightRadius
		{
			get
			{
				return instance.heightRadius;
			}
		}

		public static Transform Transform
		{
			get
			{
				return instance.transform;
			}
		}
		/// <summary>
		/// Only x is used: it keeps the sign of the last non-zero horizontal velocity, so standing
		/// still preserves the facing.
		/// </summary>
		public Vector3 lastDirection = Vector3.forward;

		// Body ray origins
		public Transform[] bodyRayPositions = new Transform[12];
		/// <summary>
		/// Indices into bodyRayPositions, rayHits and bodyMask: four groups of three rays, where
		/// feet, sideL, head and sideR give each group's first index.
		/// </summary>
		public static class bodyRay
		{
			public const int footRight = 0;
			public const int footCenter = 1;
			public const int footLeft = 2;

			public const int sideLeftF = 3;
			public const int sideLeftC = 4;
			public const int sideLeftH = 5;

			public const int headLeft = 6;
			public const int headCenter = 7;
			public const int headRight = 8;

			public const int sideRightH = 9;
			public const int sideRightC = 10;
			public const int sideRightF = 11;

			public const int feet = 0;
			public const int sideL = 3;
			public const int head = 6;
			public const int sideR = 9;


			public const int feetCount = 3;
			public const int sideLCount = 3;
			public const int headCount = 3;
			public const int sideRCount = 3;

			public static readonly int[] feetAndHead = new int[] { footRight, footCenter, footLeft, headLeft, headCenter, headRight };
		} 
		// Body ray based on directions
		public enum bodyRayDir
		{
			/// <summary>
			/// Direction group per ray: 0 feet, 1 left, 2 head, 3 right. Several names share a
			/// value, so mapping a number back to a name is ambiguous. bodyMask holds these numbers
			/// and indexes bodyRayDirections and bodyRayCollisionMasks.
			/// </summary>
			footRight = 0, footCenter = 0, footLeft = 0,
			sideLeftF = 1, sideLeftC = 1, sideLeftH = 1,
			headLeft = 2, headCenter = 2, headRightj = 2,
			sideRightH = 3, sideRightC = 3, sideRightF = 3
			//Body ray directions, multiple ray origins use the same direction

		}
		/// <summary>
		/// One direction per group; a direction with |y| exactly 1 is measured against
		/// heightRadius, any other against widthRadius.
		/// </summary>
		public Vector2[] bodyRayDirections = new Vector2[4];

		//Body ray object collision layers
		public LayerMask[] bodyRayCollisionMasks = new LayerMask[4];

		//Body ray layer masks (to avoid duplicates)
		public int[] bodyMask = new int[12];

		//Body ray hit informations
		public Hit[] rayHits = new Hit[12];

		public int rayDetectionDistance = 3;//the raycast distance finding something

		//temp variables for ray hits
		public RaycastHit2D[] tempHits = new RaycastHit2D[2];//the temp raycast hit arrays when finding a surface

		/// <summary>
		/// SetPlayerHeightRadius and SetPlayerWidthRadius scale this to twice the radius, so the
		/// ray origins move with the body's size.
		/// </summary>
		public Transform raycastPoints;//Where all the raycasts points are

		//What surfaces are closest to the player on each side
		public int closestSurIndxL, closestSurIndxR, closestSurIndxU, closestSurIndxD;

		/// <summary>
		/// Every static accessor reads instance, which this constructor sets, so they act on
		/// whichever PlayerMotor was constructed last.
		/// </summary>
		public PlayerMotor()
		{
			instance = this;
		}

		void Start()
		{
			runEvn = FMODUnity.RuntimeManager.CreateInstance(running);
			runEvn.getParameter("run", out runParam);

			FMODUnity.RuntimeManager.AttachInstanceToGameObject(runEvn, transform, null);

			runEvn.start();
		}


		void Awake()
		{
			// Movement starts disabled; UpdateSim skips the motor until DisableMovement(false),
			// Climb(false) or ContollerMode(true) enables it.
			disableMovement = true;
			animator = gameObject.GetComponentInChildren<Animator>();

			triggerCollider = GetComponent<BoxCollider2D>();

			// The inspector radii become the targets that squash recovery grows back toward.
			heightRadiusDefault = heightRadius;
			widthRadiusDefault = widthRadius;

			velocity = Vector2.zero;

			scw = Screen.width;
			sch = Screen.height;

			skinnedMeshObject.sortingLayerID = SortingLayer.NameToID("Layer20");
			skinnedMeshObject.sortingOrder = 10;

			flattenMat.SetFloat("_Depth", 12);
		}
		#region Sudo API

		public static void ResetMotor()
		{
			Hands.DetachAll();
		}

		public static bool Grounded()
		{
			return instance.grounded;
		}

		public static bool IsJump()
		{
			return (instance.jump);
		}

		public static bool IsUserMovementDisabled()
		{
			return instance.disableMovement;
		}

		public static void DisableMovement(bool value)
		{
			DisableMovement(value, true);
		}

		/// <summary>
		/// With clearAnimation, xVel is zeroed so a stopped player does not keep the run blend; the
		/// check skips an inactive animator.
		/// </summary>
		public static void DisableMovement(bool value, bool clearAnimation)
		{
			instance.disableMovement = value;
			if(clearAnimation && instance.animator && instance.animator.isActiveAndEnabled)
			{
				instance.animator.SetFloat("xVel", 0); 
			}
		}

		public static void Freeze(bool value)
		{
		}

		/// <summary>
		/// currentState is set too, so a following RestoreFixedUpdateState keeps the new position
		/// instead of snapping back.
		/// </summary>
		public static void SetPosition(Vector3 pos)
		{	
			Utilities.DebugLog("SET POSITION:  " + pos);
			instance.transform.position = pos;
			instance.currentState = pos; 
			instance.flattenMat.SetFloat("_Depth", pos.z);
		}

		public static void SetParent(Transform parent)
		{		
			instance.transform.parent = parent;
		}

		public void SetDepth(float depth)
		{
			flattenMat.SetFloat("_Depth", depth);
		}
		public static void Move(Vector3 distance)
		{
			instance.transform.position += distance;	
		}

		/// <summary>
		/// Same formula UpdateMotorNew applies: velocity.x 5 and objectsDelta.x 0.02 give 0.07.
		/// </summary>
		public static float GetXDeltaMovement()
		{
			return instance.velocity.x * 0.01f + instance.objectsDelta.x;
		}

		public static float GetYDeltaMovement()
		{
			return instance.velocity.y * 0.01f + instance.objectsDelta.y;
		}

		/// <summary>
		/// Mathf.Sign returns 1 for 0, so before any horizontal movement (lastDirection.x starts at
		/// 0) this reports 1.
		/// </summary>
		public static int GetLastLookDirection()
		{
			return (int)Mathf.Sign(instance.lastDirection.x);
		}

		public static Vector2 GetPosition()
		{
			return instance.transform.position;
		}

		public static Vector3 GetPosition3()
		{
			return instance.transform.position;
		}

		public static bool IsGrounded()
		{
			return instance.grounded;
		}

		/// <summary>
		/// -1 when the last ModifyVelocity kept no ceiling, including steps where a squash cleared
		/// closestSurIndxU.
		/// </summary>
		public static int ClosetToHeadInstanceID()
		{
			if(instance.closestSurIndxU != -1)
			{
				return instance.rayHits[instance.closestSurIndxU].instanceID;
			}

			return -1;
		}

		public static int ClosestToFeetInstanceID()
		{
			if(instance.closestSurIndxD != -1)
			{
				return instance.rayHits[instance.closestSurIndxD].instanceID;
			}

			return -1;
		}

		//TEST
		[Debug]
		public void Test()
		{
			Debug.Log("Test worked"); 
		}

		/// <summary>
		/// Only queues the launch; the next UpdateJump applies it whether grounded or not, and 0
		/// does nothing.
		/// </summary>
		public static void Jump(float force)
		{
			instance.reserveVelocity.y = force;
		}

		/// <summary>
		/// Climb(true) hides the player and disables input before PlayerMoveBetween takes over;
		/// MoveBetween differs by leaving xVel untouched.
		/// </summary>
		public static void ClimbBetween(Vector3 pointA, Vector3 pointB, Portal portalA, Portal portalB, Vector3 dir, float maxSpeed,  int enterSignGroupID, string enterLevel)
		{
			Climb(true); 
			PlayerMoveBetween.ClimbBetween(pointA, pointB, portalA, portalB, dir, maxSpeed, enterSignGroupID, enterLevel);
		}

		public static void MoveBetween(Vector3 pointA, Vector3 pointB, Portal portalA, Portal portalB, Vector3 dir, float maxSpeed, int enterSignGroupID, string enterLevel)
		{
			ContollerMode(false, false);
			PlayerMoveBetween.MoveBetween(pointA, pointB, portalA, portalB, dir, maxSpeed, enterSignGroupID, enterLevel);
		}

		/// <summary>
		/// Leaving also zeroes velocity and jump, so the player does not resume with the momentum
		/// held on entry.
		/// </summary>
		public static void Climb(bool state)
		{
			if(state)
			{
				Hands.EnteringPortal();
				DisableMovement(true);
				PuzzleMode.DisablePMSoft();
				instance.triggerCollider.enabled = false;
				instance.skinnedMeshObject.enabled = false;
				instance.SetDepth(instance.transform.position.z);
			}
			else
			{
				Hands.ExitingPortal();
				instance.velocity = Vector3.zero;
				instance.jump = false;
				DisableMovement(false);
				PuzzleMode.EnablePMSoft();
				instance.triggerCollider.enabled = true;
				instance.skinnedMeshObject.enabled = true;
				instance.SetDepth(instance.transform.position.z);
			}
		}

		/// <summary>
		/// Same switches as Climb, but the animation is not cleared, and velocity and jump are left
		/// as they were.
		/// </summary>
		public static void ContollerMode(bool state, bool disableGravity)
		{
			if(state)
			{
				Hands.ExitingPortal();
				DisableMovement(false, false);
				PuzzleMode.EnablePMSoft();
				instance.triggerCollider.enabled = true;
				instance.skinnedMeshObject.enabled = true;
				instance.SetDepth(instance.transform.position.z);
			}
			else
			{
				Hands.EnteringPortal();
				DisableMovement(true, false);
				PuzzleMode.DisablePMSoft();
				instance.triggerCollider.enabled = false;
				instance.skinnedMeshObject.enabled = false;
				instance.SetDepth(instance.transform.position.z);
			}
		}

		/// <summary>
		/// One poll per call; in each group the first matching test wins, so a press and release in
		/// one frame reads as down.
		/// </summary>
		public static void UpdateInput()
		{
			if(InputManager.GetButtonDown("Action"))
			{
				actionInput = true;
			}
			else if(InputManager.GetButtonUp("Action"))
			{
				actionInput = false;
			}

			if(InputManager.GetButtonDown("Jump"))
			{
				instance.jumpInput = JumpInput.down;
			}
			else if(InputManager.GetButtonUp("Jump"))
			{
				instance.jumpInput = JumpInput.up;
			}
			else if(InputManager.GetButton("Jump"))
			{
				instance.jumpInput = JumpInput.held;
			}
			else
			{
				instance.jumpInput = JumpInput.na;
			}

			horizontalInput = InputManager.GetAxis("Horizontal");
		}

		/// <summary>
		/// Call before UpdateSimulation so the step continues from the last simulated position.
		/// </summary>
		public static void RestoreFixedUpdateState()
		{
			instance.transform.position = instance.currentState;
		}

		public static void UpdateSimulation()
		{
			instance.UpdateSim();
		}

		/// <summary>
		/// PlayerMoveBetween.UpdateMovement runs even while movement is disabled, and the snapshot
		/// is taken after it, so scripted moves are interpolated too.
		/// </summary>
		private void UpdateSim()
		{
			if(!disableMovement)
			{
				UpdateMotorNew();
			}
			PlayerMoveBetween.UpdateMovement(); 
		
			previousState = currentState;
			currentState = transform.position;
		}

		/// <summary>
		/// alpha 0 shows previousState and 1 shows currentState; 0.25 draws the player a quarter of
		/// the way between them.
		/// </summary>
		public static void DisplayLerpedState(float alpha)
		{
			instance.transform.position = Vector3.Lerp(instance.previousState, instance.currentState, alpha);
		}
		#endregion

		#region Set player size
		void DetectSurroundings()
		{
			// Refreshes rayHits for every probe before UpdateJump and ModifyVelocity read them;
			// only colliders within 1 of the player's z count.
			for(int i=0;i<bodyRayPositions.Length;i++)
			{
				//Hit detection result

				rayHits[i].hitCount = Physics2D.RaycastNonAlloc(bodyRayPositions[i].position,
				                                                 bodyRayDirections[bodyMask[i]], 
				                                                 tempHits, 
				                                                 rayDetectionDistance, 
				                                                 bodyRayCollisionMasks[bodyMask[i]],
				                                                 transform.position.z + 1,
				                                                 transform.position.z - 1);
																 
				// With no hit, only hitCount changes and the other fields keep their earlier
				// values.
				if(rayHits[i].hitCount > 0)
				{
					// tempHits has two slots, so at most two floor hits are stored per ray.
					if(bodyMask[i] == 0)// feet rays record every hit
					{
						rayHits[i].instanceID = tempHits[0].collider.gameObject.GetInstanceID();

						for(int j=0;j<rayHits[i].hitCount;j++)
						{
							rayHits[i].dynamicObject[j] = DynamicObject.GetDynamicObject(tempHits[j].collider.gameObject.GetInstanceID());

							rayHits[i].hits[j] = tempHits[j];
							rayHits[i].UpdateDistances(j, Mathf.Abs(bodyRayDirections[bodyMask[i]].y) == 1 ? heightRadius :widthRadius);

							Debug.DrawRay(bodyRayPositions[i].position, bodyRayDirections[bodyMask[i]] * rayHits[i].hits[j].distance);
						}
					}
					else
					{
						// Side and head rays keep only the first hit; its instanceID is what
						// ClosetToHeadInstanceID reports.
						rayHits[i].instanceID = tempHits[0].collider.gameObject.GetInstanceID();

						rayHits[i].dynamicObject[0] = DynamicObject.GetDynamicObject(rayHits[i].instanceID);

						rayHits[i].hits[0] = tempHits[0];
						rayHits[i].UpdateDistances(0, Mathf.Abs(bodyRayDirections[bodyMask[i]].y) == 1 ? heightRadius :widthRadius); // set distance

						Debug.DrawRay(bodyRayPositions[i].position, bodyRayDirections[bodyMask[i]] * rayHits[i].hits[0].distance);
					}
				}
			}
		}

		/// <summary>
		/// Scaling y by twice the radius moves the head and feet origins, e.g. 0.8 gives a scale of
		/// 1.6.
		/// </summary>
		public void SetPlayerHeightRadius(float value)
		{
			heightRadius = value;
			raycastPoints.localScale = new Vector3(raycastPoints.localScale.x, value * 2, raycastPoints.localScale.z);
		}

		public void SetPlayerWidthRadius(float value)
		{
			widthRadius = value;	
			raycastPoints.localScale = new Vector3(value * 2, raycastPoints.localScale.y, raycastPoints.localScale.z);
		}
		#endregion

		#region Jump

		public void UpdateJump()
		{
			// A test override becomes a reserved jump of 15, consumed by the check just below in
			// the same call.
			if(overrideJump)
			{
				Jump(15);
				overrideJump = false;
			}


			// A reserved launch replaces input handling for this step, and the return skips
			// release handling; clearing jump lets the next press jump.
			if(reserveVelocity.y != 0)
			{
				JumpInternal(reserveVelocity.y);
				reserveVelocity.y = 0;
				jump = false;
				return;
			}

			if(jumpInput == JumpInput.down)
			{
				// Coyote time: with jumpGhostTime 0.1 and leftGroundTime 5.00, a press at 5.08
				// still jumps.
				if(jump == false && (grounded || (Time.time - leftGroundTime) <= jumpGhostTime))//jump
				{	
					jumpInput = JumpInput.na;
					JumpInternal(jumpForce);
			
				}	
				else
				{
					// A press that cannot jump yet is remembered for the buffer check.
					jumpPressedTime = Time.time;
				}
			}

			// Landing within jumpBuffer seconds of that press jumps; JumpInternal sets
			// jumpPressedTime to -1 so it fires once.
			if(grounded && jumpPressedTime != -1 && (Time.time - jumpPressedTime) <= jumpBuffer)
			{
				JumpInternal(jumpForce);	
			}

			if(jumpInput == JumpInput.up && (Time.time - leftGroundTime) > jumpGhostTime)//stop if falling
			{
				jump = false;
			}

			if(jumpInput == JumpInput.up)
			{	
				jumpInput = JumpInput.na;
				//max jumping
				if(velocity.y >= jumpForceInitial)
				{
					// Letting go caps the rise: with jumpForceInitial 6, a release at velocity.y
					// 10 drops it to 6, and a release at 4 changes nothing.
					velocity.y = jumpForceInitial;
				}

			}
		}

		/// <summary>
		/// Shared by every kind of jump; listeners run before the animator trigger, and jumpStartY
		/// and checkJump start a new apex measurement.
		/// </summary>
		private void JumpInternal(float force)
		{
			velocity.y = force;
			jump = true;
			jumpPressedTime = -1;

			if(eventHandler != null && eventHandler.ContainsKey(events.jumped))
			{
				eventHandler[events.jumped]();
			}

			jumpStartY = transform.position.y;
			checkJump = false;
			animator.SetTrigger("Jump");
			jumpCount ++;
		} 

		/// <summary>
		/// Tuning and timers in velocity units and Time.time seconds; jumpPressedTime -1 means no
		/// buffered press.
		/// </summary>
		public float jumpStartY = 0;
		public bool checkJump = false;
		public float jumpForce = 0;
		public float jumpForceInitial = 0;
		public float jumpBuffer = 0;
		public float jumpGhostTime = 0;
		public float jumpPressedTime = 0;
		public float leftGroundTime = 0;

		#endregion

		#region Update stuff/Gravity
		/// <summary>
		/// One step. Rays are refreshed before UpdateJump and ModifyVelocity read rayHits, gravity
		/// is added after the jump, and the position moves only after collisions have clamped the
		/// displacement.
		/// </summary>
		private Vector3 UpdateMotorNew()
		{
			// N toggles statToggle; J, K, L, semicolon, quote and U set the target frame rate, and
			// -1 means the platform default.
			if(Input.GetKeyDown(KeyCode.N))
			{
				statToggle = !statToggle;
			}

			if(Input.GetKeyDown(KeyCode.J))
			{
				Application.targetFrameRate = 90;
			}

			if(Input.GetKeyDown(KeyCode.K))
			{
				Application.targetFrameRate = 60;
			}

			if(Input.GetKeyDown(KeyCode.L))
			{
				Application.targetFrameRate = 30;
			}		

			if(Input.GetKeyDown(KeyCode.Semicolon))
			{
				Application.targetFrameRate = 15;
			}

			if(Input.GetKeyDown(KeyCode.Quote))
			{
				Application.targetFrameRate = 5;
			}

			if(Input.GetKeyDown(KeyCode.U))
			{
				Application.targetFrameRate = -1;
			}

			// Captured before this step changes them, for the landing animation and landing
			// strength.
			bool lastGrounded = grounded;
			float lastVelY = velocity.y;

			DetectSurroundings();

			UpdateJump();

			// Once per airborne phase, when velocity.y is about to turn negative, jumpH records
			// the height gained since jumpStartY.
			if(!grounded && 
				Mathf.Sign(velocity.y + gravity * 0.01f * 0.01f) == -1 && 
				checkJump == false)
			{
				jumpH = transform.position.y - jumpStartY;
				checkJump = true;
			}

			//Apply gravity core
			velocity.y += gravity * 0.01f;

			// Input 0.5 with moveSpeed 6 gives 3; overrideDirection adds a test bias.
			velocity.x = (horizontalInput + overrideDirection) * moveSpeed;


			// ModifyVelocity works on per-step displacement in world units, comparable with ray
			// distances; dividing by 0.01 restores velocity, so a fall clamped to 0 leaves
			// velocity.y 0.
			velocity = ModifyVelocity(velocity * 0.01f);
			velocity = velocity / 0.01f;
		
			//Apply movement
			Vector3 delta = new Vector3(velocity.x * 0.01f + objectsDelta.x, velocity.y * 0.01f + objectsDelta.y);
			// objectsDelta is already in world units per step, so it is added unscaled.
			transform.position += delta;

			//Animate
			animator.SetFloat("xVel", Mathf.Abs(velocity.x) / moveSpeed);
			animator.SetFloat("yVel", velocity.y);
			animator.SetBool("Grounded", grounded);
			animator.SetBool("LastFrameGrounded", lastGrounded);

			//LANDED
			if(!lastGrounded && grounded)
			{
				//Fall velocity percentage
				float fvpct = lastVelY == 0 ? 0 : 1 - Mathf.Clamp01(Mathf.Abs(lastVelY) / 14);

				// 1 for the softest landing down to 0 for falls of 14 or faster; lastVelY -7 gives
				// 0.5.
				animator.SetFloat("yLandVel", fvpct);
			}

			if(velocity.x == 0)
			{
	            sprite.transform.rotation = Quaternion.Euler(0, 0, 0);
			}
			else
			{
				// Turns the sprite 90 degrees about y toward the movement direction.
				sprite.transform.rotation = Quaternion.Euler(0f, 90f * Mathf.Sign(velocity.x), 0f);
			}

			//last look direction
			if(velocity.x != 0)
			{
				lastDirection.x = Mathf.Sign(velocity.x);
			}

			return delta;
		}

		#endregion

		#region Detect Objects in player's body
		/// <summary>
		/// Added as gravity * 0.01 to velocity.y each step; -30 lowers it by 0.3.
		/// </summary>
		public float gravity;
		public float jumpH = 0f;
		//Test variables
		public bool overrideJump = false;
		[Range(-1,1)]
		public float overrideDirection = 0f;

		/// <summary>
		/// Clamps this step's displacement against the surfaces found by DetectSurroundings,
		/// rebuilding grounded, objectsDelta and the closest indices, applying squash and stretch,
		/// and firing hitGround or stamping leftGroundTime on ground transitions.
		/// </summary>
		private Vector2 ModifyVelocity(Vector2 upcomingVel)
		{
			bool wasGrounded = grounded;

			grounded = false;


			bool upcomingYModified = false;
			bool upcomingXModified = false;

			Vector2 newVel = Vector2.zero;
			objectsDelta = Vector2.zero;

			//Reset closest surfaces found
			closestSurIndxD = -1;
			closestSurIndxU = -1;
			closestSurIndxR = -1;
			closestSurIndxL = -1;

		
			// One pass over each group's three rays; -1 in a closest index means no surface on
			// that side.
			for(int i=0;i<3;i++)
			{
				//Check rays 0 - 2 (feet) for collisions and find which one is closest
				if(rayHits[bodyRay.feet + i].hitSomething)
				{
					int rayIndx = bodyRay.feet + i;

					for(int j=0;j<rayHits[rayIndx].hitCount;j++)
					{
						// Keeps the floor hit with the largest upcoming distance value; index
						// records which of the ray's hits it was.
						if(closestSurIndxD == -1 || rayHits[rayIndx].disToSurUpcoming[j] > rayHits[closestSurIndxD].DisToSurUpcoming)
						{
							if(rayHits[rayIndx].dynamicObject[j] != null)
							{

								if(rayHits[rayIndx].dynamicObject[j].isPlatform)
								{
									// Platforms count only when the hit lies below the feet
									// (within 0.01), so the player passes up through them.
									if(rayHits[rayIndx].hits[j].point.y < transform.position.y - heightRadius + 0.01f)
									{
										closestSurIndxD = rayIndx;
										rayHits[rayIndx].index = j;					
									}
								}
								else
								{
									closestSurIndxD = rayIndx;
									rayHits[rayIndx].index = j;
								}
							}
							else
							{
								closestSurIndxD = rayIndx;
								rayHits[rayIndx].index = j;
							}
						}
					}
				}

				//Check rays 6 - 8 (head) for collisions and find which one is closest
				if(rayHits[bodyRay.head + i].hitSomething)
				{
					// Head and side groups compare only each ray's DisToSurUpcoming, not separate
					// hits.
					if(closestSurIndxU == -1 || rayHits[bodyRay.head + i].DisToSurUpcoming > rayHits[closestSurIndxU].DisToSurUpcoming)
					{
						closestSurIndxU = bodyRay.head + i;
					}
				}

				//Check rays 3 - 5 (left side) for collisions and find which one is closest
				if(rayHits[bodyRay.sideL + i].hitSomething)
				{
					if(closestSurIndxL == -1 || rayHits[bodyRay.sideL + i].DisToSurUpcoming > rayHits[closestSurIndxL].DisToSurUpcoming)
					{
						closestSurIndxL = bodyRay.sideL + i;
					}
				}
					
				//Check rays 9 - 11 (right side) for collisions and find which one is closest
				if(rayHits[bodyRay.sideR + i].hitSomething)
				{
					if(closestSurIndxR == -1 || rayHits[bodyRay.sideR + i].DisToSurUpcoming > rayHits[closestSurIndxR].DisToSurUpcoming)
					{
						closestSurIndxR = bodyRay.sideR + i;
					}
				}
			}
		
			float pyScale = -1;
		

			//rays 6,7 and 8 = head
			//rays 0 1 and 2 = feet
			//IF VERTICAL SCALING
		
			if(closestSurIndxU != -1 && closestSurIndxD != -1)
			{
				// Half the gap between ceiling and floor is the radius that fits: a ceiling at 3.0
				// and a floor at 1.4 give 0.8.
				pyScale = (rayHits[closestSurIndxU].GetPointYUpcoming() - rayHits[closestSurIndxD].GetPointYUpcoming()) * 0.5f;

				//Scaled too small
				if(pyScale <= 0.6f)
				{
					GameManager.FailedLevel();
				}
			
				// Centres the body between the surfaces: with that example the midpoint is 2.2, so
				// a player at y 2.0 gets objectsDelta.y 0.2. Clearing both indices skips the floor
				// and ceiling code, so grounded stays false while squeezed.
				if(pyScale < heightRadiusDefault)
				{	
					//Get middle point and hit point down
					float midPoint = rayHits[closestSurIndxD].GetPointYUpcoming() + (rayHits[closestSurIndxU].GetPointYUpcoming() - rayHits[closestSurIndxD].GetPointYUpcoming()) * 0.5f;
	
					//Move our y position to adjust to new scale
					objectsDelta.y = midPoint - transform.position.y;

					//apply physics change
					SetPlayerHeightRadius(pyScale);
				
					upcomingVel.y = 0;
				

					//Disable floor and roof as we got a collision
					closestSurIndxD = -1;
					closestSurIndxU = -1;

					upcomingYModified = true;
					Debug.Log("scale 1 " + pyScale);
				}
				else if(heightRadius < heightRadiusDefault)//If something is above our head BUT we are already scaled
				{
					//Stretch back up
					float attemptStretch = Mathf.Clamp(heightRadius + 0.01f, 0, heightRadiusDefault);

					//Get middle point and hit point down
					float midPoint = rayHits[closestSurIndxD].GetPointYUpcoming() + (rayHits[closestSurIndxU].GetPointYUpcoming() - rayHits[closestSurIndxD].GetPointYUpcoming()) * 0.5f;
	
					//Move our y position to adjust to new scale
					objectsDelta.y = midPoint - transform.position.y;

					//apply physics change
					SetPlayerHeightRadius(attemptStretch);
					// Once there is room, grows 0.01 per step while staying centred, e.g. 0.80 to
					// 0.81.
					Debug.Log("Scale 2 " + attemptStretch);

				}
			}

			// pyScale stays -1 whenever head and feet did not both find a surface; the 0.01 growth
			// becomes an upward shift of the same amount.
			if(heightRadius < heightRadiusDefault && pyScale == -1) //IF no vertical rays hit, stretch back
			{
				float attemptStretch = Mathf.Clamp(heightRadius + 0.01f, 0, heightRadiusDefault);

				objectsDelta.y = attemptStretch - heightRadius;
				
				SetPlayerHeightRadius(attemptStretch);
				Debug.Log("Scale 3");
			}



			float pxScale = -1;

			//IF HORIZONTAL SCALING
			if(closestSurIndxR != -1 && closestSurIndxL != -1)
			{
				// Horizontal counterpart; the level fails at 0.1 or less.
				pxScale = (rayHits[closestSurIndxR].GetPointXUpcoming() - rayHits[closestSurIndxL].GetPointXUpcoming()) * 0.5f;

				//Scaled too small
				if(pxScale <= 0.1f)
				{
					GameManager.FailedLevel();
				}
			
				if(pxScale < widthRadiusDefault)
				{	
					//Get middle point between left and right hit points
					float midPoint = rayHits[closestSurIndxL].GetPointXUpcoming() + (rayHits[closestSurIndxR].GetPointXUpcoming() - rayHits[closestSurIndxL].GetPointXUpcoming()) * 0.5f;

				
					//Move our x position to adjust to new scale
					objectsDelta.x = midPoint - transform.position.x;

					//apply physics change
					SetPlayerWidthRadius(pxScale);
				
					upcomingVel.x = 0;

					//Disable both walls as we got a collision
					closestSurIndxR = -1;
					closestSurIndxL = -1;

					upcomingXModified = true;
					Debug.Log("scale 1 " + pxScale);
				}
				else if(widthRadius < widthRadiusDefault)//If something is at our sides BUT we are already scaled
				{
					//Stretch back out
					float attemptStretch = Mathf.Clamp(widthRadius + 0.01f, 0, widthRadiusDefault);

					//Get middle point between left and right hit points
					float midPoint = rayHits[closestSurIndxL].GetPointXUpcoming() + (rayHits[closestSurIndxR].GetPointXUpcoming() - rayHits[closestSurIndxL].GetPointXUpcoming()) * 0.5f;

					//Move our x position to adjust to new scale
					objectsDelta.x = midPoint - transform.position.x;

					//apply physics change
					SetPlayerWidthRadius(attemptStretch);
					Debug.Log("Scale 2 " + attemptStretch);
				}
			}

			// The growth shifts the body right by the same amount.
			if(widthRadius < widthRadiusDefault && pxScale == -1) //IF no horizontal rays hit, stretch back
			{
				float attemptStretch = Mathf.Clamp(widthRadius + 0.01f, 0, widthRadiusDefault);
				objectsDelta.x = attemptStretch - widthRadius;
				
				SetPlayerWidthRadius(attemptStretch);
				Debug.Log("Scale 3");
			}

			//HANDLE IF FOOTED ON CLOSEST
			if(closestSurIndxD != -1)
			{
				//Determine upcoming hit to surface
				int j = rayHits[closestSurIndxD].index;

				// Lands when the step would reach the floor, or when already resting on it and not
				// rising. Otherwise vertical motion is left to the later checks.
				if(upcomingVel.y <= rayHits[closestSurIndxD].DisToSurUpcoming || (rayHits[closestSurIndxD].DisToSur == 0 && upcomingVel.y <= 0))
				{
					if(rayHits[closestSurIndxD].DisToSur < 0)//Landed below surface
					{
						newVel.y = rayHits[closestSurIndxD].DisToSurUpcoming > 0f ? 0f : rayHits[closestSurIndxD].DisToSurUpcoming; //prevent moving up
					

						if(Mathf.Abs(newVel.y) < 0.001f)
						{
							newVel.y = 0;
						}
					}

					//Make sure x delta state doesn't increase when grounded atm

					if(Mathf.Abs(rayHits[closestSurIndxD].GetDeltaX) > Mathf.Abs(objectsDelta.x))
					{
						// Carries the floor's x motion unless a larger shift is already set.
						objectsDelta.x = rayHits[closestSurIndxD].GetDeltaX;
					}
			
					upcomingYModified = true;
					grounded = true;
				}

				// On a vertically moving floor, objectsDelta.y keeps the feet heightRadius above
				// the surface after it moves; j is the chosen hit.
				if(rayHits[closestSurIndxD].IsMovingVertical) //move delta Y since surface is moving (test only when moving vertically)
				{
					if(upcomingVel.y <= rayHits[closestSurIndxD].DisToSurUpcoming || 
						(rayHits[closestSurIndxD].DisToSur == 0 && rayHits[closestSurIndxD].IsMovingDown))
					{
						objectsDelta.y += (heightRadius - (rayHits[closestSurIndxD].hits[j].distance - Mathf.Abs(newVel.y) - rayHits[closestSurIndxD].GetDeltaY));
						
						if(Mathf.Abs(objectsDelta.y) < 0.001f)
						{
							objectsDelta.y = 0;
						}
					}
				}
			}

			//Handle Upcoming ray head hit
			if(closestSurIndxU != -1 && heightRadius + upcomingVel.y >= (rayHits[closestSurIndxU].hits[0].distance + (rayHits[closestSurIndxU].GetDeltaY)))
			{
					// Limits the rise to the gap left under the ceiling.
					newVel.y = (rayHits[closestSurIndxU].hits[0].distance - heightRadius - rayHits[closestSurIndxU].GetDeltaY) * Mathf.Sign(rayHits[closestSurIndxU].GetDeltaY);//speed - radius

					//If what is upcoming delta Y error is too small, we just set it to zero
					if(Mathf.Abs(newVel.y) < 0.001f)
					{
						newVel.y = 0;
					}
					upcomingYModified = true;
			}

			// Triggers when the left edge, moved by upcomingVel.x, would reach the wall; newVel.x
			// is the remaining gap and never positive, so the wall never pulls, and objectsDelta.x
			// pushes out any overlap.
			if((closestSurIndxL != -1) && (-widthRadius + upcomingVel.x <= -(rayHits[closestSurIndxL].hits[0].distance - rayHits[closestSurIndxL].GetDeltaX)))
			{
				newVel.x = (-(rayHits[closestSurIndxL].hits[0].distance - widthRadius - rayHits[closestSurIndxL].GetDeltaX));
				if(Mathf.Abs(newVel.x) < 0.001f)
				{
					newVel.x = 0;
				}
				else if(newVel.x > 0)
				{
					newVel.x = 0;
				}

				objectsDelta.x = widthRadius - (rayHits[closestSurIndxL].hits[0].distance - Mathf.Abs(newVel.x) - rayHits[closestSurIndxL].GetDeltaX);

				if(Mathf.Abs(objectsDelta.x) < 0.001f)
				{
					objectsDelta.x = 0;
				}
				upcomingXModified = true;

			}

			// Runs after the left check, so when both walls are hit these values replace the left
			// ones.
			if((closestSurIndxR != -1) && (widthRadius + upcomingVel.x >= rayHits[closestSurIndxR].hits[0].distance + rayHits[closestSurIndxR].GetDeltaX))
			{
				newVel.x = rayHits[closestSurIndxR].hits[0].distance - widthRadius - rayHits[closestSurIndxR].GetDeltaX;

				if(Mathf.Abs(newVel.x) < 0.001f)
				{
					newVel.x = 0;
				}	
				else if (newVel.x < 0)
				{
					newVel.x = 0;
				}
			
				objectsDelta.x = -(widthRadius - (rayHits[closestSurIndxR].hits[0].distance - Mathf.Abs(newVel.x) + rayHits[closestSurIndxR].GetDeltaX));

				if(Mathf.Abs(objectsDelta.x) < 0.001f)
				{
					objectsDelta.x = 0;
				}

				upcomingXModified = true;
			}
		
			//Vertical movement
			if(!upcomingYModified)
			{
				// Axes that no check modified keep the requested displacement.
				newVel.y = upcomingVel.y;
			}

			
			//Horizontal movement
			if(!upcomingXModified )
			{
				newVel.x = upcomingVel.x;
			}

			// hitGround fires only on the step grounded turns true; leftGroundTime, read by the
			// coyote check, is stamped on the step it turns false.
			if(!wasGrounded && grounded && eventHandler != null && eventHandler.ContainsKey(events.hitGround))
			{
				eventHandler[events.hitGround]();
			}

			if(wasGrounded && !grounded)
			{
				leftGroundTime = Time.time;
			}

			return newVel;
		}
		#endregion

		public GameObject skinnedMesh;

		/// <summary>
		/// Screen size recorded in Awake.
		/// </summary>
		public float scw, sch = 0;

		/// <summary>
		/// Flipped by the N key in UpdateMotorNew.
		/// </summary>
		public bool statToggle = false;
}
