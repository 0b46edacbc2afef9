/*
 * Scales the mineral sprite's height by a fill fraction, using the size captured in Awake as full.
 */
using UnityEngine;

public class Cabin : MonoBehaviour { // class

    private Vector2 spriteSize;

    [SerializeField]
    private SpriteRenderer mineral;

    private void Awake() {
        spriteSize = mineral.size;
    }

    public void Fill(float value) {
        value = Mathf.Clamp01(value);
        // Any nonzero fill shows at least a fifth of full height, so 0.05 becomes 0.2, while zero
        // stays empty.
        if (value > 0 && value < 0.2f) {
            value = 0.2f;
        }
        mineral.size = new Vector2(spriteSize.x, spriteSize.y * value);
    }
}
