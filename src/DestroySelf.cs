/*
 * Destroys its own GameObject duration seconds after Start, which is half a second by default.
 */
using UnityEngine;

public class DestroySelf : MonoBehaviour
{
    public float duration = 0.5f;
    private void Start()
    {
        Destroy(gameObject, duration);
    }
}
