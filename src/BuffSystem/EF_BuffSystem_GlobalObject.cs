namespace EF.BuffSystem
{
    /// <summary>
    /// Process-wide state of the buff system, read by other plug-ins such as the item store.
    /// </summary>
    public class EF_BuffSystem_GlobalObject
    {
        private EF_BuffSystem_GlobalObject() { }
        private static readonly EF_BuffSystem_GlobalObject Instance = new EF_BuffSystem_GlobalObject();
        public BuffSystem_Config Config = new BuffSystem_Config();
        public static EF_BuffSystem_GlobalObject GetInstance()
        {
            return Instance;
        }
    }
    public class BuffSystem_Config
    {
        /// <summary>
        /// When set, item stores are still assigned to supply points but kept at the off-map point.
        /// </summary>
        public bool DisableTnHItemStore = false;
    }
}
