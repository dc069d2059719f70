/*
 * On enable, keeps the first two children active and deactivates every later child.
 */
using UnityEngine;

public class GameSelectPanel : MonoBehaviour
{
    void OnEnable()
    {
        var i = 0;
        foreach(Transform child in transform)
        {
            child.gameObject.SetActive(i < 2);
            i++;
        }
    }
}
