/*
 * Holds the player's items as a stacked list and rewrites one label with all of them after every
 * change. Setting Items replaces the list and redraws it. Add merges an item into a matching
 * stack. Use spends one unit, paying cash through Controller for InstantCash or handing a boost to
 * Boost for any other kind.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Inventory : MonoBehaviour
{
    public static Inventory instance = null;
    List<Item> items;
    [SerializeField]
    Text itemsLabel;

    public List<Item> Items { get { return items; } set { items = value; Display(); } }

    void Awake() {
        instance = this;
    }
    public void Add(Item item) {
        // Items stack only when type, cash amount, boost strength and duration all match.
        Item target = items.Find(i => i.itemTYPE == item.itemTYPE && i.instantCash == item.instantCash && i.boostEffective == item.boostEffective && i.boostDuration == item.boostDuration);
        if (target != null) {
            target.itemCount += item.itemCount;
        }
        else {
            items.Add(item);
        }
        Display();
    }
    public void Use(int index) {
        Item item = items[index];
        if (item.itemTYPE == ItemTYPE.InstantCash) {
            Controller.instance.SetCash(item.instantCash);
        }
        else {
            Boost.instance.AddItemBoost(new ItemBoost { boostEffective = item.boostEffective, boostMaintant = item.boostDuration, boostRemaining = item.boostDuration });
        }
        // A stack is removed once its count reaches zero, which shifts later indices down.
        if (--item.itemCount == 0) {
            items.RemoveAt(index);
        }
        Display();
    }
    void Display() {
        itemsLabel.text = string.Empty;
        for (int i = 0; i < items.Count; i++) {
            itemsLabel.text += (items[i].itemTYPE == ItemTYPE.InstantCash ? Utilities.ConvertCash(items[i].instantCash) + " cash" : "x" + items[i].boostEffective + " income " + Utilities.ConvertTime(items[i].boostDuration)) + " (" + items[i].itemCount + ")\n";
        }
    }
}
