/*
 * Applies mineral-specific visuals. Initialize finds the inspector entry whose mineral matches and
 * assigns its material to both collect particle effects and its sprite to the cabin. If no entry
 * matches, Array.Find returns a default struct, so the material and sprite become null.
 */
using UnityEngine;

public class Environment : MonoBehaviour
{
    [SerializeField]
    Environment.Properties[] properties;
    [SerializeField]
    SpriteRenderer mineralOnCabin;
    [SerializeField]
    ParticleSystemRenderer collectUp;
    [SerializeField]
    ParticleSystemRenderer collectDown;

    public void Initialize(Mineral mineral) {
        Environment.Properties properties = System.Array.Find(this.properties, delegate (Environment.Properties target) {
            return target.mineral == mineral;
        });
        collectUp.material = properties.collectVFX;
        collectDown.material = properties.collectVFX;
        mineralOnCabin.sprite = properties.mineralOnCabin;
    }

    [System.Serializable]
    public struct Properties
    {
        public Mineral mineral;
        public Material collectVFX;
        public Sprite mineralOnCabin;
    }
}
