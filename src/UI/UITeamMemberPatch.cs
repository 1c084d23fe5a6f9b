/*
 * Replaces UITeamMember.SetCharacterDataDLC: it passes iValue to the character's
 * SetNowPracticeExp, then calls the regular SetCharacterData, and the original method never runs.
 */
using HarmonyLib;
using Heluo;
using static Heluo.Wulin.Game;
using Heluo.Wulin.UI;
using UnityEngine;

namespace Z_XiakePre_Pllugin.UI
{
    internal class UITeamMemberPatch
    {
        [HarmonyPatch(typeof(UITeamMember), "SetCharacterDataDLC")]
        private class UITeamMember_SetCharacterDataDLC_Patch
        {
            private static bool Prefix(UITeamMember __instance, CharacterData charData, int iValue)
            {
                charData.SetNowPracticeExp(iValue);
                __instance.SetCharacterData(charData, iValue);

                return false;
            }
        }
	}
}
