/*
 * Rate stores a rated flag in PlayerPrefs, opens the link and then closes the rating popup; Later
 * only closes it.
 */
using UnityEngine;

public class Rating : MonoBehaviour
{
    [SerializeField]
    string url;
    [SerializeField]
    Graphic graphic;

    public int Rated { get { return PlayerPrefs.GetInt("Rated"); } }

    public void Rate() {
        PlayerPrefs.SetInt("Rated", 1);
        Application.OpenURL(url);
        Later();
    }
    public void Later() {
        graphic.ShowPopup(false, Graphic.Dialog.Rating);
    }
}
