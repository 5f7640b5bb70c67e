using EF.BepInPlug.TnHItemStore;
using EF.BuffSystem;
using EF.TnHItemStore;
using FistVR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace EF.Tests
{
    /// <summary>
    /// One class, so that no two tests run at once: the plug-in, the singletons, the engine's live
    /// objects and the Harmony patch are process-wide. The tests play the loader's and the game's part.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// The point where stores that no point uses are kept; positions are compared to it with no
        /// tolerance.
        /// </summary>
        private static readonly Vector3 Parked = new Vector3(10000, 10000, 500);
        /// <summary>
        /// Static, as xUnit makes a new instance for each test while the plug-in must be added only
        /// once.
        /// </summary>
        private static GameObject Loader;
        private static string ConfigPath;
        private GameObject StorePrefab;
        private TNH_Manager Manager;
        /// <summary>
        /// AddPoint appends to Points and Constructors together, so Points[i] is the point of
        /// Constructors[i].
        /// </summary>
        private List<TNH_SupplyPoint> Points = new List<TNH_SupplyPoint>();
        private List<GameObject> Constructors = new List<GameObject>();

        public PluginTests()
        {
            // Loader is never destroyed below, so this holds only for the first test; this == is
            // Object's, which would also count a destroyed loader as null.
            if (Loader == null)
            {
                // Set before the config path is taken, so the tests' config lives in a fresh
                // temporary folder.
                Environment.SetEnvironmentVariable("USERPROFILE", Directory.CreateTempSubdirectory().FullName + "/");
                ConfigPath = ConfigHelper.CheckEFConfigFolder("TnHItemStore") + "Config.xml";
                Loader = new GameObject("BepInEx_Manager");
                Loader.AddComponent<Plugin>();
                EngineLoop.PlayFrame(0.02f);
            }
            // The game destroys the last scene's objects when it leaves it.
            foreach (GameObject o in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(o => o != Loader))
            {
                UnityEngine.Object.Destroy(o);
            }
            // Leaving for the main menu resets Checked and the hold counter, as
            // GameStartParksEightStoresAndLeavingResetsTheCounter checks, so each test starts from
            // that state.
            SceneManager.LoadScene("MainMenu");
            // With no file, the next TakeAndHold load writes the defaults; File.Delete does
            // nothing when the file is absent.
            File.Delete(ConfigPath);
            IM.SCD.Clear();
            // Clones of this prefab are named "ItemStore(Clone)", the name Stores looks for.
            StorePrefab = new GameObject("ItemStore");
            IM.OD["EF.TnHItemStore"] = new FVRObject { Prefab = StorePrefab };
            // DisabledByTheBuffSystemStoresStayParked sets this, and it must not carry into later
            // tests.
            EF_BuffSystem_GlobalObject.GetInstance().Config.DisableTnHItemStore = false;
        }

        /// <summary>
        /// A manager with count supply points, each with its constructor on a line; none of them is
        /// turned unless the test turns it.
        /// </summary>
        private void BuildTnH(int count)
        {
            Manager = new GameObject("TNH").AddComponent<TNH_Manager>();
            for (int i = 0; i < count; ++i)
            {
                // Constructors at (0, 1, 5), (10, 1, 5) and on, ten units apart.
                AddPoint(new Vector3(i * 10, 1, 5));
            }
        }

        private TNH_SupplyPoint AddPoint(Vector3 pos)
        {
            GameObject c = new GameObject("Constructor");
            c.AddComponent<TNH_ObjectConstructor>();
            c.transform.position = pos;
            // Turned about its up, so that each store must take its own constructor's rotation.
            c.transform.rotation = Quaternion.AngleAxis(Constructors.Count * 10 + 10, Vector3.up);
            TNH_SupplyPoint sp = new GameObject("SupplyPoint").AddComponent<TNH_SupplyPoint>();
            sp.SetConstructor(c);
            Manager.SupplyPoints.Add(sp);
            Points.Add(sp);
            Constructors.Add(c);
            return sp;
        }

        private List<GameObject> Stores()
        {
            return UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name == "ItemStore(Clone)").ToList();
        }

        private GameObject StoreOver(GameObject c)
        {
            // A store counts as over c only when it stands exactly 0.2 along c's up with c's very
            // rotation; SingleOrDefault throws if two stores match.
            return Stores().SingleOrDefault(s => s.transform.position.Equals(c.transform.position + c.transform.up * 0.2f) && s.transform.rotation.Equals(c.transform.rotation));
        }

        private void EndHold(bool success)
        {
            Manager.HoldPointCompleted(null, success);
            // The frame after the hold end gives the plug-in its frame to act.
            EngineLoop.PlayFrame(0.02f);
        }

        [Fact]
        public void ConfigIsWrittenKeptOrReplacedByItsVersion()
        {
            BuildTnH(0);
            SceneManager.LoadScene("TakeAndHold");
            TnHItemStore_ItemDefines written = ConfigHelper.Read(ConfigPath);
            // A missing file is written with version 3 and 30 entries.
            Assert.Equal(3, written.version);
            Assert.Equal(30, written.ItemDefines.Count);
            Assert.Equal("EF.Item.Med.AI2", written.ItemDefines[0].ID);

            // A file written by hand, on one line, which a rewrite would change.
            string own = "<TnHItemStore_ItemDefines><ItemDefines><TnHItemStore_ItemDefine><ID>Own.Item</ID></TnHItemStore_ItemDefine></ItemDefines><version>{0}</version></TnHItemStore_ItemDefines>";
            // Same version: the file is read as it is, not rewritten, and its one entry becomes
            // the config.
            File.WriteAllText(ConfigPath, string.Format(own, 3));
            // LoadScene raises activeSceneChanged even when the name repeats, so each call here
            // reloads the config.
            SceneManager.LoadScene("TakeAndHold");
            Assert.Equal(string.Format(own, 3), File.ReadAllText(ConfigPath));
            Assert.Equal("Own.Item", EF_TnHItemStore_GlobalObject.GetInstance().Config.ItemDefines.Single().ID);

            // An older version is replaced by the 30 defaults, on disk and in memory.
            File.WriteAllText(ConfigPath, string.Format(own, 2));
            SceneManager.LoadScene("TakeAndHold");
            Assert.Equal(30, ConfigHelper.Read(ConfigPath).ItemDefines.Count);
            Assert.Equal(30, EF_TnHItemStore_GlobalObject.GetInstance().Config.ItemDefines.Count);

            File.WriteAllText(ConfigPath, "<TnHItemStore_ItemDefines>");
            // The event is raised synchronously, so the read error on malformed XML reaches this
            // LoadScene call, and the broken file is left as it was.
            Assert.ThrowsAny<InvalidOperationException>(() => SceneManager.LoadScene("TakeAndHold"));
            Assert.Equal("<TnHItemStore_ItemDefines>", File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void ConfigEntriesTakeTheArtOfTheItemWithTheirID()
        {
            Sprite afak = new Sprite { name = "AFAK" };
            // Only the entry whose ID matches an item takes its sprite and description; Other.Item
            // matches no entry.
            IM.SCD["Medical"] = new List<ItemSpawnerID>
            {
                new ItemSpawnerID { ItemID = "Other.Item", Sprite = new Sprite(), Description = "Other" },
                new ItemSpawnerID { ItemID = "EF.Item.Med.AFAK", Sprite = afak, Description = "First aid kit" },
            };
            BuildTnH(0);
            SceneManager.LoadScene("TakeAndHold");
            List<TnHItemStore_ItemDefine> defines = EF_TnHItemStore_GlobalObject.GetInstance().Config.ItemDefines;
            TnHItemStore_ItemDefine def = defines.Single(d => d.ID == "EF.Item.Med.AFAK");
            // The very sprite object, not a copy.
            Assert.Same(afak, def.TargetSprite);
            Assert.Equal("First aid kit", def.Description);
            Assert.All(defines.Where(d => d != def), d => Assert.True(d.TargetSprite == null && d.Description == ""));
        }

        [Fact]
        public void GameStartParksEightStoresAndLeavingResetsTheCounter()
        {
            BuildTnH(2);
            SceneManager.LoadScene("TakeAndHold");
            // Eight stores are parked as soon as TakeAndHold loads, before any frame, even with
            // only two points.
            Assert.Equal(8, Stores().Count(s => s.transform.position.Equals(Parked)));

            EndHold(true);
            Assert.True(EF_TnHItemStore_GlobalObject.GetInstance().Checked);
            Assert.Equal(1, EF_TnHItemStore_GlobalObject.GetInstance().HoldChangeCounter);
            // Destroying the scene's objects here, as the game would on leaving.
            Stores().ForEach(UnityEngine.Object.Destroy);
            UnityEngine.Object.Destroy(Manager.gameObject);
            SceneManager.LoadScene("MainMenu");
            Assert.Equal(0, EF_TnHItemStore_GlobalObject.GetInstance().HoldChangeCounter);
            Assert.False(EF_TnHItemStore_GlobalObject.GetInstance().Checked);

            // A manager object by name only, with no TNH_Manager component.
            new GameObject("_GameManager");
            SceneManager.LoadScene("TakeAndHold");
            Assert.Equal(8, Stores().Count(s => s.transform.position.Equals(Parked)));
            // With no TNH_Manager there is nothing to scan, and a frame must not throw.
            EngineLoop.PlayFrame(0.02f);
            Stores().ForEach(UnityEngine.Object.Destroy);

            // With no prefab loaded, no stores are spawned at all.
            IM.OD["EF.TnHItemStore"].Prefab = null;
            SceneManager.LoadScene("TakeAndHold");
            Assert.Empty(Stores());
        }

        [Fact]
        public void StoresStandOverEachConstructorAlongItsUp()
        {
            BuildTnH(10);
            // A quarter turn about z makes this constructor's up (-1, 0, 0), so its store must
            // stand at (29.8, 1, 5), beside it rather than above.
            Constructors[3].transform.rotation = Quaternion.AngleAxis(90, new Vector3(0, 0, 1));
            SceneManager.LoadScene("TakeAndHold");
            EngineLoop.PlayFrame(0.02f);
            // One frame places stores over eight constructors and the next the other two; the
            // total of ten shows no store was spawned twice.
            Assert.Equal(8, Constructors.Count(c => StoreOver(c)));
            EngineLoop.PlayFrame(0.02f);
            Assert.All(Constructors, c => Assert.NotNull(StoreOver(c)));
            Assert.Equal(10, Stores().Count);
        }

        [Fact]
        public void WithoutSupplyPointConstructorsEveryConstructorInTheSceneIsServed()
        {
            BuildTnH(0);
            // A point with no constructor, so no supply-point constructors are found and Checked
            // stays false.
            Manager.SupplyPoints.Add(new GameObject("SupplyPoint").AddComponent<TNH_SupplyPoint>());
            SceneManager.LoadScene("TakeAndHold");
            EngineLoop.PlayFrame(0.02f);
            Assert.False(EF_TnHItemStore_GlobalObject.GetInstance().Checked);

            // The scan goes on each frame until constructors turn up, with no hold ended.
            for (int i = 0; i < 3; ++i)
            {
                GameObject c = new GameObject("Constructor");
                c.AddComponent<TNH_ObjectConstructor>();
                c.transform.position = new Vector3(i, 0, i);
                Constructors.Add(c);
            }
            EngineLoop.PlayFrame(0.02f);
            Assert.All(Constructors, c => Assert.NotNull(StoreOver(c)));
        }

        [Fact]
        public void AfterAHoldStoresOfUnusedPointsAreParkedAndReused()
        {
            BuildTnH(8);
            SceneManager.LoadScene("TakeAndHold");
            EngineLoop.PlayFrame(0.02f);
            GameObject s0 = StoreOver(Constructors[0]);
            GameObject s1 = StoreOver(Constructors[1]);
            // Points 0 and 1 lose their constructors, so at the hold end their stores go back to
            // the parked point.
            Points[0].SetConstructor(null);
            Points[1].SetConstructor(null);
            EndHold(true);
            Assert.Equal(Parked, s0.transform.position);
            Assert.Equal(Parked, s1.transform.position);

            Points[1].SetConstructor(Constructors[1]);
            EndHold(false);
            // Either parked store may be reused; the total staying eight shows no new one was
            // spawned.
            Assert.Contains(StoreOver(Constructors[1]), new[] { s0, s1 });
            Assert.Equal(8, Stores().Count);

            // A new point, scanned first, takes the last parked store, so the returning one has a
            // store spawned for it, placed a frame later.
            TNH_SupplyPoint late = AddPoint(new Vector3(-20, 0, 0));
            // AddPoint appends, so the point is moved to the front to be scanned first.
            Manager.SupplyPoints.Remove(late);
            Manager.SupplyPoints.Insert(0, late);
            Points[0].SetConstructor(Constructors[0]);
            EndHold(true);
            // The late point took the one parked store left, so point 0 gets a new store, placed
            // only after the next frame, which brings the total to nine.
            Assert.NotNull(StoreOver(Constructors[8]));
            EngineLoop.PlayFrame(0.02f);
            Assert.NotNull(StoreOver(Constructors[0]));
            Assert.Equal(9, Stores().Count);
        }

        [Fact]
        public void DisabledByTheBuffSystemStoresStayParked()
        {
            // With the flag set, stores are still spawned for all ten points, but none leaves the
            // parked point, even across hold ends.
            EF_BuffSystem_GlobalObject.GetInstance().Config.DisableTnHItemStore = true;
            BuildTnH(10);
            SceneManager.LoadScene("TakeAndHold");
            EngineLoop.PlayFrame(0.02f);
            EngineLoop.PlayFrame(0.02f);
            Points[0].SetConstructor(null);
            EndHold(true);
            Points[0].SetConstructor(Constructors[0]);
            EndHold(true);
            Assert.Equal(10, Stores().Count);
            Assert.All(Stores(), s => Assert.Equal(Parked, s.transform.position));
        }
    }
}
