using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class CollectItem : MonoBehaviour { // class

	[SerializeField]
	private int itemCount;
	[SerializeField]
	private float minRange;
	[SerializeField]
	private float maxRange;
	[SerializeField]
	private float delayTime;
	[SerializeField]
	private GameObject item;
	[SerializeField]
	private Transform sourcePoint;
	[SerializeField]
	private Transform targetPoint;
	[SerializeField]
	private Transform poolsParent;

	private List<GameObject> pools;
	private WaitForSeconds waitForSeconds;

	void Start () {
		pools = new List<GameObject>();
		GameObject currentGameObject = null;

		// pool.
		for (int i = 0; i < itemCount; i++) {
			currentGameObject = Instantiate(item);
			currentGameObject.transform.parent = poolsParent; // set to new object tag.
			currentGameObject.SetActive(false);
			pools.Add(currentGameObject);
		}

		waitForSeconds = new WaitForSeconds(delayTime);
	}

	// Start effect animate item one by one.
	public void Collect(double cash) {

		// calculate.
		double cashPerItem = Math.Floor(cash / itemCount);
		// The per-item share is floored and the remainder is paid at once. Example: 1003 over 10
		// items gives 100 per item and 3 now.
		Controller.instance.SetCash(cash - cashPerItem * itemCount); // what does not split evenly.

		StartCoroutine(SpawnCash(cashPerItem));
	}

	// wait for second one by one.
	IEnumerator SpawnCash(double cashPerItem) {

		int i =itemCount;
		float spawnRadius;
		Vector3 position = Vector3.zero;

		// spawn full cabin item.
		while (i > 0) {
			// The wait comes before each spawn, so even the first item appears only after
			// delayTime.
			yield return waitForSeconds;

			i--;

			// random range for spawn item.
			spawnRadius = UnityEngine.Random.Range(minRange, maxRange);
			// The offset lands anywhere within spawnRadius of the source, flattened onto the XY
			// plane.
			position = UnityEngine.Random.insideUnitSphere * spawnRadius;
			position.z = 0;
			position += sourcePoint.position;

			pools[i].SetActive(true);
			pools[i].transform.position = sourcePoint.position;
			pools[i].GetComponent<CashItem>().Initialize(cashPerItem, position, targetPoint);
		}
	}
}
