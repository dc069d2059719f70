/*
 * Three seconds after start, asks DBManager to add seven test users named "score" plus their
 * score, passing the score as both numeric arguments.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestAddUserScript : MonoBehaviour
{
    IEnumerator Start () {
        yield return new WaitForSeconds(3);

        // Under UserGameScore.CalculateLevel these scores give levels 5, 10, 15, 19, 20, 23 and
        // 27.
        AddTest(125);
        AddTest(250);
        AddTest(475);
        AddTest(675);
        AddTest(725);
        AddTest(1025);
        AddTest(1725);
    }

    void AddTest(int score)
    {
        DBManager.Instance.AddTestUserServerRpc($"score{score}", score, score);
    }
}
