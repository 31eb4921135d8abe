/*
 * A free-flying camera steered by ControlFreak2 input. Update turns the look axes into a smoothed,
 * clamped rotation, and LateUpdate moves the camera along its facing. Collisions add a one-frame
 * push away from the contact. An on-screen joystick instance is created in Awake and shown while
 * this component is enabled.
 */
using UnityEngine;
using ControlFreak2;

public class FlyCamera : MonoBehaviour {
  public static FlyCamera Instance;

	public float FlySpeed = 10f;

	public float FlyDamping = 2f;

	public float PushForce = 2f;

	public float Damping = .05f;

	public float SensitivityVertical = 5f;

	public float SensitivityHorizontal = 5f;

	public Vector2 LimitVertical = new Vector2(-75f, 45f);

	public Vector2 LimitHorizontal = new Vector2(-360f, 360f);

	public Transform JoystickPrefab;

	private Vector2 rotation;

	private Vector2 mouseDelta;

	private Vector2 smoothDelta;

	private Vector2 deltaVelocity;

	private Vector3 velocity;

	private bool canControl = true;

  #region # METHODS #

	protected void Awake()
	{
		Instance = this;

		// The prefab field is replaced by the created instance, so later calls toggle the clone.
		JoystickPrefab = Instantiate(JoystickPrefab);
		JoystickPrefab.gameObject.SetActive(false);
	}

	protected void OnEnable()
	{
		velocity = Vector3.zero;
		smoothDelta = Vector2.zero;
		deltaVelocity = Vector2.zero;

		rotation.x = transform.localEulerAngles.x;
		rotation.y = transform.localEulerAngles.y;

		JoystickPrefab.gameObject.SetActive(true);
	}

	protected void OnDisable()
	{
		if(JoystickPrefab != null)
		{
			JoystickPrefab.gameObject.SetActive(false);
		}
	}

	protected void Start()
	{
		rotation.x = transform.localEulerAngles.x;
		rotation.y = transform.localEulerAngles.y;
	}

	public void DisableControls()
	{
		JoystickPrefab.gameObject.SetActive(false);
	}

  protected void Update()
  {
		// Input and rotation stop only when the game is both set and paused, and movement in
		// LateUpdate continues either way.
		if(Manager.Instance.GameSet && Manager.Instance.Paused) return;
    GetInput();

		SmoothDamp();

		Apply();
  }

	private void FixedUpdate()
	{
	}

	private void LateUpdate()
	{
		Movement();
	}

	private void Movement()
	{
		Vector3 forward = transform.forward * CF2Input.GetAxis("Vertical") * FlySpeed;
		Vector3 right = transform.right * CF2Input.GetAxis("Horizontal") * FlySpeed;
		// The push set by OnCollisionStay is added to the input once, then spent.
		velocity += forward + right;
		transform.position += velocity * Time.smoothDeltaTime;
		velocity = Vector3.zero;
	}

	private void GetInput()
	{
		mouseDelta = Vector2.zero;
		if(!canControl) return;
		mouseDelta = new Vector2(CF2Input.GetAxis("Mouse X"), CF2Input.GetAxis("Mouse Y"));
		mouseDelta.x *= SensitivityHorizontal;
		// Vertical input is negated so that pushing up lowers the pitch angle, which tilts the
		// view upward.
		mouseDelta.y *= -SensitivityVertical;
	}

	private void SmoothDamp()
	{
		// The target swaps the axes because horizontal input drives the yaw (y angle) and vertical
		// input the pitch (x angle).
		smoothDelta = Vector2.SmoothDamp(smoothDelta, new Vector2(mouseDelta.y, mouseDelta.x), ref deltaVelocity, Damping, Mathf.Infinity, Time.deltaTime);
		rotation = rotation + smoothDelta;
		// Angles past ±360 are brought back by one turn before clamping, e.g. 370 becomes 10.
		rotation.x = rotation.x + ((rotation.x < -360f) ? (360) : (rotation.x > 360f) ? (-360) : (0));
		rotation.y = rotation.y + ((rotation.y < -360f) ? (360) : (rotation.y > 360f) ? (-360) : (0));
		rotation.x = Mathf.Clamp(rotation.x, LimitVertical.x, LimitVertical.y);
		rotation.y = Mathf.Clamp(rotation.y, LimitHorizontal.x, LimitHorizontal.y);
	}

	private void Apply()
	{
		transform.localEulerAngles = rotation;
	}

	public void CanControl(bool value)
	{
		canControl = value;
	}

	protected void OnCollisionStay(Collision c)
	{
		Vector3 forceVector = c.contacts[0].point - transform.position;
 		// Uses only the first contact, and the vector points from the contact toward the camera,
 		// scaled to PushForce.
 		forceVector = -forceVector.normalized;

 		velocity = forceVector * PushForce;
	}

	#endregion
}
