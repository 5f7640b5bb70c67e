/*
 * Holds, in one process-wide instance, the state shared by the plugin and its Harmony postfix: the
 * loaded item-store config, a hold-change counter and a Checked flag. OnHoldEnd runs after each
 * completed hold, bumping the counter and clearing Checked; Plugin.Update compares the counter
 * with its last seen value and rescans supply points when either one changes. GetDefaultConfig
 * builds the built-in item list that ReadConfig falls back to and writes to disk.
 */
using FistVR;
using System;
using System.Collections.Generic;

namespace EF.TnHItemStore
{
    public class EF_TnHItemStore_GlobalObject
    {
        /// <summary>
        /// A private constructor together with the eagerly created static Instance makes
        /// GetInstance return the same object on every call.
        /// </summary>
        private EF_TnHItemStore_GlobalObject() { }
        private static readonly EF_TnHItemStore_GlobalObject Instance = new EF_TnHItemStore_GlobalObject();
        public TnHItemStore_ItemDefines Config;
        public static EF_TnHItemStore_GlobalObject GetInstance()
        {
            return Instance;
        }
        /// <summary>
        /// Builds a new object on each call, so a caller can change it without touching earlier
        /// results. Each entry is (item ID, token price, item count); for example the bandage entry
        /// costs 1 token and gives 4 items. The object's version keeps its field default of 3.
        /// </summary>
        public static TnHItemStore_ItemDefines GetDefaultConfig()
        {
            TnHItemStore_ItemDefines Config = new TnHItemStore_ItemDefines();
            Config.ItemDefines = new List<TnHItemStore_ItemDefine>();
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.AI2", 1, 2));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Automedkit", 1, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.AFAK", 2, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Salewa", 3, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Grizly", 4, 1));

            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Analgin", 1, 2));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Augmentin", 1, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Vaselin", 2, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.GoldenStar", 3, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Morphine", 4, 1));

            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Splint", 1, 2));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Bandage", 1, 4));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.ArmyBandage", 1, 2));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Esmarch", 1, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.CAT", 2, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Hemostatic", 4, 1));

            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.CMSK", 2, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.SFARK", 4, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.SJ1", 1, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.SJ6", 1, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.3bTG", 4, 1));

            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Meldonin", 5, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Obdolbos", 10, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.AHF1M", 1, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.eTGchange", 2, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Propital", 2, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.P22", 2, 1));

            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Zagustin", 2, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.L1", 2, 1));
            Config.ItemDefines.Add(new TnHItemStore_ItemDefine("EF.Item.Med.Adrenaline", 1, 1));
            return Config;
        }
        /// <summary>
        /// Reset to 0 on scene change and otherwise only incremented; Plugin compares it with its
        /// own copy, so any change triggers a scan, whatever the value.
        /// </summary>
        public int HoldChangeCounter = 0;
        public static void OnHoldEnd(TNH_HoldPoint p,bool success)
        {
            Console.Write("TnHItemStore:OnHoldEndEvent.");
            GetInstance().HoldChangeCounter++;
            GetInstance().Checked = false;
        }
        /// <summary>
        /// False forces a rescan on the next Update; it is set true once a scan processes at least
        /// one supply point.
        /// </summary>
        public bool Checked = false;
    }
}
