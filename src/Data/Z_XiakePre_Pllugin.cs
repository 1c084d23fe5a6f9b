/*
 * Harmony patches and helpers for a Unity game loaded through BepInEx. Plugin.Awake connects the
 * log, loads the data tables and applies every patch in the assembly. In DLC mode, raw character
 * data loads with property types 22 to 28 set to zero. After the team loads, every NPC outside the
 * team gets inner arts, routines and talents drawn at random from its raw data, with counts taken
 * from its DLC_CharacterDataExtension row. The routine table is read by a replacement
 * tab-separated parser, and the Condition lists on the DLC neigong and routine rows are combined
 * with AND or OR according to logicType.
 */
using BepInEx;
using FileHelpers;
using HarmonyLib;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Z_XiaPre_Plugin;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Config;
using Z_XiakePre_Pllugin.Data;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.Data
{
    /// <summary>
    /// Each method looks the NPC up, logs and returns false when it has no character data, and
    /// otherwise edits one list in place and returns true.
    /// </summary>
    public static class NPC_Extension
    {
        /// <summary>
        /// Unlike the two methods below, this one does not call setTotalProperty, so totals are not
        /// recomputed after a talent is removed.
        /// </summary>
        public static bool RemoveTalent(this NPC _instance, int NpcId, int TalentID)
        {
            CharacterData characterData = _instance.GetCharacterData(NpcId);
            if (characterData == null)
            {
                Debug.Log("請檢察 " + NpcId);
                return false;
            }
            characterData.TalentList.Remove(TalentID);

            return true;
        }
        public static bool RemoveRoutine(this NPC _instance, int NpcId, int iRoutineID)
        {
            CharacterData characterData = _instance.GetCharacterData(NpcId);
            if (characterData == null)
            {
                Debug.Log("請檢察 " + NpcId);
                return false;
            }
            characterData.RoutineList.RemoveIf(x => x.iSkillID == iRoutineID);
            // Recomputes the character's totals so they match the shortened list.
            characterData.setTotalProperty();
            return true;
        }
        public static bool RemoveNeigong(this NPC _instance, int NpcId, int iNeigongID)
        {
            CharacterData characterData = _instance.GetCharacterData(NpcId);
            if (characterData == null)
            {
                Debug.Log("請檢察 " + NpcId);
                return false;
            }
            characterData.NeigongList.RemoveIf(x => x.iSkillID == iNeigongID);
            characterData.setTotalProperty();
            return true;
        }
    }

    class TeamStatusPatch
    {
        [HarmonyPatch(typeof(Heluo.Wulin.TeamStatus), "StartNewGame")]
        class TeamStatus_StartNewGame_Patch
        {
            /// <summary>
            /// Returning false makes Harmony skip the game's own StartNewGame. The team is reset
            /// first. A DLC game then adds four members whose NPC ids are read from GlobalData rows
            /// 1005, 1004, 1006 and 1007, in that order, and refreshes the level. Any other game
            /// starts with NPC 210001 alone.
            /// </summary>
            static bool Prefix(Heluo.Wulin.TeamStatus __instance, bool bDLC = false)
            {
                __instance.Reset();
                // A new game has no save, so the plug-in's state starts empty.
                SaveGameDataNodeDecorator.OnAfterLoad(new SaveGameDataNodeDecorator());
                if (bDLC)
                {
                    __instance.AddTeamMember(Z_XiaPre_Plugin.DataManager.Get<GlobalData>(1005).Value);
                    __instance.AddTeamMember(Z_XiaPre_Plugin.DataManager.Get<GlobalData>(1004).Value);
                    __instance.AddTeamMember(Z_XiaPre_Plugin.DataManager.Get<GlobalData>(1006).Value);
                    __instance.AddTeamMember(Z_XiaPre_Plugin.DataManager.Get<GlobalData>(1007).Value);
                    __instance.UpdateNowLevel();
                }
                else
                {
                    __instance.AddTeamMember(210001);
                }

                return false;
            }
        }

        [HarmonyPatch(typeof(Heluo.Wulin.TeamStatus), "LoadTeamMember")]
        class TeamStatus_LoadTeamMember_Patch
        {
            /// <summary>
            /// Runs after the game's LoadTeamMember. In DLC mode it rebuilds the arts, routines,
            /// talents, equipment and stats of every NPC in NpcList that is not a team member.
            /// </summary>
            static void Postfix(Heluo.Wulin.TeamStatus __instance, List<int> LoadTeamIDList)
            {
                if (GameGlobal.m_bDLCMode)
                {
                    foreach (CharacterData item in NPC.m_instance.NpcList)
                    {
                        int NpcId = item.iNpcID;
                        if (!Heluo.Wulin.TeamStatus.m_Instance.CheckTeamMember(NpcId))
                        {
                            // Lists borrowed from Unity's CollectionPool. They are handed back at
                            // the end of this NPC's pass, once their contents have been copied
                            // into the character with AddRange.
                            var neigongList = UnityEngine.Pool.CollectionPool<List<NpcNeigong>, NpcNeigong>.Get();
                            var randomNeigongList = UnityEngine.Pool.CollectionPool<List<NpcNeigong>, NpcNeigong>.Get();
                            var npcRoutines = UnityEngine.Pool.CollectionPool<List<NpcRoutine>, NpcRoutine>.Get();
                            var dlc = Z_XiaPre_Plugin.DataManager.Get<DLC_CharacterDataExtension>(NpcId);

                            var raw = CharacterDataManager.Singleton.GetCloneRawCharacterData(NpcId);
                            // When there is no DLC row, or its NeigongRandomNum is -1, every raw
                            // entry is requested. Otherwise the row's number is used. Example: 5
                            // raw inner arts and a row value of 2 request 2.
                            var count = dlc == null || dlc.NeigongRandomNum == -1 ? raw.NeigongList.Count : dlc.NeigongRandomNum;
                            raw.NeigongList.GetRandomElements(ref randomNeigongList, count);

                            int activeNeigongCount = 0;
                            foreach (NpcNeigong npcNeigong in randomNeigongList)
                            {
                                // At most 12 drawn entries are kept, and any further ones are
                                // skipped.
                                if (neigongList.Count < 12)
                                {

                                    if (npcNeigong.SetNeigongData(NpcId))
                                    {
                                        npcNeigong.SetLv(npcNeigong.iLevel);
                                        // Entries that load and stay in use are counted, and once
                                        // the count has reached 2 every later entry is switched
                                        // off. Example: three entries all flagged in use give
                                        // counts 1 and 2, and the third is set to false. Entries
                                        // that fail to load keep their flag and are not counted.
                                        if (activeNeigongCount > 1)
                                        {
                                            npcNeigong.bUse = false;
                                        }
                                        if (npcNeigong.bUse)
                                        {
                                            ++activeNeigongCount;
                                        }
                                    }
                                    else
                                    {
                                        UnityEngine.Debug.LogError("請確認 CharacterData " + NpcId + " 的內功欄位 " + npcNeigong.iSkillID);
                                    }
                                    // Added whether or not its data loaded, so failed entries also
                                    // end up in the character's list.
                                    neigongList.Add(npcNeigong);
                                }

                            }
                            // Replaces the character's list outright, so nothing from before this
                            // rebuild remains.
                            item.NeigongList.Clear();
                            item.NeigongList.AddRange(neigongList);
                            foreach (NpcNeigong npcNeigong in item.NeigongList)
                            {
                                // When no inner art is active, the first entry is forced on. The
                                // loop does the same check on every pass, so its body runs at most
                                // once in effect.
                                if (activeNeigongCount == 0 && item.NeigongList.Count > 0)
                                {
                                    item.NeigongList[0].bUse = true;
                                }
                            }
                            // Routines follow the same count rule as inner arts, using
                            // RoutineRandomNum.
                            count = dlc == null || dlc.RoutineRandomNum == -1 ? raw.RoutineList.Count : dlc.RoutineRandomNum;
                            raw.RoutineList.GetRandomElements(ref npcRoutines, count);

                            item.RoutineList.Clear();
                            item.RoutineList.AddRange(npcRoutines);
                            // Only the first six routines that load fine stay in use; a seventh
                            // good one makes loadedRoutineCount reach 7 and from then on everything is off.
                            // Routines that fail to load do not count but are still marked in use
                            // while the count is six or less.
                            int maxActiveRoutines = 6;
                            int loadedRoutineCount = 0;
                            foreach (NpcRoutine npcRoutine in item.RoutineList)
                            {
                                if (npcRoutine.SetRoutine())
                                {
                                    npcRoutine.SetLv(npcRoutine.iLevel);
                                    ++loadedRoutineCount;

                                }
                                else
                                {
                                    UnityEngine.Debug.LogError("請確認 CharacterData " + NpcId + " 的套路欄位 " + npcRoutine.iSkillID);
                                }

                                if (loadedRoutineCount > maxActiveRoutines)
                                {
                                    npcRoutine.bUse = false;
                                }
                                else
                                {
                                    npcRoutine.bUse = true;
                                }
                            }
                            // The first routine becomes the one being practised, but only when its
                            // routine data loaded.
                            if (item.RoutineList.Count > 0 && item.RoutineList[0].m_Routine != null)
                            {
                                item.NowPractice = item.RoutineList[0].m_Routine.m_iRoutineID;
                            }
                            // Runs after the routine check, so when both lists hold entries the
                            // first inner art wins as the one being practised, if its data loaded.
                            if (item.NeigongList.Count > 0 && item.NeigongList[0].m_Neigong != null)
                            {
                                item.NowPractice = item.NeigongList[0].m_Neigong.m_iNeigongID;
                            }

                            // Talents follow the same count rule, using TalentRandomNum. They are
                            // not checked against any data.
                            count = dlc == null || dlc.TalentRandomNum == -1 ? raw.TalentList.Count : dlc.TalentRandomNum;
                            var randomTalentList = UnityEngine.Pool.CollectionPool<List<int>, int>.Get();
                            raw.TalentList.GetRandomElements(ref randomTalentList, count);

                            item.TalentList.Clear();
                            item.TalentList.AddRange(randomTalentList);
                            UnityEngine.Pool.CollectionPool<List<int>, int>.Release(randomTalentList);
                            // binit is set only while the raw equipment is fitted and totals are
                            // recomputed. The weapon, iEquipArrorID for the cloth slot, and the
                            // necklace all come from raw.
                            item.binit = true;
                            item.SetEquip(Heluo.Wulin.ItemDataNode.ItemType.Weapon, raw.iEquipWeaponID, null, null);
                            item.SetEquip(Heluo.Wulin.ItemDataNode.ItemType.Cloth, raw.iEquipArrorID, null, null);
                            item.SetEquip(Heluo.Wulin.ItemDataNode.ItemType.Necklace, raw.iEquipNecklaceID, null, null);
                            item.setTotalProperty();
                            // After the flag clears, the tuple below copies twelve stat fields
                            // from raw onto the character, so those fields end with raw's values
                            // whatever setTotalProperty produced.
                            item.binit = false;



                            (item.iMaxHp, item.iMaxSp, item.iMoveStep, item.iCri, item.iCounter, item.iDodge, item.iCombo, item.iDefendCri, item.iDefendCounter, item.iDefendDodge, item._MartialDef, item._MartialArts) =
                                (raw.iMaxHp, raw.iMaxSp, raw.iMoveStep, raw.iCri, raw.iCounter, raw.iDodge, raw.iCombo, raw.iDefendCri, raw.iDefendCounter, raw.iDefendDodge, raw._MartialDef, raw._MartialArts);

                            UnityEngine.Pool.CollectionPool<List<NpcNeigong>, NpcNeigong>.Release(neigongList);

                            UnityEngine.Pool.CollectionPool<List<NpcNeigong>, NpcNeigong>.Release(randomNeigongList);

                            UnityEngine.Pool.CollectionPool<List<NpcRoutine>, NpcRoutine>.Release(npcRoutines);
                        }

                    }
                }
            }
        }
    }
}

namespace Z_XiakePre_Pllugin.Config
{

    class CharacterDataManager_Patch
    {
        [HarmonyPatch(typeof(CharacterDataManager), "LoadFile")]
        class CharacterDataManager_LoadFile_Patch
        {
            /// <summary>
            /// Runs after the game loads character data. In DLC mode it reads the private NPCList
            /// through reflection and sets property types 22 to 28 to zero in each entry's
            /// _MartialArts. It acts only if DLC mode is already on when the file loads.
            /// </summary>
            static void Postfix(CharacterDataManager __instance, string filePath)
            {
                if (GameGlobal.m_bDLCMode)
                {
                    var NPCList = Traverse.Create(__instance).Field("NPCList").GetValue<List<CharacterDataBase>>();
                    foreach (var item in NPCList)
                    {
                        for (int i = 22; i <= 28; i++)
                        {
                            item._MartialArts.Set((CharacterData.PropertyType)i, 0);
                        }
                    }
                }
            }
        }
    }

    // <Mod>

    internal static class CharacterDataManagerExtensions
    {
        /// <summary>
        /// Returns the first entry with a matching id, cast with "as", so the result is null when
        /// no entry matches or the entry is not a CharacterData.
        /// </summary>
        public static CharacterData GetRawCharacterData(this CharacterDataManager self, int id)
        {
            var NPCList = Traverse.Create(self).Field("NPCList").GetValue<List<CharacterDataBase>>();
            return NPCList.Find((CharacterDataBase x) => x.iNpcID == id) as CharacterData;
        }

        /// <summary>
        /// Returns Clone() of the first matching entry. The LoadTeamMember postfix draws its random
        /// picks from this result.
        /// </summary>
        public static CharacterData GetCloneRawCharacterData(this CharacterDataManager self, int id)
        {
            var NPCList = Traverse.Create(self).Field("NPCList").GetValue<List<CharacterDataBase>>();
            return NPCList.Find((CharacterDataBase x) => x.iNpcID == id).Clone();
        }
    }
    // </Mod>


    public class Condition
    {
        /// <summary>
        /// Selects which branch of CheckCondition runs. Any other type makes the check false.
        /// </summary>
        public ConditionType Type;

        /// <summary>
        /// For the neigong types this is the inner art id. For Npc it is the required NPC id, with
        /// 0 meaning any NPC. For Level it is the number the level id is compared against.
        /// </summary>
        public int Value1;

        /// <summary>
        /// Held as text and parsed with int.Parse as the level threshold for the two neigong
        /// checks.
        /// </summary>
        public string Value2;

        public Operator Operator;

        /// <summary>
        /// The measured value is on the left. GreaterThen and LessThen include equality, so 3
        /// against 3 passes both. An operator not listed here always passes.
        /// </summary>
        private bool GetCheck(int value1, int value2)
        {
            switch (Operator)
            {
                default:
                    return true;
                case Operator.GreaterThen:
                    return value1 >= value2;
                case Operator.Equal:
                    return value1 == value2;
                case Operator.LessThen:
                    return value1 <= value2;
                case Operator.NotEqual:
                    return value1 != value2;
            }
        }



        /// <summary>
        /// Starts from false and sets true only when the branch for Type passes. Example:
        /// Neigong_Learned with Value2 "5" and GreaterThen passes for a learned inner art at level
        /// 7, because 7 &gt;= 5.
        /// </summary>
        public bool CheckCondition(int npcID)
        {
            bool result = false;
            CharacterData characterData = NPC.m_instance.GetCharacterData(npcID);
            if (Type == ConditionType.Neigong_Running)
            {
                // Passes only if the inner art in use has id Value1 and its level compares true
                // against Value2.
                if (characterData.GetNowUseNeigong() != null && characterData.GetNowUseNeigong().iSkillID == Value1 && GetCheck(NPC.m_instance.GetNeigongLv(npcID, Value1), int.Parse(Value2)))
                {
                    result = true;
                }
            }
            else if (Type == ConditionType.Neigong_Learned)
            {
                NpcNeigong neigongData = characterData.GetNeigongData(Value1);
                if (neigongData != null && GetCheck(neigongData.iLevel, int.Parse(Value2)))
                {
                    result = true;
                }
            }
            else if (Type == ConditionType.Npc)
            {
                // Passes only for an NPC outside the team, and, when Value1 is not 0, only for
                // that NPC id.
                bool npcMatches = true;
                if (Value1 != 0)
                {
                    npcMatches = npcID == Value1;
                }
                result = !Heluo.Wulin.TeamStatus.m_Instance.CheckTeamMember(npcID) && npcMatches;
            }
            else if (Type == ConditionType.Level)
            {
                // Compares the battle's DLC level id against Value1 using Operator.
                if (GetCheck(BattleControl.instance.GetDLCLevelID(), Value1))
                {
                    result = true;
                }
            }



            return result;
        }
    }

    /// <summary>
    /// FieldOrder sets where FileHelpers places each column, so the numbers fix the column order in
    /// the table file.
    /// </summary>
    internal class DLC_BattleAreaDataExtension : Item
    {
        [FieldOrder(5)]
        public int RandomEnemyCount;
    }
    
    /// <summary>
    /// Looked up by NPC id in the LoadTeamMember postfix. A value of -1 in any RandomNum field
    /// keeps every raw entry of that kind.
    /// </summary>
    internal class DLC_CharacterDataExtension : Item
    {
        [FieldOrder(5)]
        public int RoutineRandomNum;

        [FieldOrder(10)]
        public int NeigongRandomNum;
        [FieldOrder(15)]
        public int TalentRandomNum;
        [FieldOrder(20)]
        public int Attack;


    }

    /// <summary>
    /// Tab-separated record. The linkCondition column holds JSON that JsonConverterList turns into
    /// Condition objects, and the buff columns go through IntArrayConverter.
    /// </summary>
    [DelimitedRecord("\t")]
    internal class DLC_NeigongDataExtension : Item
    {
        [FieldOrder(5)]
        public int logicType;
        [FieldOrder(10)]
        [FieldConverter(typeof(JsonConverterList<Condition>))]
        public List<Condition> linkCondition;
        [FieldOrder(15)]
        public string m_strNeigongName;
        [FieldOrder(20)]
        public string m_strNeigongTip;
        [FieldOrder(25)]
        [FieldConverter(typeof(IntArrayConverter))]
        public List<int> m_AddBuffList;
        [FieldOrder(30)]
        [FieldConverter(typeof(IntArrayConverter))]
        public List<int> m_RemoveBuffList;
        /// <summary>
        /// logicType 0 means all conditions must pass, and it returns false at the first failure.
        /// logicType 1 means any may pass, and it returns true at the first success. An empty list
        /// gives true for 0 and false for 1. Any other logicType never returns early and ends
        /// false.
        /// </summary>
        public bool CheckCondition(int npcID)
        {
            foreach (var item in linkCondition)
            {
                if (item.CheckCondition(npcID))
                {
                    if (logicType == 1)
                    {
                        return true;
                    }
                }
                else if (logicType == 0)
                {
                    return false;
                }
            }

            if(logicType == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Same layout as the neigong extension, with routine fields from column 15 onward and the same
    /// JSON condition column.
    /// </summary>
    [DelimitedRecord("\t")]
    internal class DLC_RoutineNewDataExtension : Item
    {
        [FieldOrder(5)]
        public int logicType;
        [FieldOrder(10)]
        [FieldConverter(typeof(JsonConverterList<Condition>))]
        public List<Condition> linkCondition;
        [FieldOrder(15)]
        public string m_strRoutineName;
        [FieldOrder(20)]
        public string m_strSkillIconName;
        [FieldOrder(25)]
        public int m_RoutineType;
        [FieldOrder(30)]
        public int m_bNeedToSelectTarget;
        [FieldOrder(35)]
        public int m_iSkillType;
        [FieldOrder(40)]
        public int m_iTargetType;
        [FieldOrder(45)]
        public int m_iTargetArea;
        [FieldOrder(50)]
        public int m_iRange;
        [FieldOrder(55)]
        public int m_iAOE;
        [FieldOrder(60)]
        public int m_iDamage;
        [FieldOrder(65)]
        public int m_iRequestSP;
        [FieldOrder(70)]
        public int m_iCD;
        [FieldOrder(75)]
        [FieldConverter(typeof(IntArrayConverter))]
        public List<int> m_AddConditionIDList;
        [FieldOrder(80)]
        [FieldConverter(typeof(IntArrayConverter))]
        public List<int> m_RemoveConditionIDList;
        [FieldOrder(85)]
        [FieldConverter(typeof(IntArrayConverter))]
        public List<int> m_AddSkillEffectIDList;
        [FieldOrder(90)]
        [FieldConverter(typeof(IntArrayConverter))]
        public List<int> m_RemoveSkillEffectIDList;
        /// <summary>
        /// Same AND or OR evaluation as DLC_NeigongDataExtension.CheckCondition, with the same
        /// results for an empty list and an unknown logicType.
        /// </summary>
        public bool CheckCondition(int npcID)
        {
            foreach (var item in linkCondition)
            {
                if (item.CheckCondition(npcID))
                {
                    if (logicType == 1)
                    {
                        return true;
                    }
                }
                else if (logicType == 0)
                {
                    return false;
                }
            }

            if (logicType == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    internal class TypeWeightData : Item
    {
        [FieldOrder(5)]
        public int Weight;
        [FieldOrder(10)]
        public int LimitTimes;
    }

    /// <summary>
    /// One integer per row id. StartNewGame reads rows 1004 to 1007 as NPC ids.
    /// </summary>
    internal class GlobalData : Item
    {
        [FieldOrder(5)]
        public int Value;
    }
    internal class LevelUpPassiveNodeExtension : Item
    {
        [FieldOrder(5)]
        public int MainType;
        [FieldOrder(10)]
        public int SubType;
        [FieldOrder(15)]
        public int SubTypeWeight;
        [FieldOrder(20)]
        public int Weight;
        [FieldOrder(25)]
        public int MaxTimes;
    }

    /// <summary>
    /// The main types of LevelUpPassiveNodeExtension.MainType, as TypeWeightData lists them.
    /// </summary>
    internal enum MainType
    {
        属性提升 = 1, // attributes
    }

    class NpcDataManagerPatch
    {

    }

    [HarmonyPatch(typeof(Heluo.Wulin.RoutineNewManager), "LoadFile")]
    class RoutineNewManager_LoadFile_Patch
    {
        /// <summary>
        /// Replaces the game's LoadFile. Every path returns false, so the original never runs. The
        /// list is cleared first, so a file that cannot be read leaves no routines.
        /// </summary>
        static bool Prefix(Heluo.Wulin.RoutineNewManager __instance, string filePath)
        {
            var t = Traverse.Create(__instance);

            List<Heluo.Wulin.RoutineNewDataNode> m_RoutineDataNodeList = t.Field("m_RoutineDataNodeList").GetValue<List<Heluo.Wulin.RoutineNewDataNode>>();
           
            m_RoutineDataNodeList.Clear();
            var list = t.Method("ExtractTextFile", filePath).GetValue<string[]>();
            if (list == null)
            {
                return false;
            }
            foreach (string text in list)
            {
                // Skips empty lines and lines that begin with a carriage return or '#'.
                if (!string.IsNullOrEmpty(text) && text[0] != '\r' && text[0] != '#')
                {
                    // A bad number or a missing column throws, and the line is then logged and
                    // skipped. The node is added only at the end, so a half-filled node is never
                    // kept.
                    try
                    {
                        // Columns 0 to 20 are read, so a line needs at least 21 tab-separated
                        // fields.
                        string[] array = text.Trim().Split('\t');
                        Heluo.Wulin.RoutineNewDataNode routineNewDataNode = new Heluo.Wulin.RoutineNewDataNode();
                        routineNewDataNode.m_iRoutineID = int.Parse(array[0]);
                        routineNewDataNode.m_strRoutineName = array[1];
                        routineNewDataNode.m_strRoutineTip = array[2].Replace("<br>", "\n");
                        routineNewDataNode.m_strUpgradeNotes = array[3];
                        routineNewDataNode.m_strSkillIconName = array[4];
                        int routineType = 0;
                        // Non-numeric text leaves the type at its default instead of throwing.
                        if (int.TryParse(array[5], out routineType))
                        {
                            routineNewDataNode.m_RoutineType = (Heluo.Wulin.WeaponType)routineType;
                        }
                        int additionType = 0;
                        if (int.TryParse(array[6], out additionType))
                        {
                            // The column value is shifted by 11 before the cast. Example: 3
                            // becomes property type 14.
                            routineNewDataNode.m_AdditonType = (CharacterData.PropertyType)(additionType + 11);
                        }
                        routineNewDataNode.m_iExpType = int.Parse(array[7]);
                        // Level-up data is parsed only when the column is longer than one
                        // character, so a single "0" is skipped.
                        if (array[8].Length > 1)
                        {
                            Heluo.Wulin.LevelUp.GreatData(routineNewDataNode.m_iLevelUP, array[8]);
                        }
                        routineNewDataNode._NeigonLinkID = int.Parse(array[9]);
                        // Only the exact text "0" turns target selection off. Anything else turns
                        // it on.
                        if (array[10] == "0")
                        {
                            routineNewDataNode.m_bNeedToSelectTarget = false;
                        }
                        else
                        {
                            routineNewDataNode.m_bNeedToSelectTarget = true;
                        }
                        routineNewDataNode.m_iSkillType = int.Parse(array[11]);
                        routineNewDataNode.m_iTargetType = int.Parse(array[12]);
                        routineNewDataNode.m_iTargetArea = int.Parse(array[13]);
                        routineNewDataNode.m_iRange = int.Parse(array[14]);
                        routineNewDataNode.m_iAOE = int.Parse(array[15]);
                        routineNewDataNode.m_iDamage = int.Parse(array[16]);
                        routineNewDataNode.m_iRequestSP = int.Parse(array[17]);
                        routineNewDataNode.m_iCD = int.Parse(array[18]);
                        string[] ids = array[19].Split(new char[]
                        {
                        ','
                        });
                        for (int j = 0; j < ids.Length; j++)
                        {
                            int conditionID = int.Parse(ids[j]);
                            // Zeros are dropped from the condition ids. Example: "3,0,7" keeps 3
                            // and 7. The skill effect ids below keep every value, including 0,
                            // after carriage returns are removed.
                            if (conditionID != 0)
                            {
                                routineNewDataNode.m_iConditionIDList.Add(conditionID);
                            }
                        }
                        ids = array[20].Replace("\r", string.Empty).Split(new char[]
                        {
                        ','
                        });
                        for (int j = 0; j < ids.Length; j++)
                        {
                            routineNewDataNode.m_iSkillEffectIDList.Add(int.Parse(ids[j]));
                        }
                        m_RoutineDataNodeList.Add(routineNewDataNode);
                    }
                    catch
                    {
                        UnityEngine.Debug.LogError("解析 RoutineNewData 時發生錯誤 : " + text);
                    }
                }
            }
            // Leaves the list ordered by routine id, ascending, whatever order the file used.
            m_RoutineDataNodeList.Sort((Heluo.Wulin.RoutineNewDataNode A, Heluo.Wulin.RoutineNewDataNode B) => A.m_iRoutineID.CompareTo(B.m_iRoutineID));
            return false;
        }
    }
    #region 天賦
    // 天賦說明 
    [HarmonyPatch(typeof(Heluo.Wulin.TalentNewManager), "LoadFile")]
    class TalentNewManager_LoadFile_Patch
    {
        /// <summary>
        /// Runs after the game loads talents and turns "&lt;br&gt;" in each tip into a newline, as
        /// the routine parser does for its tip column.
        /// </summary>
        static void Postfix(Heluo.Wulin.TalentNewManager __instance, string filePath)
        {
            foreach (var item in __instance.GetTalentList())
            {
                item.m_strTalentTip = item.m_strTalentTip.Replace("<br>", "\n");
            }
        }
    }
    #endregion
    #region Patch 類

    class TextDataManagerPatch
    {
        [HarmonyPatch(typeof(Heluo.Wulin.TextDataManager), "ExtractTextFile")]
        class TextDataManager_ExtractTextFile_Patch
        {
            /// <summary>
            /// Only logs when a file of the same name exists under
            /// Mods/&lt;version&gt;/Config/TextFiles. The extracted text is not changed here.
            /// </summary>
            static void Postfix(Heluo.Wulin.TextDataManager __instance, string fileName)
            {

                if (File.Exists(Heluo.Wulin.Game.g_strDataPathToApplicationPath + "Mods/" + GameGlobal.m_strVersion + "/Config/TextFiles/" + fileName + ".txt"))
                {
                    Log.Info("TextDataManager_ExtractTextFile_Patch: " + fileName + ".txt");
                }
            }
        }
    }

    #endregion
}

namespace Z_XiakePre_Pllugin.Common
{
    /// <summary>
    /// Starts coroutines from code that has no MonoBehaviour. The host object is made on the first
    /// call, hidden from the hierarchy and kept across scene loads. Unity's null check also becomes
    /// true once the object is destroyed, which causes it to be made again.
    /// </summary>
    class CoroutineUtil : MonoBehaviour
    {
        private static CoroutineUtil _instance;

        public static Coroutine Start(IEnumerator routine)
        {
            if (_instance == null)
            {
                var go = new GameObject("CoroutineUtil");
                _instance = go.AddComponent<CoroutineUtil>();
                go.hideFlags = HideFlags.HideInHierarchy;
                GameObject.DontDestroyOnLoad(go);
            }
            return _instance.StartCoroutine(routine);
        }
    }

    /// <summary>
    /// Each method is a plain cast, so the Ex enum and the game enum are matched by underlying
    /// number and not by name.
    /// </summary>
    public static class EnumExtension
    {
        public static _EffectPartType GetValue(this _EffectPartTypeEx _EffectPartTypeEx)
        {
            return (_EffectPartType)_EffectPartTypeEx;    
        }
        public static _EffectAccumulateType GetValue(this _EffectAccumulateTypeEx _EffectAccumulateTypeEx)
        {
            return (_EffectAccumulateType)_EffectAccumulateTypeEx;
        }

        public static _AttackType GetValue(this _AttackTypeEx _AttackTypeEx)
        {
            return (_AttackType)_AttackTypeEx;
        }

        public static Heluo.Wulin.WeaponType GetValue(this WeaponTypeEx WeaponTypeEx)
        {
            return (Heluo.Wulin.WeaponType)WeaponTypeEx;
        }

        public static _ConditionType GetValue(this _ConditionTypeEx _ConditionTypeEx)
        {
            return (_ConditionType)_ConditionTypeEx;
        }
    }

    /// <summary>
    /// Every call goes to Logger when one is set, and also to the Unity console while IsEnableLog
    /// is true, so a line can appear in both places.
    /// </summary>
    public static class Log
    {
        public static ILogger Logger = null;

        public static bool IsEnableLog = true;

        private static Dictionary<LogLevel, string> m_ColorMap = new Dictionary<LogLevel, string>()
        {
            { LogLevel.Log, "FFFFFF" }
            ,
            { LogLevel.Warning, "CC9A06" }
        };

        private static Dictionary<LogLevel, string> m_TagMap = new Dictionary<LogLevel, string>()
        {
            { LogLevel.Log, " [Info] " }
            ,
            { LogLevel.Warning, " [Warn] " }
            ,
            { LogLevel.Error, " [Error] " }
            ,
            { LogLevel.Exception, " [Exception] " }
        };

        public static void Info(string info, string tag = null, string color = null)
        {
            if (Logger != null) Logger.Log(info);
            if (IsEnableLog) Debug.Log(GetFormat(LogLevel.Log, info, tag, color));
        }

        public static void Warning(string info, string tag = null, string color = null)
        {
            if (Logger != null) Logger.Warning(info);
            if (IsEnableLog) Debug.LogWarning(GetFormat(LogLevel.Warning, info, tag, color));
        }

        public static void Error(string info, string tag = null, string color = null)
        {
            if (Logger != null) Logger.Error(info);
            if (IsEnableLog) Debug.LogError(GetFormat(LogLevel.Error, info, tag, color));
        }

        /// <summary>
        /// Wraps the message in a new Exception and passes it to the overload below.
        /// </summary>
        public static void Exception(string msg, string color = null)
        {
            Exception(new Exception(GetFormat(LogLevel.Exception, msg, color)));
        }

        public static void Exception(Exception exception)
        {
            if (Logger != null) Logger.Exception(exception);
            if (IsEnableLog) Debug.LogException(exception);
        }

        /// <summary>
        /// Returns content unchanged, so the Unity console shows the bare message.
        /// </summary>
        private static string GetFormat(LogLevel logLevel, string content, string customTag = null, string customColor = null)
        {
            return content;
        }
    }

    /// <summary>
    /// Keeps a target and a Traverse over it for reflection access. Clear drops both, and Init does
    /// nothing unless a subclass overrides it.
    /// </summary>
    public abstract class PatchBase<T> where T : class
    {
        public T Target { get; private set; }

        public Traverse Traverse { get; private set; }

        public PatchBase(T target)
        {
            this.Target = target;
            this.Traverse = Traverse.Create(target);
        }

        public virtual void Init()
        {
        }

        public virtual void Clear()
        {
            this.Traverse = null;
            this.Target = default(T);
        }
    }
}
namespace Z_XiakePre_Pllugin.BattlePatch
{
    public static class UnitAbilityExtensions
    {
        /// <summary>
        /// Uses the ability's ID as a routine id and returns that routine's weapon type.
        /// </summary>
        public static Heluo.Wulin.WeaponType GetWeaponType(this UnitAbility ability)
        {
            return Heluo.Wulin.Game.RoutineNewData.GetRoutineNewData(ability.ID).m_RoutineType;
        }

        public static string GetWeaponTypeString(this UnitAbility ability)
        {
            return GetWeaponTypeString(ability.GetWeaponType());
        }

        /// <summary>
        /// Values above 8 use string id 600000 + (value - 8), so 10 gives 600002. Other values use
        /// 110120 + value, so 3 gives 110123.
        /// </summary>
        public static string GetWeaponTypeString(Heluo.Wulin.WeaponType weaponType)
        {
            int typeValue = (int)weaponType;
            if (typeValue > 8)
            {
                return Heluo.Wulin.Game.StringTable.GetString(600000 + (typeValue - 8));
            }
            return Heluo.Wulin.Game.StringTable.GetString(110120 + typeValue);
        }

        /// <summary>
        /// Linear scan that returns the first ability with a matching ID, or null when none
        /// matches.
        /// </summary>
        public static UnitAbility GetAbilityConfig(int id)
        {
            foreach (var item in AbilityManagerTB.unitAbilityList)
            {
                if (item.ID == id)
                {
                    return item;
                }
            }
            return null;
        }


    }







}

namespace Z_XiakePre_Pllugin
{
    /// <summary>
    /// The class BepInEx creates on an object that survives scene loads: joins the log, reads the
    /// tables, applies every patch and adds the GM console.
    /// </summary>
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The logger is connected first, so the table-load result and the patch count reach the
        /// BepInEx log. PatchAll applies every HarmonyPatch class in this assembly, and the number
        /// of methods it patched is logged.
        /// </summary>
        private void Awake()
        {
            Log.Logger = new BepInExLogger(Logger);
            Log.Info("Tables loaded: " + Z_XiaPre_Plugin.DataManager.Load());
            var harmony = new Harmony(PluginInfo.PLUGIN_GUID);
            harmony.PatchAll();
            Log.Info("Patched methods: " + harmony.GetPatchedMethods().Count());
            gameObject.AddComponent<GM.GMConsle>();
        }
    }

    /// <summary>
    /// Hands the plug-in's log lines to the loader's log source.
    /// </summary>
    internal class BepInExLogger : ILogger
    {
        private readonly BepInEx.Logging.ManualLogSource m_Source;

        public BepInExLogger(BepInEx.Logging.ManualLogSource source)
        {
            m_Source = source;
        }

        /// <summary>
        /// Each level maps onto the matching log-source call. Exceptions are logged at error level.
        /// </summary>
        public void Log(string message) => m_Source.LogInfo(message);
        public void Warning(string message) => m_Source.LogWarning(message);
        public void Error(string message) => m_Source.LogError(message);
        public void Exception(Exception exception) => m_Source.LogError(exception);

        /// <summary>
        /// Writes an error only when the condition is false, and throws nothing.
        /// </summary>
        public void Assert(bool condition, string message)
        {
            if (!condition) m_Source.LogError(message);
        }
    }
}
