/*
 * Pans the main orthographic camera up and down while the left mouse button is held past a delay,
 * then eases toward a clamped target height. Update runs a press timer, then a drag phase that
 * sets the target, then smoothing that goes on after release because Reset leaves the target
 * alone.
 */
using UnityEngine;

public class FlyCam : MonoBehaviour
{
    [SerializeField] private float dragSpeed, smoothTime, cameraFixed, pressedTime, minPosition, maxPosition;
    private bool canDrag = true;
    private bool onDrag;
    private float timer;
    private Vector3 offset, target;
    private Camera mainCamera;
    private Vector3 touchPosition;
    private Transform cacheTransform;

    void Start()
    {
        this.mainCamera = Camera.main;
        this.cacheTransform = this.transform;
        // Orthographic size is half the view height, so dividing by aspect fixes the half-width at
        // cameraFixed: 5 at aspect 0.5 gives size 10.
        this.mainCamera.orthographicSize = this.cameraFixed / this.mainCamera.aspect;
    }

    public bool CanDrag
    {
        set { this.canDrag = value; }
    }

    void Update()
    {
        if (!this.canDrag)
            return;

        if (!onDrag)
        {
            if (Input.GetMouseButtonDown(0))
            {
                this.touchPosition = this.mainCamera.ScreenToWorldPoint(Input.mousePosition);
                this.timer = this.pressedTime;
            }

            if (this.timer > 0)
            {
                this.timer -= Time.deltaTime;
                // Dragging starts only once the button has stayed down for pressedTime seconds.
                if (this.timer <= 0)
                    this.onDrag = true;
            }
        }

        if (this.onDrag)
        {
            if (Input.GetMouseButton(0))
            {
                this.offset = this.mainCamera.ScreenToWorldPoint(Input.mousePosition) - this.touchPosition;
                this.offset *= this.dragSpeed;

                float y = Mathf.Clamp(this.cacheTransform.position.y - this.offset.y, this.minPosition, this.maxPosition);
                this.target = new Vector3(this.cacheTransform.position.x, y, this.cacheTransform.position.z);
            }
        }

        if (Input.GetMouseButtonUp(0))
            this.Reset();

        // Target stays zero until the first drag, so no easing runs before then.
        if (this.target != Vector3.zero)
            this.cacheTransform.position = Vector3.Lerp(this.cacheTransform.position, this.target, Time.deltaTime * this.smoothTime);
    }

    private void Reset()
    {
        this.timer = 0;
        this.onDrag = false;
        this.offset = this.touchPosition = Vector3.zero;
    }
}
