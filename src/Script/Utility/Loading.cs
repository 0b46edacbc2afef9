/*
 * Loads the Game scene in the background while a bar fills over about loadingTime, and holds back
 * activation until the bar is full.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class Loading : MonoBehaviour
{
    private AsyncOperation asyncOperation;

    [SerializeField] private Image fillBar;

    [SerializeField] private float loadingTime;

    private IEnumerator Start()
    {
        // The bar runs 101 steps, from 0 to 100 inclusive. For example, loadingTime 3 waits 0.03 s
        // per step.
        var deltaTime = loadingTime / 100;
        var waitForSeconds = new WaitForSeconds(deltaTime);

        asyncOperation = SceneManager.LoadSceneAsync("Game");
        asyncOperation.allowSceneActivation = false;

        for (var i = 0; i <= 100; i++)
        {
            fillBar.fillAmount = i / 100f;
            yield return waitForSeconds;
        }

        asyncOperation.allowSceneActivation = true;
    }
}
