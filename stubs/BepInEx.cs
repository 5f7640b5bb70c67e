// Stand-in for the BepInEx plug-in loader: the base class and the attributes that a plug-in carries.
// The loader itself is not rebuilt; whoever hosts the plug-in adds it to a GameObject.
using System;
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour
    {
    }
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID;
        public string Name;
        public string Version;
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInDependency : Attribute
    {
        public string DependencyGUID;
        public string MinimumVersion;
        public BepInDependency(string DependencyGUID, string MinimumVersion)
        {
            this.DependencyGUID = DependencyGUID;
            this.MinimumVersion = MinimumVersion;
        }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInProcess : Attribute
    {
        public string ProcessName;
        public BepInProcess(string ProcessName)
        {
            this.ProcessName = ProcessName;
        }
    }
}
