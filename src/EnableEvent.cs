/*
 * Invokes the UnityEvent assigned in the inspector each time this component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnableEvent : MonoBehaviour
{
    public UnityEvent OnEnableEv;
    private void OnEnable()
    {
        OnEnableEv?.Invoke();
    }
}
