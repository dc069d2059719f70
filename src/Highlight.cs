/*
 * Shows or hides the object's MeshRenderer when its board layer is toggled.
 */
using UnityEngine;

public class Highlight : MonoBehaviour
{
    public Material high;
    public Material low;
    public void Set(bool h)
    {
        GetComponent<MeshRenderer>().enabled = h;
    }

}
