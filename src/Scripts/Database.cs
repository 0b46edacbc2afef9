/*
 * Keeps the player's save data as one JSON string in PlayerPrefs under the key from
 * setting.configuration.dataName. Awake loads it, falling back to the JSON of the default struct
 * when the key is absent. SetData replaces the in-memory copy and writes it back at once. Data and
 * Mine are the serializable records behind that JSON, and their Initialize methods build a fresh
 * starting state with one mine.
 */
using System.Collections.Generic;
using UnityEngine;

public class Database : MonoBehaviour
{
    Data data;
    [SerializeField]
    Setting setting;

    /// <summary>
    /// Data is a struct, so callers receive a copy; their changes persist only when passed back
    /// through SetData.
    /// </summary>
    public Data GetData { get { return data; } }

    public void SetData(Data data) {
        this.data = data;
        PlayerPrefs.SetString(setting.configuration.dataName, JsonUtility.ToJson(data));
    }
    void Awake() {
        // The fallback is the serialized default struct, so a first run yields default field
        // values. Data.Initialize is not called here.
        data = JsonUtility.FromJson<Data>(PlayerPrefs.GetString(setting.configuration.dataName, JsonUtility.ToJson(data)));
    }

    [System.Serializable]
    public struct Data
    {
        public double cash;
        public int superCash;
        public int targetMine;
        public int dailyGifts;
        public int foreverBoost;
        public int idleCashBoost;
        /// <summary>
        /// Kept as a string because JsonUtility does not serialize DateTime.
        /// </summary>
        public string lastGift;
        public List<Mine> mine;

        /// <summary>
        /// Sets both boost multipliers to the neutral value 1 and starts the list with a single
        /// initialized mine.
        /// </summary>
        public void Initialize() {
            foreverBoost = 1;
            idleCashBoost = 1;
            Mine mine = new Mine();
            mine.Initialize();
            this.mine = new List<Mine> { mine };
        }
    }
    [System.Serializable]
    public struct Mine
    {
        public double idleCash;
        public string offline;
        public int fenceIndex;
        public int resetCount;
        public int adsBoostRemaining;
        public int elevatorRecruitment;
        public int warehouseRecruitment;
        public int mineShaftRecruitment;
        public List<Profile> profile;
        public Fence.Properties fence;
        public List<Item> itemList;
        public List<ItemBoost> itemBoost;
        public Elevator.Properties elevator;
        public Warehouse.Properties warehouse;
        public List<MineShaft.Properties> mineShaft;

        /// <summary>
        /// Fields not set here, such as resetCount, keep their struct defaults, and every list
        /// starts empty rather than null.
        /// </summary>
        public void Initialize() {
            idleCash = 0.0;
            fenceIndex = 0;
            adsBoostRemaining = 0;
            offline = string.Empty;
            elevatorRecruitment = 0;
            warehouseRecruitment = 0;
            mineShaftRecruitment = 0;
            itemList = new List<Item>();
            profile = new List<Profile>();
            fence = new Fence.Properties();
            itemBoost = new List<ItemBoost>();
            elevator = new Elevator.Properties();
            warehouse = new Warehouse.Properties();
            mineShaft = new List<MineShaft.Properties>();
        }
    }
}
