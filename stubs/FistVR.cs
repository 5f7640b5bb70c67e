// Stand-in for the game's own classes (FistVR) that the plug-in uses: the Take-and-Hold manager, its
// supply and hold points, and the item data. Nothing of the game runs; its host sets these up.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace FistVR
{
    public class TNH_Manager : MonoBehaviour
    {
        public List<TNH_SupplyPoint> SupplyPoints = new List<TNH_SupplyPoint>();
        /// <summary>
        /// Called when a hold ends. The plug-in's Harmony postfix binds p and success by name, and it
        /// only runs while this method is not inlined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HoldPointCompleted(TNH_HoldPoint p, bool success)
        {
            Console.Write("TNH_Manager:HoldPointCompleted.");
        }
    }
    public class TNH_SupplyPoint : MonoBehaviour
    {
        private GameObject m_constructor = null;
        /// <summary>
        /// Gives the point its object constructor; null takes it away.
        /// </summary>
        public void SetConstructor(GameObject Constructor)
        {
            m_constructor = Constructor;
        }
    }
    public class TNH_ObjectConstructor : MonoBehaviour
    {
    }
    public class TNH_HoldPoint : MonoBehaviour
    {
    }
    public class ItemSpawnerID
    {
        public string ItemID = "";
        public Sprite Sprite = null;
        public string Description = "";
    }
    public class AnvilCallback<T> where T : class
    {
        public T Result = null;
    }
    public class FVRObject
    {
        /// <summary>
        /// The loaded prefab; null while the asset is not loaded.
        /// </summary>
        public GameObject Prefab = null;
        /// <summary>
        /// The callback's Result is the prefab as loaded at the time of the call.
        /// </summary>
        public AnvilCallback<GameObject> GetGameObjectAsync()
        {
            AnvilCallback<GameObject> Callback = new AnvilCallback<GameObject>();
            Callback.Result = Prefab;
            return Callback;
        }
    }
    /// <summary>
    /// The game's item data: SCD holds the spawner items by category, OD the objects by ID.
    /// </summary>
    public static class IM
    {
        public static Dictionary<string, List<ItemSpawnerID>> SCD = new Dictionary<string, List<ItemSpawnerID>>();
        public static Dictionary<string, FVRObject> OD = new Dictionary<string, FVRObject>();
    }
}
