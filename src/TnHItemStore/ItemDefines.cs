/*
 * Defines the XML-serializable item-store config, one entry per store item plus a version number.
 * ConfigHelper finds the config folder under the user profile and reads and writes the config file
 * with XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace EF.TnHItemStore
{
    [Serializable]
    public class TnHItemStore_ItemDefine
    {
        /// <summary>
        /// Filled at runtime by Plugin.SetConfigSprite from the matching item; neither constructor
        /// sets it.
        /// </summary>
        public Sprite TargetSprite = null;
        [XmlElementAttribute]
        public string ID = "";
        [XmlElementAttribute]
        public int TokenPrice = 0;
        [XmlElementAttribute]
        public int ItemCount = 1;
        public string Description = "";
        public TnHItemStore_ItemDefine()
        {

        }
        public TnHItemStore_ItemDefine(string id,int tokenPrice,int itemCount)
        {
            ID = id;
            TokenPrice = tokenPrice;
            ItemCount = itemCount;
        }
    }
    [Serializable]
    public class TnHItemStore_ItemDefines
    {
        [XmlArrayAttribute]
        public List<TnHItemStore_ItemDefine> ItemDefines = new List<TnHItemStore_ItemDefine>();
        [XmlElementAttribute]
        public int version = 3;
    }
    public static class ConfigHelper
    {
        public static string GetUserProfilePath()
        {
            return Environment.ExpandEnvironmentVariables("%USERPROFILE%\\AppData\\LocalLow\\RUST LTD\\Hot Dogs Horseshoes and Hand Grenades");
        }
        public static string CheckEFConfigFolder(string SubName)
        {
            // Ends with a backslash so callers can append a file name directly, as ReadConfig does
            // with path + "Config.xml".
            string path = GetUserProfilePath() + "\\EF\\" + SubName + "\\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
        public static void Store(string path, TnHItemStore_ItemDefines Target)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TnHItemStore_ItemDefines));
            FileStream fs = File.OpenWrite(path);
            // OpenWrite does not truncate an existing file, so the length is reset here; otherwise
            // a shorter new document would leave old bytes after it.
            fs.Seek(0, SeekOrigin.Begin);
            fs.SetLength(0);
            serializer.Serialize(fs, Target);
            fs.Flush();
            fs.Close();
        }
        public static TnHItemStore_ItemDefines Read(string path)
        {
            using FileStream fs = new FileStream(path, FileMode.Open);
            XmlSerializer serializer = new XmlSerializer(typeof(TnHItemStore_ItemDefines));
            // ReadConfig replaces a null result with the defaults; malformed XML makes Deserialize
            // throw, and nothing here catches it.
            return serializer.Deserialize(fs) as TnHItemStore_ItemDefines;
        }
    }
}
