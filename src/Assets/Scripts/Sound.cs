using System;
using UnityEngine;

public class Sound : MonoBehaviour {

    public static Sound instance = null;

    [SerializeField]
    private Graphic graphic;
    [SerializeField]
    private AudioSource music;
    [SerializeField]
    private AudioSource effect;
    [SerializeField]
    private AudioClip[] clips;

    void Awake() {
        instance = this;
    }

    // plays the named clip once (a muted source plays nothing).
    public void Play(string name) {
        effect.PlayOneShot(Array.Find(clips, target => target.name == name));
    }

    // from the setting popup's music button.
    public void ToggleMusic() {
        music.mute = !music.mute;
        graphic.MusicButtonDisplay(music.mute);
    }

    // from the setting popup's sound button.
    public void ToggleSound() {
        effect.mute = !effect.mute;
        graphic.SoundButtonDisplay(effect.mute);
    }
}
