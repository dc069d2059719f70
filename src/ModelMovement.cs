/*
 * Keeps this object on a line through the world origin and eases a separate model toward a hidden
 * target rotation. Pointer or touch drag rotates the rotateObject helper made in Awake, and scroll
 * or pinch changes targetDistance. UpdateCam, run in every LateUpdate, eases the model's rotation
 * and the distance toward those targets. A left-button press that begins over UI blocks drag and
 * zoom input until release, though the easing goes on.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModelMovement : MonoBehaviour {
	public bool canScale = true;
	public Transform model;
	/// <summary>
	/// damper times Time.deltaTime is the Lerp fraction in UpdateCam; with damper 5 at 60 fps each
	/// frame closes about 8% of the remaining gap.
	/// </summary>
	[Range(0, 10)] public float damper = 5;
	public float pointerSensitivity;
	public float wheelSensitivity;
	[System.Serializable]
	public struct Range {
		public float min;
		public float max;
		public Range(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
	}
	Range distanceRange = new Range(1,100);
	Vector3 target = Vector3.zero;
	Vector3 tempPos;
	float targetDistance;
	float CurrentDistance { get; set;}
	Transform rotateObject;
	Vector2 oldPosition1;
	Vector2 oldPosition2;
	bool isSingleFinger;
	void Awake () 
	{
		// The distance is measured once from the starting position, so the object's initial range
		// to the origin is the first target.
		CurrentDistance = targetDistance = Vector3.Distance(transform.position, target);
		// A bare GameObject serves only as a rotation holder: input rotates it, and the model
		// follows it with damping.
		rotateObject = new GameObject().transform;
	}
	
	void Start () {
		
	}
	bool isPointerOnUI = false;
	public void SetCamEuler(Vector3 angles,bool lerp = false)
    {
		// With lerp false the model snaps to the new rotation at once; otherwise UpdateCam eases
		// it there over later frames.
		rotateObject.rotation = Quaternion.Euler(angles);
		if (!lerp)
			model.rotation = Quaternion.Euler(angles);
	}
	void LateUpdate () {
		if(Input.GetMouseButtonDown(0))
		{
			if (Utility.IsPointerOnUI())
			{
                isPointerOnUI = true;
			}
		}
		if (Input.GetMouseButtonUp(0))
			isPointerOnUI = false;
		// UpdateCam runs before the UI check, so easing toward targets that are already set
		// continues while input is ignored.
		UpdateCam();
		if (isPointerOnUI) return;
		if (canScale)
			targetDistance -= Input.GetAxis("Mouse ScrollWheel") * wheelSensitivity;
		if (!canMove) return;
		if (Application.platform == RuntimePlatform.Android)
			AroundByMobileInput();
		else
			AroundByMouseInput();
	}
	public bool canMove = true;
	void AroundByMobileInput()
    {
		if (Input.touchCount == 1)
		{
			if (Input.touches[0].phase == TouchPhase.Moved)
			{
				float x = -Input.GetAxis("Mouse X") * pointerSensitivity;
				float y = Input.GetAxis("Mouse Y") * pointerSensitivity;

				// The axis value was already multiplied by pointerSensitivity and is multiplied
				// again here, so with sensitivity 2 and axis 1 the turn is 4 degrees.
				rotateObject.Rotate(Vector3.up, x * pointerSensitivity, Space.World);
				rotateObject.Rotate(Vector3.right, y * pointerSensitivity, Space.World);
			}
			isSingleFinger = true;
		}
		if (canScale && Input.touchCount > 1)
		{
			// After a one-finger frame, or when the second finger has just touched down, the old
			// positions are reset so the first pinch step starts from the current touches.
			if (isSingleFinger || Input.GetTouch(1).phase == TouchPhase.Began)
			{
				oldPosition1 = Input.GetTouch(0).position;
				oldPosition2 = Input.GetTouch(1).position;
			}
            if (Input.touches[0].phase == TouchPhase.Moved && Input.touches[1].phase == TouchPhase.Moved)
            {
                Vector2 tempPosition1 = Input.GetTouch(0).position;
                Vector2 tempPosition2 = Input.GetTouch(1).position;
                float currentDistance = Vector3.Distance(tempPosition1, tempPosition2);
                float oldDistance = Vector3.Distance(oldPosition1, oldPosition2);
                // Spreading the fingers makes currentDistance larger and lowers targetDistance: 20
                // px of growth with deltaTime 0.02 and wheelSensitivity 10 lowers it by 4.
                targetDistance -= (currentDistance - oldDistance) * Time.deltaTime * wheelSensitivity;
                oldPosition1 = tempPosition1;
                oldPosition2 = tempPosition2;
                isSingleFinger = false;
            }
		}	
	}
	void UpdateCam()
    {
		targetDistance = Mathf.Clamp(targetDistance, distanceRange.min, distanceRange.max);
		model.rotation = Quaternion.Lerp(model.rotation, rotateObject.rotation, damper * Time.deltaTime);
		CurrentDistance = Mathf.Lerp(CurrentDistance, targetDistance, damper * Time.deltaTime);
		// The position is rebuilt from the origin along the current forward axis; this object's
		// own rotation isn't changed here.
		tempPos = target - transform.forward * CurrentDistance;
		transform.position = tempPos;
	}
	void AroundByMouseInput()
    {
        if (Input.GetMouseButton(0))
        {
			float x = -Input.GetAxis("Mouse X") * pointerSensitivity;
			float y = Input.GetAxis("Mouse Y") * pointerSensitivity;

			rotateObject.Rotate(Vector3.up, x * pointerSensitivity, Space.World);
			rotateObject.Rotate(Vector3.right, y * pointerSensitivity, Space.World);
		}
	}
}
