using System.Collections.Generic;
using UnityEngine;

public class Click : MonoBehaviour { // class

	// click effect.
	private float time;
	private bool touch;
	[SerializeField]
	private float touchTime;
	[SerializeField]
	private GameObject effect;
	private List<GameObject> pool;


	void Start () {
		pool = new List<GameObject>();
	}

	void Update () {
		if (Input.GetMouseButtonDown(0)) {
			touch = true;
		}
		if (touch) {
			time += Time.deltaTime;
		}
		if (Input.GetMouseButtonUp(0)) {
			// Only a press released within touchTime spawns an effect; the timer restarts on every
			// release.
			if (time < touchTime) {
				Spawn();
			}
			time = 0;
			touch = false;
		}
	}

	// spawn new effect.
	void Spawn() {
		Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		position.z = 0;

		// find unactive object.
		GameObject target = pool.Find(pooled=>!pooled.activeInHierarchy);

		// unactive object found (set active from pool instead instantiate).
		if (target != null) {
			// Inactive effects are reused; the pool grows only when all of them are active.
			target.transform.position = position;
			target.SetActive(true);
		}
		// no unactive object, add one into pool.
		else {
			target = Instantiate(effect, position, Quaternion.identity);
			pool.Add(target);
		}
	}
}
