/*
 * Only for the configured mineral, turns on one random spark group, then turns on its child
 * animations one at a time after random delays of up to a second each.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MineralSpark : MonoBehaviour
{
    [SerializeField] private Mineral mineral;
    [SerializeField] private GameObject[] goldSpark;

    private IEnumerator Start()
    {
        if (Controller.instance.GetMineral != mineral)
            yield break;

        var index = Random.Range(0, goldSpark.Length);
        goldSpark[index].SetActive(true);

        // Passing true includes inactive children, which are exactly the ones still to be switched
        // on.
        var animations = goldSpark[index].GetComponentsInChildren<Animation>(true);

        for (var i = 0; i < animations.Length; i++)
        {
            var time = Random.Range(0f, 1f);
            yield return new WaitForSeconds(time);
            animations[i].gameObject.SetActive(true);
        }
    }
}
