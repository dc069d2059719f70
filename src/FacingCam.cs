/*
 * Each frame, sets this object's forward axis to the main camera's forward axis.
 */
using UnityEngine;

public class FacingCam : MonoBehaviour
{
    void Update()
    {
        transform.forward = Camera.main.transform.forward;
    }
}
