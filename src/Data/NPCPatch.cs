/*
 * Replaces NPC.setNpcList in DLC mode. Each NPC's inner arts, styles and talents are drawn as
 * random subsets, while characters found in the saved list keep their saved loadout. For each
 * entry in NpcList it merges saved data, resolves the NpcDataNode, rebuilds the lists, fills
 * equipment and recomputes totals. Subset sizes come from DataManager's DLC_CharacterDataExtension
 * for that NPC, or cover the whole list when there is none. Scratch lists come from Unity's
 * CollectionPool and are returned after the loop.
 */
using HarmonyLib;
using Heluo.Wulin;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using Z_XiaPre_Plugin;
using Z_XiakePre_Pllugin.Config;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.Data
{
    class NPCPatch
    {
        #region Patch NPC
        [HarmonyPatch(typeof(NPC), nameof(NPC.setNpcList))]
        class NPC_setNpcList_Patch
        {
            /// <summary>
            /// LoadList holds saved characters; a match keeps its saved data (fromSave true) instead
            /// of being re-randomised.
            /// </summary>
            static bool Prefix(NPC __instance, List<CharacterData> LoadList = null)
            {
                // Returning true lets the game's own setNpcList run outside DLC mode.
                if (!GameGlobal.m_bDLCMode)
                {
                    return true;
                }
                List<CharacterData> NpcList = __instance.NpcList;
                // These pooled lists are shared by every NPC in the loop; the two inner-art lists
                // are cleared at the start of each iteration.
                List<NpcNeigong> tempNeigongList = CollectionPool<List<NpcNeigong>, NpcNeigong>.Get();
                List<NpcNeigong> randomNeigongList = CollectionPool<List<NpcNeigong>, NpcNeigong>.Get();
                List<NpcRoutine> randomRoutineList = CollectionPool<List<NpcRoutine>, NpcRoutine>.Get();
                for (int i = 0; i < NpcList.Count; i++)
                {
                    var fromSave = false;
                    var npc = NpcList[i];
                    DLC_CharacterDataExtension extension = DataManager.Instance.CharacterDataExtensionDic.Get(npc.iNpcID);
                    if (LoadList.IsNotNullAndEmpty())
                    {
                        // The saved character replaces the template in NpcList. These fields are
                        // first copied from the template so they follow current data rather than
                        // the save, and iAttack prefers the extension's value.
                        CharacterData characterData = LoadList.Find((CharacterData x) => x.iNpcID == (npc.iNpcID));
                        if (characterData != null)
                        {
                            characterData.sVoicList = npc.sVoicList;
                            characterData.iPrice = npc.iPrice;
                            characterData.bCaptive = npc.bCaptive;
                            characterData.iJoin = npc.iJoin;
                            characterData.iSmuggleSuccess = npc.iSmuggleSuccess;
                            characterData.iSmuggleSurvive = npc.iSmuggleSurvive;
                            characterData.iHonor = npc.iHonor;
                            characterData.iAttack = extension == null ? characterData.iAttack : extension.Attack;
                            characterData.WeaponTypeList = npc.WeaponTypeList;
                            characterData.iMoveStep = npc.iMoveStep;
                            NpcList[i] = characterData;
                            npc = characterData;       
                            fromSave = true;
                        }
                    }
                    // A nonzero iChangeNPCID redirects the data lookup to that ID. When no data is
                    // found, the NPC is logged and skipped for the rest of this setup.
                    NpcDataNode npcData = ((NpcList[i].iChangeNPCID != 0) ? Game.NpcData.GetNpcData(NpcList[i].iChangeNPCID) : Game.NpcData.GetNpcData(NpcList[i].iNpcID));
                    if (npcData == null)
                    {
                        Debug.LogError("找不到 Npc " + NpcList[i].iNpcID + " 請查 NpcData.txt ");
                        continue;
                    }
                    NpcList[i]._NpcDataNode = npcData;
                    if (!fromSave)
                    {
                        npc.NpcType = eNPCType.Normal;
                    }
                    int activeNeigongCount = 0;
                    NpcList[i].iAttack = extension == null ? npc.iAttack : extension.Attack;
                    tempNeigongList.Clear();
                    randomNeigongList.Clear();
                    if (!fromSave)
                    {
                        // A value of -1 or no extension keeps every inner art; NeigongRandomNum 3
                        // picks three at random from the template list.
                        int count = extension == null || extension.NeigongRandomNum == -1 ? npc.NeigongList.Count : extension.NeigongRandomNum;
                        npc.NeigongList.GetRandomElements(ref randomNeigongList, count);
                    }
                    else
                    {
                        randomNeigongList.AddRange(npc.NeigongList);
                    }
                    foreach (NpcNeigong item in randomNeigongList)
                    {
                        // At most 12 inner arts are kept. An entry whose data lookup fails is
                        // still kept after the error is logged.
                        if (tempNeigongList.Count < 12)
                        {
                            if (item.SetNeigongData(npc.iNpcID))
                            {
                                if (!fromSave)
                                {
                                    item.SetLv(item.iLevel);
                                    // Among new characters, only the first two inner arts already
                                    // flagged bUse stay active, and later ones are switched off.
                                    // Saved characters keep their flags and only get SetExp(0).
                                    if (activeNeigongCount > 1)
                                    {
                                        item.bUse = false;
                                    }
                                    if (item.bUse)
                                    {
                                        activeNeigongCount++;
                                    }
                                }
                                else
                                {
                                    item.SetExp(0);
                                }
                            }
                            else
                            {
                                Debug.LogError("請確認 CharacterData " + npc.iNpcID + " 的內功欄位 " + item.iSkillID);
                            }
                            tempNeigongList.Add(item);
                        }
                    }
                    npc.NeigongList.Clear();
                    npc.NeigongList.AddRange(tempNeigongList);
                    // When none is active, the first is forced on.
                    if (activeNeigongCount == 0 && !fromSave && npc.NeigongList.Count > 0)
                    {
                        npc.NeigongList[0].bUse = true;
                    }
                    if (!fromSave)
                    {
                        // Styles are sampled by the same rule, using RoutineRandomNum.
                        int routineCount = extension == null || extension.RoutineRandomNum == -1 ? npc.RoutineList.Count : extension.RoutineRandomNum;
                        npc.RoutineList.GetRandomElements(ref randomRoutineList, routineCount);
                        npc.RoutineList.Clear();
                        npc.RoutineList.AddRange(randomRoutineList);
                    }
                    int maxActiveRoutines = 6;
                    int loadedRoutineCount = 0;
                    foreach (NpcRoutine item2 in npc.RoutineList)
                    {
                        if (item2.SetRoutine())
                        {
                            if (!fromSave)
                            {
                                item2.SetLv(item2.iLevel);
                            }
                            else
                            {
                                item2.SetExp(0);
                            }
                            loadedRoutineCount++;
                        }
                        else
                        {
                            Debug.LogError("請確認 CharacterData " + npc.iNpcID + " 的套路欄位 " + item2.iSkillID);
                        }
                        if (!fromSave)
                        {
                            // The first six styles whose data loads are enabled and later ones
                            // disabled. Saved characters keep their bUse flags.
                            if (loadedRoutineCount > maxActiveRoutines)
                            {
                                item2.bUse = false;
                            }
                            else
                            {
                                item2.bUse = true;
                            }
                        }
                    }
                    if (!fromSave)
                    {
                        if (npc.RoutineList.Count > 0 && npc.RoutineList[0].m_Routine != null)
                        {
                            // The inner-art assignment below overwrites this, so practice goes to
                            // a style only when the first inner art is missing or has no data.
                            NpcList[i].NowPractice = npc.RoutineList[0].m_Routine.m_iRoutineID;
                        }
                        if (npc.NeigongList.Count > 0 && npc.NeigongList[0].m_Neigong != null)
                        {
                            NpcList[i].NowPractice = npc.NeigongList[0].m_Neigong.m_iNeigongID;
                        }
                        // Talents are sampled the same way, through a pooled list that is released
                        // at once.
                        int talentCount = extension == null || extension.TalentRandomNum == -1 ? npc.TalentList.Count : extension.TalentRandomNum;
                        List<int> randomTalentList = CollectionPool<List<int>, int>.Get();
                        npc.TalentList.GetRandomElements(ref randomTalentList, talentCount);
                        npc.TalentList.Clear();
                        npc.TalentList.AddRange(randomTalentList);
                        CollectionPool<List<int>, int>.Release(randomTalentList);
                    }
                    // Missing equipment property objects are created before SetEquip fills them
                    // for the three equipped item IDs.
                    if (NpcList[i]._EquipArror == null)
                    {
                        NpcList[i]._EquipArror = new EquipProperty();
                    }
                    if (NpcList[i]._EquipWeapon == null)
                    {
                        NpcList[i]._EquipWeapon = new EquipProperty();
                    }
                    if (NpcList[i]._EquipNecklace == null)
                    {
                        NpcList[i]._EquipNecklace = new EquipProperty();
                    }
                    NpcList[i].SetEquip(ItemDataNode.ItemType.Weapon, npc.iEquipWeaponID);
                    NpcList[i].SetEquip(ItemDataNode.ItemType.armor, npc.iEquipArrorID);
                    NpcList[i].SetEquip(ItemDataNode.ItemType.necklace, npc.iEquipNecklaceID);
                    // Condition passives are reset and totals recomputed only after the lists and
                    // equipment are settled.
                    NpcList[i].DLC_ResetNeigongConditionPassive();
                    NpcList[i].setTotalProperty();
                    NpcList[i].binit = false;
                }
                // After-mode data is applied once, after every NPC has been set up.
                if (GameGlobal.m_bAffterMode)
                {
                    __instance.SetAffterNPCData();
                }
                CollectionPool<List<NpcNeigong>, NpcNeigong>.Release(tempNeigongList);
                CollectionPool<List<NpcNeigong>, NpcNeigong>.Release(randomNeigongList);
                CollectionPool<List<NpcRoutine>, NpcRoutine>.Release(randomRoutineList);
                // Returning false skips the original setNpcList, because this prefix has done its
                // work.
                return false;
            }
        }
        #endregion
    }
}
