/*
 * Raises OnMobile once in Awake on iOS or Android, so listeners set in the Inspector can adjust
 * the UI for mobile.
 */
using UnityEngine;
using UnityEngine.Events;

public class MobileAutoNameChange : MonoBehaviour
{
    public UnityEvent OnMobile;
    private void Awake()
    {
        if(Application.platform== RuntimePlatform.IPhonePlayer||Application.platform== RuntimePlatform.Android)
        {
            OnMobile?.Invoke();
        }
    }
}
