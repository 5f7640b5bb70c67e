/*
 * Places one item-store object beside each active supply point of a TnH match, and moves stores
 * away when their supply point goes. On each scene change, SceneChanged loads the config, copies
 * item sprites and descriptions into it, resets all tracking state and pre-creates a pool of
 * parked stores. Update rescans whenever the shared hold counter changes or the shared Checked
 * flag is false; the Harmony postfix installed in Start changes both at the end of each hold. A
 * scan takes pooled stores before spawning new ones through a coroutine, records each store under
 * its supply point's position in AssignedStores, and returns stores at vanished positions to the
 * pool.
 */
using BepInEx;
using EF.HarmonyPatch.TnHItemStore;
using EF.TnHItemStore;
using FistVR;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EF.BepInPlug.TnHItemStore
{
    [BepInPlugin("Moddev.EF.TnHItemStore.Plugin", "EF.TnHItemStore.Plugin", "1.0.0")]
    [BepInDependency("nrgill28.Sodalite", "1.3.2")]
    [BepInProcess("h3vr.exe")]
    public class Plugin : BaseUnityPlugin
    {
        private float UpdateRate = 1f;
        private Harmony harmony;
        private TNH_Manager Manager = null;
        /// <summary>
        /// Maps a supply point's exact world position to its store; a null or destroyed value marks
        /// a known position that needs a store again on the next scan.
        /// </summary>
        private Dictionary<Vector3, GameObject> AssignedStores;
        /// <summary>
        /// Pool of parked store instances, taken from the front when a supply point needs one and
        /// refilled with the stores of vanished positions.
        /// </summary>
        private List<GameObject> WaitList;
        /// <summary>
        /// Positions seen in the current scan; any AssignedStores key absent from it gets its store
        /// parked.
        /// </summary>
        private List<Vector3> ThisScanObjList;
        /// <summary>
        /// Handle to the store prefab load; its Result is instantiated both for the pool and by
        /// SpawnItemStoreC.
        /// </summary>
        private AnvilCallback<GameObject> ACallback;
        private bool isTnH = false;
        private float timer = 0;
        /// <summary>
        /// Starts at -1, which the shared counter never equals, because it is reset to 0 and only
        /// incremented; so the first Update after a reset always scans.
        /// </summary>
        private int LastHoldChangeCounter = -1;
        /// <summary>
        /// Lowest config file version ReadConfig keeps; an older file is replaced by the defaults.
        /// </summary>
        public int version = 3;
        public Plugin()
        {
            harmony = new Harmony("EF.Harmony.TnHItemStore");
        }
        /// <summary>
        /// Keeps an existing Config.xml whose version is at least this plugin's version, and
        /// returns without writing. A missing file, a file that deserializes to null, or an older
        /// version (for example 2 against 3) falls through to the defaults, which are then written
        /// back to the same path.
        /// </summary>
        private void ReadConfig()
        {
            string path = ConfigHelper.CheckEFConfigFolder("TnHItemStore");
            if (File.Exists(path+"Config.xml"))
            {
                EF_TnHItemStore_GlobalObject.GetInstance().Config= ConfigHelper.Read(path + "Config.xml");
                if(EF_TnHItemStore_GlobalObject.GetInstance().Config == null)
                {
                    EF_TnHItemStore_GlobalObject.GetInstance().Config = EF_TnHItemStore_GlobalObject.GetDefaultConfig();
                }
                else
                {
                    if(EF_TnHItemStore_GlobalObject.GetInstance().Config.version < version)
                    {
                        EF_TnHItemStore_GlobalObject.GetInstance().Config = EF_TnHItemStore_GlobalObject.GetDefaultConfig();
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                EF_TnHItemStore_GlobalObject.GetInstance().Config = EF_TnHItemStore_GlobalObject.GetDefaultConfig();
            }
            ConfigHelper.Store(path + "Config.xml", EF_TnHItemStore_GlobalObject.GetInstance().Config);
        }
        /// <summary>
        /// For every item in IM.SCD's value lists, copies its Sprite and Description onto the first
        /// config define with the same ID; the break means a second define sharing that ID gets
        /// nothing. Must run after ReadConfig, since it writes into the current Config.
        /// </summary>
        private void SetConfigSprite()
        {
            foreach(var items in IM.SCD.Values)
            {
                foreach(var item in items)
                {
                    foreach(var def in EF_TnHItemStore_GlobalObject.GetInstance().Config.ItemDefines)
                    {
                        if(item.ItemID == def.ID)
                        {
                            def.TargetSprite = item.Sprite;
                            def.Description = item.Description;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Any scene with a _GameManager or a TNH_Manager counts as a game start, but Update only
        /// scans when a TNH_Manager was found; every other scene clears all state so Update does nothing.
        /// </summary>
        private void SceneChanged(Scene from, Scene to)
        {
            if(GameObject.Find("_GameManager") || UnityEngine.Object.FindObjectOfType<TNH_Manager>())
            {
                Console.Write("TNH game start");
                ReadConfig();
                SetConfigSprite();
                Manager = UnityEngine.Object.FindObjectOfType<TNH_Manager>();
                AssignedStores = new Dictionary<Vector3, GameObject>();
                ThisScanObjList = new List<Vector3>();
                WaitList = new List<GameObject>();
                isTnH = Manager != null;
                timer = 0;
                LastHoldChangeCounter = -1;
                EF_TnHItemStore_GlobalObject.GetInstance().HoldChangeCounter = 0;
                EF_TnHItemStore_GlobalObject.GetInstance().Checked = false;
                // Result is checked right after the request, so the pool is filled only if the
                // prefab is already available when the scene changes.
                ACallback = IM.OD["EF.TnHItemStore"].GetGameObjectAsync();
                if (ACallback.Result)
                {
                    // Pre-creates eight parked stores so the first scans can move them into place
                    // instead of instantiating.
                    for(int i = 0; i < 8; ++i)
                    {
                        GameObject Store = UnityEngine.Object.Instantiate(ACallback.Result);
                        Store.transform.position = new Vector3(10000, 10000, 500);
                        WaitList.Add(Store);
                    }
                }
                else
                {
                    Console.Write("TnHItemStore:Can't find store object,please wait for the assets load or report a bug,current scene name : {0}", SceneManager.GetActiveScene().name);
                }
            }
            else
            {
                Console.Write("No TNH game start");
                AssignedStores = null;
                isTnH = false;
                Manager = null;
                timer = 0;
                LastHoldChangeCounter = -1;
                WaitList = null;
                ThisScanObjList = null;
                EF_TnHItemStore_GlobalObject.GetInstance().HoldChangeCounter = 0;
                EF_TnHItemStore_GlobalObject.GetInstance().Checked = false;
            }
        }
        /// <summary>
        /// Overwrite true replaces an existing key; false uses Add, which throws if the key already
        /// exists.
        /// </summary>
        IEnumerator SpawnItemStoreC(Vector3 Pos,Quaternion Rot,Vector3 Axis,bool Overwrite)
        {
            // Instantiates a store, waits for a later frame at the yield, then places it 0.2 units
            // along Axis from Pos (or parks it when the buff config disables stores) and records
            // it under Pos. Because the entry appears only after the yield, a scan in between
            // still sees Pos as unassigned.
            if (ACallback.Result)
            {
                GameObject Store= UnityEngine.Object.Instantiate(ACallback.Result);
                yield return Store;
                Store.transform.position = Pos + Axis * 0.2f;
                if (BuffSystem.EF_BuffSystem_GlobalObject.GetInstance().Config.DisableTnHItemStore)
                {
                    Store.transform.position = new Vector3(10000, 10000, 500);
                }
                Store.transform.rotation = Rot;
                // Checked after the yield because the instance may have been destroyed in the
                // meantime; a destroyed store is not recorded.
                if (Store)
                {
                    if (Overwrite)
                    {
                        AssignedStores[Pos] = Store;
                    }else
                    {
                        AssignedStores.Add(Pos, Store);
                    }
                }
            }
            else
            {
                Console.Write("TnHItemStore:Can't find store object,please wait for the assets load or report a bug,current scene name : {0}", SceneManager.GetActiveScene().name);
            }
        }
        private void SpawnItemStore(Vector3 Pos, Quaternion Rot, Vector3 Axis,bool Overwrite)
        {
            StartCoroutine(SpawnItemStoreC(Pos, Rot, Axis, Overwrite));
        }
        void Start()
        {
            // All state resets are driven by scene changes; the patch makes each completed hold
            // bump the shared counter and clear Checked, which starts the next rescan in Update.
            SceneManager.activeSceneChanged += SceneChanged;
            HoldEndEventPatch.Patch(harmony);
        }

        void Update()
        {
            if (isTnH == true)
            {
                timer = timer + Time.deltaTime;
                // Wraps the timer back by UpdateRate once it passes it, e.g. 1.05 becomes 0.05.
                if (timer > UpdateRate)
                {
                    timer = timer - UpdateRate;
                }
                // A scan runs when a hold has ended since the last scan or when Checked is false.
                // Checked is set only inside the supply-point loop, so a scan that finds no supply
                // points leaves it false and repeats every frame.
                if(LastHoldChangeCounter != EF_TnHItemStore_GlobalObject.GetInstance().HoldChangeCounter || EF_TnHItemStore_GlobalObject.GetInstance().Checked==false)
                {
                    LastHoldChangeCounter = EF_TnHItemStore_GlobalObject.GetInstance().HoldChangeCounter;
                    ThisScanObjList.Clear();
                    List<TNH_ObjectConstructor> SupplyPoints = new List<TNH_ObjectConstructor>();
                    foreach (var sp in Manager.SupplyPoints)
                    {
                        // m_constructor is private on TNH_SupplyPoint, so it is read by
                        // reflection; a null value means that supply point has no constructor at
                        // the moment and is skipped.
                        FieldInfo constructor = typeof(TNH_SupplyPoint).GetField("m_constructor", BindingFlags.Instance|BindingFlags.NonPublic);
                        GameObject target = (GameObject)constructor.GetValue(sp);
                        if (target != null)
                        {
                            SupplyPoints.Add(target.GetComponent<TNH_ObjectConstructor>());
                            Console.Write("TnHItemStore:CheckValidSupplyPoint.");
                        }
                    }
                    // If no supply point yields a constructor, every TNH_ObjectConstructor in the
                    // scene is used instead.
                    if (SupplyPoints.Count <= 0)
                    {
                        SupplyPoints = UnityEngine.Object.FindObjectsOfType<TNH_ObjectConstructor>().ToList();
                        Console.Write("Fallback");
                    }
                    foreach (var sp in SupplyPoints)
                    {
                        // Stores are keyed by exact position, so a constructor that moves even
                        // slightly counts as a new supply point.
                        if (AssignedStores.ContainsKey(sp.gameObject.transform.position))
                        {
                            GameObject Store = null;
                            // A present key whose store is null or destroyed (for example one
                            // parked by an earlier scan) is refilled; a key with a live store is
                            // left as it is.
                            if(!AssignedStores.TryGetValue(sp.gameObject.transform.position,out Store) || !Store)
                            {
                                if (WaitList.Count>0)
                                {
                                    Console.Write("Move old store to a old supply point.");
                                    WaitList[0].transform.position = sp.gameObject.transform.position + sp.gameObject.transform.up * 0.2f;
                                    if (BuffSystem.EF_BuffSystem_GlobalObject.GetInstance().Config.DisableTnHItemStore)
                                    {
                                        WaitList[0].transform.position = new Vector3(10000, 10000, 500);
                                    }
                                    WaitList[0].transform.rotation = sp.gameObject.transform.rotation;
                                    // Indexer rather than Add because the key already exists.
                                    AssignedStores[sp.gameObject.transform.position] = WaitList[0];
                                    WaitList.RemoveAt(0);
                                }
                                else
                                {
                                    Console.Write("Spawn new store for a old supply point.");
                                    // Overwrite is true because the key exists; the coroutine
                                    // replaces its null value.
                                    SpawnItemStore(sp.gameObject.transform.position, sp.gameObject.transform.rotation, sp.gameObject.transform.up, true);
                                }
                            }
                        }
                        else
                        {
                            if (WaitList.Count > 0)
                            {
                                Console.Write("Move old store to a new supply point.");
                                WaitList[0].transform.position = sp.gameObject.transform.position + sp.gameObject.transform.up * 0.2f;
                                if (BuffSystem.EF_BuffSystem_GlobalObject.GetInstance().Config.DisableTnHItemStore)
                                {
                                    WaitList[0].transform.position = new Vector3(10000, 10000, 500);
                                }
                                WaitList[0].transform.rotation = sp.gameObject.transform.rotation;
                                // Add cannot collide here, since ContainsKey was false.
                                AssignedStores.Add(sp.gameObject.transform.position, WaitList[0]);
                                WaitList.RemoveAt(0);
                            }else
                            {
                                Console.Write("Spawn new store for a new supply point.");
                                // Overwrite is false: the key is absent now, and the coroutine
                                // adds it a frame later.
                                SpawnItemStore(sp.gameObject.transform.position, sp.gameObject.transform.rotation, sp.gameObject.transform.up, false);
                            }
                        }
                        // Every scanned position is kept so the cleanup below can spot assigned
                        // positions that no supply point has any more.
                        ThisScanObjList.Add(sp.gameObject.transform.position);
                        EF_TnHItemStore_GlobalObject.GetInstance().Checked = true;
                    }
                    // Changed keys are collected first because assigning into AssignedStores while
                    // enumerating its Keys would invalidate the enumerator.
                    var keys = new List<Vector3>();
                    foreach(var pos in AssignedStores.Keys)
                    {
                        if (!ThisScanObjList.Contains(pos))
                        {
                            // Only live stores are parked and pooled; entries that are already
                            // null stay null.
                            if (AssignedStores[pos])
                            {
                                Console.Write("Move out a store for a invalid supply point.");
                                AssignedStores[pos].transform.position = new Vector3(10000, 10000, 500);
                                WaitList.Add(AssignedStores[pos]);
                                keys.Add(pos);
                            }
                        }
                    }
                    foreach (var pos in keys)
                    {
                        // The key stays with a null value, so if that position comes back, the
                        // branch for known positions refills it from the pool.
                        AssignedStores[pos] = null;
                    }
                }
            }
        }
    }
}
