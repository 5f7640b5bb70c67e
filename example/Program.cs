// The start: plays the plug-in loader's and the game's part with the stand-ins in stubs/, and prints
// where the plug-in puts its stores.
using EF.BepInPlug.TnHItemStore;
using EF.TnHItemStore;
using FistVR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EF.Example
{
    /// <summary>
    /// Runs the plug-in once through a game start, two hold ends and a return to the main menu,
    /// printing the stores after each step.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The constructors in the order of their supply points; PrintStores walks them by index,
        /// so the list stays whole even when a point loses its constructor.
        /// </summary>
        private static List<GameObject> Constructors = new List<GameObject>();

        public static void Main(string[] args)
        {
            // With no argument the profile goes to a fresh temporary folder, so the run starts
            // from an empty folder.
            string home = args.Length > 0 ? Path.GetFullPath(args[0]) : Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(home);
            // TrimEnd and then one slash leave exactly one trailing slash, whether or not the
            // argument ended in one; this is set before ConfigHelper is first asked for the
            // folder.
            Environment.SetEnvironmentVariable("USERPROFILE", home.TrimEnd('/') + "/");
            Say("Config.xml: " + ConfigHelper.CheckEFConfigFolder("TnHItemStore") + "Config.xml");

            // Missing art is a blank placeholder: the store prefab is a plain GameObject.
            GameObject prefab = new GameObject("EF.TnHItemStore");
            // Instantiate names a copy after its original plus "(Clone)", so the stores appear as
            // "EF.TnHItemStore(Clone)", the name PrintStores looks for.
            IM.OD["EF.TnHItemStore"] = new FVRObject { Prefab = prefab };
            IM.SCD["Medical"] = new List<ItemSpawnerID>
            {
                new ItemSpawnerID { ItemID = "EF.Item.Med.AFAK", Sprite = new Sprite { name = "AFAK" }, Description = "Individual first aid kit" },
                new ItemSpawnerID { ItemID = "EF.Item.Med.Bandage", Sprite = new Sprite { name = "Bandage" }, Description = "Aseptic bandage" },
                new ItemSpawnerID { ItemID = "Example.Item.Canteen", Sprite = new Sprite { name = "Canteen" }, Description = "Not sold by the stores" },
            };
            Say("Registered the store prefab and " + IM.SCD["Medical"].Count + " items.");

            GameObject loader = new GameObject("BepInEx_Manager");
            loader.AddComponent<Plugin>();
            // The first frame calls the plug-in's Start, as the loader would.
            EngineLoop.PlayFrame(0.02f);
            Say("Plugin started.");

            TNH_Manager manager = new GameObject("_GameManager").AddComponent<TNH_Manager>();
            for (int i = 0; i < 10; ++i)
            {
                GameObject c = new GameObject("Constructor " + i);
                c.AddComponent<TNH_ObjectConstructor>();
                c.transform.position = new Vector3(i * 10, 0, 20);
                TNH_SupplyPoint sp = new GameObject("Supply point " + i).AddComponent<TNH_SupplyPoint>();
                sp.SetConstructor(c);
                manager.SupplyPoints.Add(sp);
                Constructors.Add(c);
            }
            // A quarter turn about x: AngleAxis gives (0.71, 0, 0, 0.71), and turning (0, 1, 0) by
            // it yields (0, 0, 1), the up printed below.
            Constructors[4].transform.rotation = Quaternion.AngleAxis(90, new Vector3(1, 0, 0));
            SceneManager.LoadScene("TakeAndHold");
            // Two frames, since in the tests, with ten points, the stores over eight constructors
            // are in place after the first frame and the other two after the second.
            EngineLoop.PlayFrame(0.02f);
            EngineLoop.PlayFrame(0.02f);
            Say("Take and Hold started, constructor 4 turned so that its up is " + Constructors[4].transform.up + ".");
            PrintStores();
            int withArt = EF_TnHItemStore_GlobalObject.GetInstance().Config.ItemDefines.Count(d => d.TargetSprite != null);
            Say(withArt + " config items got their art.");

            foreach (int i in new[] { 1, 5, 8 })
            {
                // These points become unused at the next hold end; the tests expect their stores
                // parked, so PrintStores shows none for them.
                manager.SupplyPoints[i].SetConstructor(null);
            }
            // The hold point is passed as null, and the frame after gives the plug-in its frame to
            // act on the ended hold.
            manager.HoldPointCompleted(null, true);
            EngineLoop.PlayFrame(0.02f);
            Say("Hold ended; points 1, 5 and 8 have no constructor.");
            PrintStores();

            // The tests expect a returning point to take a parked store rather than a new one, and
            // a failed hold to rescan as a won one does.
            manager.SupplyPoints[5].SetConstructor(Constructors[5]);
            manager.HoldPointCompleted(null, false);
            EngineLoop.PlayFrame(0.02f);
            Say("Hold ended; point 5 has its constructor back.");
            PrintStores();

            // Stands in for the game clearing the scene: the loader is kept because the plug-in
            // lives on, and the prefab because IM.OD still points to it.
            foreach (GameObject o in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(o => o != loader && o != prefab))
            {
                UnityEngine.Object.Destroy(o);
            }
            // In the tests, leaving for the main menu resets the counter, so 0 is printed below.
            SceneManager.LoadScene("MainMenu");
            EngineLoop.PlayFrame(0.02f);
            Say("Left for the main menu; the plugin has stopped, HoldChangeCounter = " + EF_TnHItemStore_GlobalObject.GetInstance().HoldChangeCounter + ".");
        }

        /// <summary>
        /// A point's store is the one within a unit of its constructor; the rest are parked.
        /// </summary>
        private static void PrintStores()
        {
            // Stores are told from other objects only by the clone name; parked ones are included.
            List<GameObject> stores = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name == "EF.TnHItemStore(Clone)").ToList();
            List<string> lines = new List<string>();
            for (int i = 0; i < Constructors.Count; ++i)
            {
                Vector3 c = Constructors[i].transform.position;
                // The sum of axis distances must be under one unit: a store stands 0.2 along its
                // constructor's up, at most about 0.35 in this sum, so a turned constructor's
                // store still matches, while parked stores never do.
                GameObject store = stores.FirstOrDefault(s => Math.Abs(s.transform.position.x - c.x) + Math.Abs(s.transform.position.y - c.y) + Math.Abs(s.transform.position.z - c.z) < 1);
                // The store in a bool context uses Object's implicit conversion, false for the
                // null from FirstOrDefault.
                lines.Add("  Supply point " + i + ": constructor at " + c + ", store at " + (store ? store.transform.position.ToString() : "none"));
            }
            Vector3 parked = new Vector3(10000, 10000, 500);
            // Exact Vector3 equality, which the tests also use for parked stores.
            lines.Add("  Parked at " + parked + ": " + stores.Count(s => s.transform.position.Equals(parked)) + " of " + stores.Count + " stores");
            Say(string.Join("\n", lines));
        }

        /// <summary>
        /// On a line of its own, since the plugin's messages end with no line break.
        /// </summary>
        private static void Say(string line)
        {
            Console.Write("\n" + line + "\n");
        }
    }
}
