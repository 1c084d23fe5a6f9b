/*
 * Harmony prefixes that replace four CharacterData methods. Adding a passive node resolves the
 * given ID through RoguelikeManager, marks it used, and applies each entry of the resolved
 * level-up passive by its type. It defers to the original method only when no passive data exists.
 * Both experience getters return the character's practice experience instead. The neigong property
 * method sums each neigong's level-up bonuses into a fresh EquipProperty. Returning false from a
 * prefix skips the original, so these results fully replace it.
 */
using FileHelpers;
using HarmonyLib;
using Heluo;
using Heluo.Data;
using Heluo.Flow;
using Heluo.Logic.Flow.Wulin;
using Heluo.Wulin;
using Heluo.Wulin.Common;
using Heluo.Wulin.Game;
using Heluo.Wulin.Story;
using System.Collections.Generic;
using Z_XiakePre_Pllugin.Data;
using Z_XiakePre_Pllugin.Roguelike;
using static Z_XiakePre_Pllugin.Common.Log;

namespace Z_XiakePre_Pllugin.Data
{
    class CharacterDataPatchcs
    {
        [HarmonyPatch(typeof(CharacterData), "DLC_AddPassiveNode")]
        class CharacterData_DLC_AddPassiveNode_Patch
        {
            static bool Prefix(CharacterData __instance, int passiveNodeID)
            {
                // The incoming ID is treated as a roguelike node ID, and the node's Id is the real
                // passive ID. UseNode runs before the null check below, so the node is marked used
                // even when the original method then runs.
                RoguelikeManager.NodeData nodeData = RoguelikeManager.Instance.GetNodeData(passiveNodeID);
                RoguelikeManager.Instance.UseNode(passiveNodeID, __instance.iNpcID);
                int id = nodeData.Id;
                LevelUpPassiveNode passiveNode = LevelUpPassiveData.GetLevelUpPassiveNode(id);
                if (passiveNode == null)
                {
                    // Returning true lets the original DLC_AddPassiveNode run with the unchanged
                    // incoming ID.
                    return true;
                }
                __instance.passiveNodeList.Add(id);
                Traverse thisTraverse = Traverse.Create(__instance);
                // Set by any Property entry so that setTotalProperty runs once after the loop
                // rather than once per entry.
                bool CheckSetTotalProperty = false;
                for (int i = 0; i < passiveNode.m_PassiveNodeList.Count; i++)
                {
                    PassiveNode node = passiveNode.m_PassiveNodeList[i];
                    switch (node.pNodeType)
                    {
                        case PassiveNodeType.Property:
                            // The DLC_ helpers are invoked through Traverse rather than called
                            // directly.
                            thisTraverse.Method("DLC_Property", node.iValue1, node.iValue2).GetValue();
                            CheckSetTotalProperty = true;
                            break;
                        case PassiveNodeType.Routine:
                            thisTraverse.Method("DLC_AddRoutine", node.iValue1, node.iValue2).GetValue();
                            break;
                        case PassiveNodeType.Talent:
                            thisTraverse.Method("DLC_AddTalent", node.iValue1).GetValue();
                            break;
                        case PassiveNodeType.ResistPoint:
                            __instance.iResistPoint += node.iValue1;
                            break;
                        case PassiveNodeType.SkillPoint:
                            __instance.iSkillPoint += node.iValue1;
                            break;
                        case PassiveNodeType.Neigong:
                            NPC.m_instance.AddNeigong(__instance.iNpcID, node.iValue1, 1);
                            // Inside this switch, continue moves on to the next passive entry;
                            // nothing follows the switch, so it acts the same as break.
                            continue;
                        default:
                            continue;
                    }
                }
                if (CheckSetTotalProperty)
                {
                    __instance.setTotalProperty();
                }

                // Skips the original method, since the passive has already been applied here.
                return false;
            }
        }

        [HarmonyPatch(typeof(CharacterData), "DLC_NowLevelExp")]
        class CharacterData_DLC_NowLevelExp_Patch
        {
            static bool Prefix(CharacterData __instance,ref int __result)
            {
                // The original's value is discarded; the current practice experience is reported
                // instead.
                __result = __instance.GetNowPracticeCurExp();
                return false;
            }
        }
        [HarmonyPatch(typeof(CharacterData), "DLC_NowLevelUpExp")]
        class CharacterData_DLC_NowLevelUpExp_Patch
        {
            static bool Prefix(CharacterData __instance, ref int __result)
            {
                // The experience needed for the next practice level is reported.
                __result = __instance.GetNowPracticeNextExp();
                return false;
            }
        }

        [HarmonyPatch(typeof(CharacterData), "SetNeigongProperty")]
        class CharacterData_SetNeigongProperty_Patch
        {
            static bool Prefix(CharacterData __instance, ref EquipProperty __result)
            {
                EquipProperty equipProperty = new EquipProperty();
                // Reset before accumulating so that every property starts from its reset value and
                // only neigong bonuses are added.
                equipProperty.Reset();
                List<NpcNeigong> neigongList = __instance.NeigongList;
                foreach (NpcNeigong neigong in neigongList)
                {
                    neigong.m_Neigong.CheckConditionEffectOpen();
                    // The per-level bonus counts at most 9 levels. Level 5 gives 5 × m_iValue,
                    // while level 10 or 12 gives 9 × m_iValue, with the max-level bonus below
                    // added on top.
                    int num = neigong.iLevel >= 10 ? 9 : neigong.iLevel;
                    foreach (LevelUp levelUp in neigong.m_Neigong.m_LevelUP)
                    {
                        CharacterData.PropertyType propertyType = levelUp.m_Type;
                        int iValue = equipProperty.Get(propertyType);
                        equipProperty.Set(propertyType, iValue + levelUp.m_iValue * num);
                    }
                    // Max-level bonuses are added once, not scaled by level, for any neigong at
                    // level 10 or above.
                    if(neigong.iLevel >= 10)
                    {
                        foreach (LevelUp levelUp in neigong.m_Neigong.m_MaxLevelUP)
                        {
                            // Entries whose type is 0 are skipped.
                            if (levelUp.m_Type != 0 && levelUp.m_Type != (CharacterData.PropertyType)0)
                            {
                                CharacterData.PropertyType propertyType = levelUp.m_Type;
                                int iValue = equipProperty.Get(propertyType);
                                // Set returns false when the property type is not accepted; the
                                // bonus is then dropped and the numeric type is logged.
                                if (!equipProperty.Set(propertyType, iValue + levelUp.m_iValue))
                                {
                                    Info("NeigongData 確認 屬性參數  :" + ((int)levelUp.m_Type).ToString());
                                }
                            }

                        }
                    }

                }
                __result = equipProperty;

                return false;
            }
        }
    }
}
