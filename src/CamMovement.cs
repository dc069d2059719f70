/*
 * Orbits the camera around a fixed point at the origin, using mouse drag and scroll on desktop or
 * one-finger drag and two-finger pinch on Android. The input handlers only change the target
 * angles and target distance. UpdateCam then eases the current values toward those targets each
 * frame and rebuilds rotation and position from them. SetCamEuler sets the angles from outside,
 * either eased or snapped.
 */
using System;
using UnityEngine;

public class CamMovement : MonoBehaviour
{
    /// <summary>
    /// Min/max pair that clamps pitch and orbit distance. Because it is nested here, it hides
    /// UnityEngine.Range inside this class, so the slider attribute below has to be fully
    /// qualified.
    /// </summary>
    [Serializable]
    public struct Range
    {
        public float min;
        public float max;
        public Range(float min,float max)
        {
            this.min = min;
            this.max = max;
        }
    }
    public bool canScale = true;
    [UnityEngine.Range(0,10)]
    public float damper = 5;
    public float pointerSensitivity;
    public float wheelSensitivity;
    Range angleRange = new Range(-90.0f, 90.0f);
    Range distanceRange = new Range(1.0f, 100.0f);
    Vector3 target = Vector3.zero;
    Vector3 tempPos;
    public bool canMove = true;

    Vector2 targetAngles = new Vector2(45,0);
    public Vector2 CurrentAngles;
    float targetDistance;
    float CurrentDistance { get; set; }
    bool isPointerOnUI;

    Vector2 oldPosition1, oldPosition2;
    bool isSingleFinger;

    private void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        // Current and target start equal, so the first frames do not ease. Since the target is the
        // origin, the distance is just the length of the position vector.
        CurrentAngles = targetAngles = transform.eulerAngles;
        CurrentDistance = targetDistance = Vector3.Distance(transform.position, target);
    }

    public void SetCamEuler(Vector2 angles,bool lerp)
    {
        targetAngles = angles;
        // With lerp, later UpdateCam calls reach the new angles gradually; without it, the view
        // snaps now at the current distance.
        if (!lerp)
        {
            CurrentAngles = targetAngles;
            transform.rotation = Quaternion.Euler(CurrentAngles);
            tempPos = target - transform.forward * CurrentDistance;
            transform.position = tempPos;
        }
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // The flag is set only when a press begins over UI and is cleared on release, so a drag
        // that starts on a panel never rotates the camera.
        if (Input.GetMouseButtonDown(0) && Utility.IsPointerOnUI())
        {
            isPointerOnUI = true;
        }
        if (Input.GetMouseButtonUp(0))
        {
            isPointerOnUI = false;
        }
        // This runs before the early return, so easing still finishes while input is blocked.
        UpdateCam();
        if (isPointerOnUI || !canMove)
        {
            return;
        }
        if(Application.platform == RuntimePlatform.Android)
        {
            AroundByMobileInput();
        }
        else
        {
            AroundByMouseInput();
        }
       
    }

    private void AroundByMobileInput()
    {
        if (Input.touchCount == 1)
        {
            if (Input.touches[0].phase == TouchPhase.Moved)
            {
                targetAngles.y += Input.GetAxis("Mouse X") * pointerSensitivity;
                targetAngles.x -= Input.GetAxis("Mouse Y") * pointerSensitivity;
                // Pitch stays within -90..90 so the orbit cannot flip over the poles; yaw is
                // unbounded.
                targetAngles.x = Mathf.Clamp(targetAngles.x, angleRange.min, angleRange.max);
            }
            isSingleFinger = true;//获取当前是单指
        }
        if (canScale)
        {
            if (Input.touchCount > 1)
            {
                // On the first two-finger frame after a single touch, or when the second finger has
                // just touched down, the baseline is reset so the pinch does not measure against
                // stale positions.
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

                    // Spreading the fingers shrinks the distance. For example, a 20 pixel spread
                    // at deltaTime 0.02 with sensitivity 10 moves the camera 4 units closer.
                    targetDistance -= (currentDistance - oldDistance) * Time.deltaTime * wheelSensitivity;

                    oldPosition1 = tempPosition1;
                    oldPosition2 = tempPosition2;

                    isSingleFinger = false;
                }
            }
        }
    }

    void UpdateCam()
    {
        // Clamping here keeps the distance within 1..100 whichever input changed it.
        targetDistance = Mathf.Clamp(targetDistance, distanceRange.min, distanceRange.max);

        CurrentAngles = Vector2.Lerp(CurrentAngles, targetAngles, damper * Time.deltaTime);
        CurrentDistance = Mathf.Lerp(CurrentDistance, targetDistance, damper * Time.deltaTime);

        transform.rotation = Quaternion.Euler(CurrentAngles);
        tempPos = target - transform.forward * CurrentDistance;
        transform.position = tempPos;
    }

    private void AroundByMouseInput()
    {
        if (Input.GetMouseButton(0))
        {
            targetAngles.y += Input.GetAxis("Mouse X") * pointerSensitivity;
            targetAngles.x -= Input.GetAxis("Mouse Y") * pointerSensitivity;
            targetAngles.x = Mathf.Clamp(targetAngles.x, angleRange.min, angleRange.max);
        }
        if (canScale)
        {
            targetDistance -= Input.GetAxis("Mouse ScrollWheel") * wheelSensitivity;//滚轮缩放观察视角
        }
    }
}
