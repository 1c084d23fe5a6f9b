/*
 * Replaces or adjusts several CharacterData methods through Harmony, and keeps a per-NPC record of
 * the current counter ability. Each prefix that assigns __result and returns false fully replaces
 * the original method. The SetEquipProperty postfix instead rescales the armour value the original
 * already computed. CharacterDataPatch keeps its records in one static dictionary: Save copies it
 * into the save decorator, and OnAfterLoad rebuilds it from that decorator.
 */
using HarmonyLib;
using Heluo.Wulin;
using System.Collections.Generic;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Roguelike;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.Data
{
    #region Patch CharacterData
    [HarmonyPatch(typeof(CharacterData), nameof(CharacterData.DLC_AddPassiveNode))]
    class CharacterData_DLC_AddPassiveNode_Patch
    {
        /// <summary>
        /// The roguelike node is marked as used for this NPC before the lookup. This happens even
        /// when no level-up passive entry exists and the original method then runs with the same
        /// passiveNodeID.
        /// </summary>
        static bool Prefix(CharacterData __instance, int passiveNodeID)
        {
            var nodeData = RoguelikeManager.Instance.GetNodeData(passiveNodeID);
            RoguelikeManager.Instance.UseNode(passiveNodeID,__instance.iNpcID);
            var id = nodeData.Id;
            // The lookup uses the node data's Id, not passiveNodeID. That Id is also the value
            // added to passiveNodeList.
            var levelUpPassiveNode = Game.LevelUpPassiveData.GetLevelUpPassiveNode(id);
            if (levelUpPassiveNode == null)
            {
                return true;
            }
            __instance.passiveNodeList.Add(id);
            // Traverse calls CharacterData's own DLC_Property, DLC_AddRoutine and DLC_AddTalent by
            // name, so these calls depend on those method names and parameter counts.
            Traverse traverse = Traverse.Create(__instance);
            // Only BasicValue entries set this flag. Totals are then recomputed once after the
            // loop, and not at all for a node made only of points, routines, talents or inner
            // arts.
            var propertyChanged = false;
            for (int j = 0; j < levelUpPassiveNode.m_PassiveNodeList.Count; j++)
            {
                PassiveNode passiveNode = levelUpPassiveNode.m_PassiveNodeList[j];
                switch (passiveNode.pNodeType)
                {
                    case PassiveNodeType.BasicValue:
                        traverse.Method("DLC_Property", passiveNode.iValue1, passiveNode.iValue2).GetValue();
                        propertyChanged = true;
                        break;
                    case PassiveNodeType.Routine:
                        traverse.Method("DLC_AddRoutine", passiveNode.iValue1, passiveNode.iValue2).GetValue();
                        break;
                    case PassiveNodeType.Talent:
                        traverse.Method("DLC_AddTalent", passiveNode.iValue1).GetValue();
                        break;
                    case PassiveNodeType.ResistPoint:
                        __instance.iResistPoint += passiveNode.iValue1;
                        break;
                    case PassiveNodeType.SkillPoint:
                        __instance.iSkillPoint += passiveNode.iValue1;
                        break;
                    case PassiveNodeType.Neigong:
                        NPC.m_instance.AddNeigong(__instance.iNpcID, passiveNode.iValue1, 1);
                        break;
                }
            }
            if (propertyChanged)
            {
                __instance.setTotalProperty();
            }
            // Returning false stops the original DLC_AddPassiveNode from applying the node a
            // second time.
            return false;
        }
    }
    [HarmonyPatch(typeof(CharacterData), nameof(CharacterData.DLC_NowLevelExp))]
    class CharacterData_DLC_NowLevelExp_Patch
    {
        /// <summary>
        /// This and the next prefix send the DLC level-experience queries to the character's
        /// current practice target and skip the original.
        /// </summary>
        static bool Prefix(CharacterData __instance,ref int __result)
        {
            __result = __instance.GetNowPracticeCurExp();
            return false;
        }
    }
    [HarmonyPatch(typeof(CharacterData), nameof(CharacterData.DLC_NowLevelUpExp))]
    class CharacterData_DLC_NowLevelUpExp_Patch
    {
        static bool Prefix(CharacterData __instance, ref int __result)
        {
            __result = __instance.GetNowPracticeNextExp();
            return false;
        }
    }

    [HarmonyPatch(typeof(CharacterData), nameof(CharacterData.SetNeigongProperty))]
    class CharacterData_SetNeigongProperty_Patch
    {
        static bool Prefix(CharacterData __instance, ref EquipProperty __result)
        {
            var equipProperty = new EquipProperty();
            equipProperty.Reset();
            foreach (var neigong in __instance.NeigongList)
            {
                neigong.m_Neigong.CheckConditionEffectOpen();
                // Levels below 10 multiply each LevelUp value by the level, and higher levels are
                // capped at 9. Example: a value of 5 adds 20 at level 4 and 45 at level 12. Only
                // levels of 10 or more also receive the m_MaxLevelUP bonuses, each added once.
                int levelMultiplier = ((neigong.iLevel < 10) ? neigong.iLevel : 9);
                foreach (LevelUp levelUp in neigong.m_Neigong.m_LevelUP)
                {
                    CharacterData.PropertyType propertyType = levelUp.m_Type;
                    int currentValue = equipProperty.Get(propertyType);
                    equipProperty.Set(propertyType, currentValue + levelUp.m_iValue * levelMultiplier);
                }
                if (neigong.iLevel < 10)
                    continue;
                foreach (LevelUp maxLevelUp in neigong.m_Neigong.m_MaxLevelUP)
                {
                    // Entries whose type equals the enum's default value are skipped. A Set that
                    // returns false only logs the raw type number.
                    if (maxLevelUp.m_Type != default(CharacterData.PropertyType))
                    {
                        CharacterData.PropertyType propertyType = maxLevelUp.m_Type;
                        int currentValue = equipProperty.Get(propertyType);
                        if (!equipProperty.Set(propertyType, currentValue + maxLevelUp.m_iValue))
                        {
                            Log.Info("NeigongData 確認 屬性參數  :" + ((int)maxLevelUp.m_Type));
                        }
                    }
                }
            }
            __result = equipProperty;

            return false;
        }
    }
    [HarmonyPatch(typeof(CharacterData), nameof(CharacterData.SetRoutineProperty))]
    class CharacterData_SetRoutineProperty_Patch
    {
        static bool Prefix(CharacterData __instance,ref EquipProperty __result)
        {
            var equipProperty = new EquipProperty();
            equipProperty.Reset();
            foreach (var routine in __instance.RoutineList)
            {
                foreach (LevelUp levelUp in routine.m_Routine.m_iLevelUP)
                {
                    CharacterData.PropertyType propertyType = levelUp.m_Type;
                    int currentValue = equipProperty._MartialArts.Get(propertyType);
                    // In DLC mode every style counts as level 10, whatever its own level. Example:
                    // a LevelUp value of 3 on a level-4 style adds 12 normally and 30 in DLC mode.
                    // The bonus goes into the _MartialArts part, not the top-level properties.
                    equipProperty._MartialArts.Set(propertyType, currentValue + levelUp.m_iValue * (GameGlobal.m_bDLCMode ? 10 : routine.iLevel));
                }
            }
            __result = equipProperty;
            return false;
        }
    }
    [HarmonyPatch(typeof(CharacterData), nameof(CharacterData.SetEquipProperty))]
    class CharacterData_SetEquipProperty_Patch
    {
        /// <summary>
        /// Runs after the original has filled __result and only rewrites its AmsArmor value. An
        /// item ID with no data leaves the result untouched.
        /// </summary>
        static void Postfix(CharacterData __instance, int _EquipItemID, ref EquipProperty __result)
        {
            float scale = 1f;
            int flatValue = 0;
            var itemDataNode = Game.ItemData.GetItemDataNode(_EquipItemID);
            if (itemDataNode == null)
            {
                return;
            }
            if (itemDataNode.m_iItemType == (int)ItemDataNode.ItemType.Weapon)
            {
                if (__instance.CheckWeaponType(itemDataNode.m_AmsType))
                {
                    // Maps weapon types 1 to 8 onto TalentEffect 61 to 68 (effect = type + 60), so
                    // type 3 reads effect 63. This loop runs only when CheckWeaponType accepts the
                    // item's type.
                    for (int i = 61; i <= 68; i++)
                    {
                        if (i - 60 == (int)itemDataNode.m_AmsType)
                        {
                            scale += __instance.GetNpcTalentPercentValue((TalentEffect)i);
                            flatValue = __instance.GetTalentValue((TalentEffect)i);
                            break;
                        }
                    }
                }
                // Every weapon adds the AmsWeapon percent to scale, and flatValue ends as the
                // AmsWeapon talent value.
                scale += __instance.GetNpcTalentPercentValue(TalentEffect.AmsWeapon);
                flatValue = __instance.GetTalentValue(TalentEffect.AmsWeapon);
            }
            // For a non-weapon, scale stays 1 and flatValue stays 0, so the formula halves the
            // armour: 80 becomes floor(80 / 2 * 1) = 40.
            int armor = __result.Get(CharacterData.PropertyType.AmsArmor);
            // Example: armour 110, flat 10, scale 1.5 gives floor(100 / 2.5 * 1.5) = 60.
            armor = Mathf.FloorToInt((armor - flatValue) / (scale + 1f) * scale);
            __result.Set(CharacterData.PropertyType.AmsArmor, armor);
        }

    }
    #endregion

    public class CharacterDataPatch
    {
        public int ID;
        // 武功
        public int WgNowCounterAbilityID;
        public static Dictionary<int, CharacterDataPatch> characterDataPatchDic = new();

        /// <summary>
        /// Creates the entry on first use and keeps ID equal to the key, because OnAfterLoad
        /// re-keys loaded entries by their ID field.
        /// </summary>
        public static void SetCurrentCounterAbilityID(int npcID,int counterAbilityID)
        {
            if (!characterDataPatchDic.ContainsKey(npcID))
            {
                characterDataPatchDic.Add(npcID, new CharacterDataPatch());
            }
            characterDataPatchDic[npcID].WgNowCounterAbilityID = counterAbilityID;
            characterDataPatchDic[npcID].ID = npcID;
        }


        /// <summary>
        /// With no entry, falls back to the skill ID of the first routine marked bUse and caches
        /// it. A result of 0 (no routine in use) is returned but not cached, so the scan repeats on
        /// later calls.
        /// </summary>
        public static int GetCurrentCounterAbilityID(int npcID)
        {
            if (!characterDataPatchDic.ContainsKey(npcID)) 
            {
                var chara = NPC.m_instance.GetCharacterData(npcID);
                var _counterAbilityID = 0;
                foreach (NpcRoutine item in chara.RoutineList)
                {
                    if (item.bUse)
                    {
                        _counterAbilityID = item.iSkillID;
                        break;
                    }
                }
                if(_counterAbilityID != 0)
                    SetCurrentCounterAbilityID(npcID, _counterAbilityID);
                return _counterAbilityID;
            }
            return characterDataPatchDic[npcID].WgNowCounterAbilityID;
        }

        /// <summary>
        /// Unlike GetCurrentCounterAbilityID, this does no fallback scan, so an NPC with no entry
        /// yet returns false.
        /// </summary>
        public static bool IsCurrentCounterAbilityID(int npcID,int counterAbilityID)
        {
            if (!characterDataPatchDic.ContainsKey(npcID))
            {
                return false;
            }
            return characterDataPatchDic[npcID].WgNowCounterAbilityID == counterAbilityID;
        }

        /// <summary>
        /// Appends every stored entry to the decorator's list; the return value is always true.
        /// </summary>
        public static bool Save(SaveGameDataNodeDecorator decorator)
        {
            decorator.CharacterDataPatches.AddRange(characterDataPatchDic.Values);
            return true;
        }

        /// <summary>
        /// Clears first so entries from a previous game don't carry over. Dictionary.Add throws if
        /// the save holds two entries with the same ID.
        /// </summary>
        public static void OnAfterLoad(SaveGameDataNodeDecorator data)
        {
            characterDataPatchDic.Clear();
            if(data.CharacterDataPatches.IsNotNullAndEmpty())
            {
                foreach (var _characterData in data.CharacterDataPatches)
                {
                    characterDataPatchDic.Add(_characterData.ID, _characterData);
                }
            }
        }
    }
}
