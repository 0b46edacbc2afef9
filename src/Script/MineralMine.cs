/*
 * Sets the room and crate sprites to the entries matching the mineral that Controller reports,
 * once at Start.
 */
using System;
using UnityEngine;

public class MineralMine : MonoBehaviour
{
    [SerializeField] private SpriteRenderer room;
    [SerializeField] private SpriteRenderer crate;
    [SerializeField] private MineralSprite[] roomSprite;
    [SerializeField] private MineralSprite[] crateSprite;

    private void Start()
    {
        room.sprite = Array.Find(roomSprite, target => target.mineral == Controller.instance.GetMineral).sprite;
        crate.sprite = Array.Find(crateSprite, target => target.mineral == Controller.instance.GetMineral).sprite;
    }
}
