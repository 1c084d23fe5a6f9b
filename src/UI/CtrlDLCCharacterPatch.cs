/*
 * Harmony patches on the DLC character controller that take over how inner arts are listed, which
 * one is shown as practised and what the hover panel shows, and that refresh the added
 * counter-ability and attack-type displays after character data updates. The first two patches are
 * prefixes returning false, so the game's own method bodies are skipped and these run instead. The
 * third runs after UpdateCaracterData and writes through the static UIDLCCharacterDecorator, whose
 * widgets exist only once its CreateNeigongGrid has run from the UI's Start.
 */
using HarmonyLib;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using UnityEngine;
using Z_XiakePre_Pllugin.UI;
namespace Z_XiakePre_Pllugin.UI
{
    public class CtrlDLCCharacterPatch
    {
        [HarmonyPatch(typeof(CtrlDLCCharacter), nameof(CtrlDLCCharacter.CharaNeigong))]
        public class CtrlDLCCharacter_CharaNeigong_Patch
        {
            static bool Prefix(CtrlDLCCharacter __instance)
            {
                // Each inner art in the character's list goes to slot i; SetNeigong is itself
                // postfixed in UIDLCCharacterPatch, so the same call also fills the decorator's
                // extra widget at that index.
                for (int i = 0; i < __instance.m_CurCaraData.NeigongList.Count; i++)
                {
                    if (__instance.m_UICharacter != null)
                    {
                        __instance.m_UICharacter.SetNeigong(i, __instance.m_CurCaraData.NeigongList[i], __instance.type, __instance.m_CurCaraData.NeigongList[i].iLevel);
                    }
                }
                // An empty list still produces one call, for slot 0, with a null art and level 0,
                // so that slot is reset.
                if (__instance.m_CurCaraData.NeigongList.Count <= 0 && __instance.m_UICharacter != null)
                {
                    __instance.m_UICharacter.SetNeigong(0, null, __instance.type, 0);
                }
                SetPracticeNeigong(__instance);
                // Returning false stops Harmony from running the game's CharaNeigong after this
                // body.
                return false;
            }

            /// <summary>
            /// Shows the inner skill being practised; if the current practice is not an inner
            /// skill, NeigongList[0], if any, is used and written back as NowPractice.
            /// </summary>
            public static void SetPracticeNeigong(CtrlDLCCharacter __instance)
            {
                NpcNeigong inNeigong = null;
                NpcSkill nowPractice = __instance.m_CurCaraData.GetNowPractice();
                if (nowPractice != null && nowPractice.m_SkillType == NpcSkill.SkillType.INNER)
                {
                    inNeigong = nowPractice as NpcNeigong;
                }
                else if (__instance.m_CurCaraData.NeigongList.Count > 0)
                {
                    inNeigong = __instance.m_CurCaraData.NeigongList[0];
                    // NowPractice is set to the ID of the art chosen here, so the stored practice
                    // and the displayed one agree.
                    __instance.m_CurCaraData.NowPractice = __instance.m_CurCaraData.NeigongList[0].m_Neigong.m_iNeigongID;
                }
                // With no inner art, nothing is practised and the slot shows empty.
                Traverse.Create(__instance.m_UICharacter).Field("m_Neigong")
                    .GetValue<WgDLCNeigong>().SetNeigong(inNeigong, __instance.type, inNeigong?.iLevel ?? 0);
            }
        }


        [HarmonyPatch(typeof(CtrlDLCCharacter), nameof(CtrlDLCCharacter.OnNeigonHover))]
        class CtrlDLCCharacter_OnNeigonHover_Patch
        {
            static bool Prefix(CtrlDLCCharacter __instance, GameObject go, bool bhover)
            {
                // The two-form panel is reset on both hover in and hover out; ResetTwoForm is
                // postfixed to also hide the counter-ability panel.
                __instance.m_UICharacter.ResetTwoForm();
                if (bhover)
                {
                    NpcNeigong npcNeigong = null;
                    // Only the first art marked bUse is shown; if none is marked, npcNeigong stays
                    // null and UpdateSkillTowForm receives null along with the character's total
                    // INT.
                    for (int i = 0, cnt = __instance.m_CurCaraData.NeigongList.Count; i < cnt; i++)
                    {
                        if (__instance.m_CurCaraData.NeigongList[i].bUse)
                        {
                            npcNeigong = __instance.m_CurCaraData.NeigongList[i];
                            break;
                        }
                    }
                    __instance.m_UICharacter.UpdateSkillTowForm(npcNeigong, __instance.m_CurCaraData._TotalProperty.Get(CharacterData.PropertyType.INT));
                }
                return false;
            }
        }



        [HarmonyPatch(typeof(CtrlDLCCharacter), nameof(CtrlDLCCharacter.UpdateCaracterData))]
        class CtrlDLCCharacter_UpdateCaracterData_Patch
        {
            /// <summary>
            /// Runs after the game's UpdateCaracterData, so it reads the refreshed m_CurCaraData;
            /// both calls write through the decorator's static state.
            /// </summary>
            static void Postfix(CtrlDLCCharacter __instance)
            {
                UIDLCCharacterPatch.UIDLCCharacterDecorator.UpdateNowCounterAbility();
                CharaAtkDefType(__instance);
            }

            static void CharaAtkDefType(CtrlDLCCharacter __instance)
            {
                var weaponList = __instance.m_CurCaraData.WeaponTypeList;
                int index = 0;
                for (int i = 0, cnt = weaponList.Count; i < cnt; i++)
                {
                    var weapon = weaponList[i];
                    // Weapon types map onto property types by an offset of 20: a weapon whose enum
                    // value is 3 reads property 23 from the martial-arts totals.
                    CharacterData.PropertyType type = (CharacterData.PropertyType)((int)weapon + 20);
                    int value = __instance.m_CurCaraData._TotalProperty._MartialArts.Get(type);
                    // Values of 500 or more are shown less 500, e.g. 620 shows as 120, while 499
                    // stays 499.
                    if (value >= 500)
                    {
                        value = value - 500;
                    }
                    UIDLCCharacterPatch.UIDLCCharacterDecorator.SetCharaAtkType(index, type, value);
                    index++;
                }
                // Slots left over, up to three, get the -999 marker, which SetCharaAtkType treats
                // as hide; with two weapon types, slot 2 is hidden.
                for (int i = index; i < 3; i++)
                {
                    UIDLCCharacterPatch.UIDLCCharacterDecorator.SetCharaAtkType(i, CharacterData.PropertyType.STR, -999);
                }
            }

        }
    }
}
