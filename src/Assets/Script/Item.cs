/*
 * Serializable data record holding an item's type, count, boost and instant-cash values.
 */
using UnityEngine;

[System.Serializable]
public class Item
{
    public ItemTYPE itemTYPE;
    public int itemCount;
    public int boostDuration;
    public int boostEffective;
    public double instantCash;
    public float instantCashFactor;
}
