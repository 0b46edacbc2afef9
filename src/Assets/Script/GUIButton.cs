/*
 * Raises UnityEvents for a button on a 2D collider. Clicks arrive through OnMouseUpAsButton and
 * are dropped when an EventSystem raycast finds UI under the pointer. Interactable fires onEnabled
 * or onDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(BoxCollider2D))]
public class GUIButton : MonoBehaviour
{
    public UnityEvent onClicked, onEnabled, onDisable;
    private bool interactable = true;

    private List<RaycastResult> results;
    private PointerEventData pointerEventData;

    void Start()
    {
        this.results = new List<RaycastResult>();
        this.pointerEventData = new PointerEventData(EventSystem.current);
    }

    public void Interactable(bool value)
    {
        this.interactable = value;

        if (this.interactable)
            if (this.onEnabled != null)
                this.onEnabled.Invoke();

        if (!this.interactable)
            if (this.onDisable != null)
                this.onDisable.Invoke();
    }

    private void OnMouseUpAsButton()
    {
        // Any UI hit at the pointer means a canvas element covers this collider, so the click is
        // ignored here; the results list is created in Start and cleared on each call.
        if (this.IsPointerOverGameObject())
            return;

        if (this.onClicked != null)
            this.onClicked.Invoke();
    }

    private bool IsPointerOverGameObject()
    {
        this.results.Clear();

        this.pointerEventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        EventSystem.current.RaycastAll(this.pointerEventData, this.results);
        return this.results.Count > 0;
    }
}
