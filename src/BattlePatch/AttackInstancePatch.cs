/*
 * Keeps a side table that attaches three extra values to each AttackInstance: damage direction, a
 * preemptive flag and an internal-force shield amount. Entries are keyed by the AttackInstance
 * object itself and created on demand by the setters. The getters never add an entry; they return
 * Front, false or 0 when none exists. Entries stay in the static dictionary until Dispose runs,
 * which calls Clear on each patch and then empties the table.
 */
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    class AttackInstancePatch : PatchBase<AttackInstance>
    {
        /// <summary>
        /// One patch per AttackInstance, keyed by object reference; shared by every caller in the
        /// process.
        /// </summary>
        static System.Collections.Generic.Dictionary<AttackInstance, AttackInstancePatch> m_PatchDict = new System.Collections.Generic.Dictionary<AttackInstance, AttackInstancePatch>();
        private DamageDirection damageDirection;
        private bool isPreemptive;
        private float internalForceShieldDamage;
        public AttackInstancePatch(AttackInstance target) : base(target)
        {
        }

        /// <summary>
        /// Each patch's Clear runs before the dictionary is emptied, so no entry is left uncleared
        /// once the table is dropped.
        /// </summary>
        public static void Dispose()
        {
            foreach (var item in m_PatchDict.Values)
            {
                item.Clear();
            }
            m_PatchDict.Clear();
        }

        /// <summary>
        /// A duplicate add is logged as an error but not thrown, and the existing patch is
        /// returned, so callers always get the single entry for that instance.
        /// </summary>
        public static AttackInstancePatch Add(AttackInstance target)
        {
            if (!m_PatchDict.ContainsKey(target))
            {
                var instance = new AttackInstancePatch(target);
                m_PatchDict.Add(target, instance);
                return instance;
            }
            else
            {
                Log.Error(target + "重复添加补丁数据 " + nameof(AttackInstancePatch));
                return m_PatchDict[target];
            }
        }

        /// <summary>
        /// Creates the entry if absent, so a later GetDamageDirection for this instance returns the
        /// stored value instead of the Front default.
        /// </summary>
        public static void SetDamageDirection(AttackInstance instance, DamageDirection value)
        {
            if (m_PatchDict.TryGetValue(instance, out AttackInstancePatch item))
            {
                item.damageDirection = value;
            }
            else
            {
                item = Add(instance);
                item.damageDirection = value;
            }
        }
        /// <summary>
        /// Instances never set default to Front.
        /// </summary>
        public static DamageDirection GetDamageDirection(AttackInstance instance)
        {
            if (m_PatchDict.TryGetValue(instance, out AttackInstancePatch item))
            {
                return item.damageDirection;
            }
            return DamageDirection.Front;
        }
        /// <summary>
        /// Same create-on-demand pattern as SetDamageDirection.
        /// </summary>
        public static void SetIsPreemptive(AttackInstance instance, bool value)
        {
            if (m_PatchDict.TryGetValue(instance, out AttackInstancePatch item))
            {
                item.isPreemptive = value;
            }
            else
            {
                item = Add(instance);
                item.isPreemptive = value;
            }
        }
        public static bool GetIsPreemptive(AttackInstance instance)
        {
            if (m_PatchDict.TryGetValue(instance, out AttackInstancePatch item))
            {
                return item.isPreemptive;
            }
            return false;
        }

        /// <summary>
        /// Same create-on-demand pattern; the value is kept as a raw float with no range check.
        /// </summary>
        public static void SetInternalForceShieldDamage(AttackInstance instance, float value)
        {
            if (m_PatchDict.TryGetValue(instance, out AttackInstancePatch item))
            {
                item.internalForceShieldDamage = value;
            }
            else
            {
                item = Add(instance);
                item.internalForceShieldDamage = value;
            }
        }
        /// <summary>
        /// Returns 0 for instances that never had a shield value stored.
        /// </summary>
        public static float GetInternalForceShieldDamage(AttackInstance instance)
        {
            if (m_PatchDict.TryGetValue(instance, out AttackInstancePatch item))
            {
                return item.internalForceShieldDamage;
            }
            return 0;
        }
    }
}
