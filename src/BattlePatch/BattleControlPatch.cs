/*
 * Holds the pool of battle track names, Battle000 through Battle018, filled once by the static
 * constructor, and hands out one at random for each request.
 */
using System.Collections.Generic;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    class BattleControlPatch
    {
        static List<string> m_BattleBGList;
        static BattleControlPatch()
        {
            m_BattleBGList = new List<string>(24);
            Init();
        }

        /// <summary>
        /// Appends 19 names on every call, formatted with three digits, such as Battle007.
        /// </summary>
        public static void Init()
        {
            for (int i = 0; i < 19; i++)
            {
                m_BattleBGList.Add(string.Format("Battle{0:D3}", i));
            }
        }

        public static string GetBattleBG()
        {
            return Utility.GetRandomElement(m_BattleBGList);
        }
    }
}
