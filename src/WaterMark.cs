/*
 * Keeps its GameObject across scene loads and quits the application 600 seconds after it starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaterMark : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    IEnumerator Start () {
        yield return new WaitForSeconds(600);
        Application.Quit();
    }
}
