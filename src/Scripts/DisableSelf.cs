/*
 * Deactivates the GameObject it sits on when its parameterless Disable method is invoked by name,
 * as Unity animation events or SendMessage can do.
 */
using UnityEngine;

public class DisableSelf : MonoBehaviour
{
    void Disable() {
        gameObject.SetActive(false);
    }
}
