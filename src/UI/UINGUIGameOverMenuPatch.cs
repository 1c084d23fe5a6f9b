/*
 * Builds and drives the roguelike level-up screen shown after a DLC battle by patching the
 * game-over menu. The Start postfix creates the screen one frame later from copies of widgets
 * taken from other UIs through Traverse, and keeps it hidden in the decorator's static fields. In
 * DLC mode the billing prefix takes over and stores the winning faction. On faction 0 it sets two
 * picks and opens the screen, whose cards count SelectNum down and end the battle; for any other
 * faction it ends the battle at once. The DLC menu postfix gives battle experience to allied
 * units.
 */
using Heluo;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using UnityEngine;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Roguelike;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.UI
{
    class UINGUIGameOverMenuPatch
    {
        public class UINGUIGameOverMenuDecorator
        {
            /// <summary>
            /// The menu the screen is built under. It is set before the creation coroutine starts,
            /// which reads it after its first yield.
            /// </summary>
            public static UINGUIGameOverMenu Target;

            /// <summary>
            /// 升级选择界面
            /// </summary>
            public static GameObject LevelUpSelectUI;

            /// <summary>
            /// 升级选择界面-控制器
            /// </summary>
            public static UILevelUpSelect UILevelUpSelect;


            /// <summary>
            /// 胜利阵营ID
            /// </summary>
            public static int VictoryFactionID;

            /// <summary>
            /// Picks left on the level-up screen. The billing prefix sets it to 2, and each card
            /// click lowers it by one, ending the battle at 0.
            /// </summary>
            public static int SelectNum;

            public static void CreateLevelUpSelectUI(UINGUIGameOverMenu _target)
            {
                Target = _target;
                _target.StartCoroutine(CreateLevelUpSelectUI());
            }


            /// <summary>
            /// 创建修炼升级界面
            /// </summary>
            static IEnumerator CreateLevelUpSelectUI()
            {
                yield return null;

                LevelUpSelectUI = new UnityEngine.GameObject("LevelUpSelectUI");
                Transform parent_LevelUpSelectUI = LevelUpSelectUI.transform;
                // The screen sits under the menu's first child with a reset local transform. It
                // gets a sprite with backgroundObj2's atlas, sprite name and size at depth 0.
                parent_LevelUpSelectUI.SetParent(Target.transform.GetChild(0), false);
                parent_LevelUpSelectUI.localPosition = Vector3.zero;
                parent_LevelUpSelectUI.localScale = Vector3.one;
                UISprite sprite1 = Target.backgroundObj2.GetComponent<UISprite>();
                UISprite sprite_LevelUpSelectUI = LevelUpSelectUI.AddComponent<UISprite>();
                sprite_LevelUpSelectUI.atlas = sprite1.atlas;
                sprite_LevelUpSelectUI.spriteName = sprite1.spriteName;
                sprite_LevelUpSelectUI.depth = 0;
                sprite_LevelUpSelectUI.width = sprite1.width;
                sprite_LevelUpSelectUI.height = sprite1.height;
                var lblTitleObj = UnityEngine.Object.Instantiate(Target.backgroundObj2.transform.Find("labelParactice").gameObject) as GameObject;
                lblTitleObj.name = "lblTitle";
                lblTitleObj.transform.SetParent(parent_LevelUpSelectUI, false);

                // The practice button and new-mark are taken from private fields of the DLC
                // character UI's neigong panel, and the card body from the rumor UI's message
                // sprite. All of them are read by field name through Traverse.
                UIDLCCharacter _UIDLCCharacter = Game.UI.Get<UIDLCCharacter>();
                Traverse tr = Traverse.Create(_UIDLCCharacter);
                WgDLCNeigong wgDLCNeigong = tr.Field("m_Neigong").GetValue<WgDLCNeigong>();
                Heluo.Wulin.Control m_BtnPracticeObj = Traverse.Create(wgDLCNeigong).Field("m_BtnPractice").GetValue<Heluo.Wulin.Control>();
                var m_NewKnight = Traverse.Create(wgDLCNeigong).Field("m_NewKnight").GetValue<Heluo.Wulin.Control>();


                UIRumor _UIRumor = Game.UI.Get<UIRumor>();
                Heluo.Wulin.Control btnStrMsgObj = Traverse.Create(_UIRumor).Field("m_StrMsgSprite").GetValue<Heluo.Wulin.Control>();

                // Three cards are made, named LevelUpSelectItem0 to LevelUpSelectItem2. Each holds
                // a copy of the new-mark named GoNew, the name that UILevelUpSelectItem.Start
                // looks up. The other children Start finds must come with the copied rumor sprite.
                for (var i = 0; i < 3; i++)
                {
                    var LevelUpSelectItemObj = UnityEngine.Object.Instantiate(btnStrMsgObj.GameObject) as GameObject;
                    LevelUpSelectItemObj.name = "LevelUpSelectItem" + i;
                    LevelUpSelectItemObj.transform.SetParent(parent_LevelUpSelectUI, false);

                    var NewKnight = UnityEngine.Object.Instantiate(m_NewKnight.GameObject) as GameObject;
                    NewKnight.name = "GoNew";
                    NewKnight.transform.SetParent(LevelUpSelectItemObj.transform, false);

                }

                var m_BtnPracticeObjLocal = UnityEngine.Object.Instantiate(m_BtnPracticeObj.GameObject) as GameObject;
                m_BtnPracticeObjLocal.name = "BtnPractice";
                m_BtnPracticeObjLocal.transform.SetParent(parent_LevelUpSelectUI, false);

                // The tips panel is a copy of the item UI's explain area. It is set up with Init
                // at once and stays hidden until a card hover shows it.
                GameObject tipsObj = UnityEngine.Object.Instantiate(UINGUI.instance.uiItem.m_ExplainArea.gameObject) as GameObject;
                tipsObj.transform.SetParent(parent_LevelUpSelectUI, false);
                tipsObj.transform.localPosition = Vector3.zero ;
                tipsObj.transform.localScale = Vector3.one;
                tipsObj.name = "GoTips";
                var tips = tipsObj.AddComponent<UILevelUpSelectItemTips>();
                tips.Init();
                tips.gameObject.SetActive(false);

                // The controller is added last and given the tips panel. The whole screen is then
                // hidden until the billing prefix opens it.
                UILevelUpSelect = parent_LevelUpSelectUI.gameObject.AddComponent<UILevelUpSelect>();

                UILevelUpSelect.Init(tips);
                LevelUpSelectUI.gameObject.SetActive(false);
            }

        }

        [HarmonyPatch(typeof(UINGUIGameOverMenu), "Start")]
        class UINGUIGameOverMenu_Start_Patch
        {
            static void Postfix(UINGUIGameOverMenu __instance)
            {
                UINGUIGameOverMenuDecorator.CreateLevelUpSelectUI(__instance);
                // The menu's own backgroundObj is hidden right after creation of the screen is
                // started.
                Utility.SetActive(__instance.backgroundObj, false);
            }
        }

        [HarmonyPatch(typeof(UINGUIGameOverMenu), "DLCMenuButton")]
        class UINGUIGameOverMenu_DLCMenuButton_Patch
        {
            /// <summary>
            /// Experience starts as the level's iExp. On a win (faction 0) it becomes (iExp + flat
            /// talent bonus) times (1 + talent percent), so iExp 100, bonus 20 and percent 0.5 give
            /// 180. For any other faction it is 0.
            /// </summary>
            static void Postfix(UINGUIGameOverMenu __instance)
            {
                var levelID = BattleControl.instance.GetDLCLevelID();

                var missionLevelNode = Game.MissionLeveData.GetMissionLevelNode(levelID);

                // 战斗获得的经验先加上战术类的固定值
                int fightGetExpB = TeamStatus.m_Instance.GetTalentValue(TalentEffect.INCREASING_FIGHT_EXP, true);
                // 战斗获得的经验加上战术类的百分比
                float fightGetExpP = 1f + TeamStatus.m_Instance.GetTeamTalentPercentValue(TalentEffect.INCREASING_FIGHT_EXP, true);
                var battleControl = BattleControl.instance;
                int allyIndex = 0;

                // 胜利者可以获得战斗经验,失败者不获取
                float exp = 1f * missionLevelNode.iExp;
                if(UINGUIGameOverMenuDecorator.VictoryFactionID != 0)
                {
                    exp = 0;
                }
                else
                {
                    exp = (exp + fightGetExpB) * fightGetExpP;
                }

                // allyIndex counts only ally entries in m_teamExploitsList. Only allies whose
                // count is at or past the length of tmGroup get experience here, rounded to an
                // int, so 180.4 becomes 180.
                for (int i = 0; i < battleControl.m_teamExploitsList.Count; i++)
                {
                    CharacterData characterData = NPC.m_instance.GetCharacterData(battleControl.m_teamExploitsList[i].iUnitID);
                    if (characterData.NpcType == eNPCType.ALLY)
                    {
                        if (allyIndex >= __instance.tmGroup.Length)
                        {
                            var levelExp = Mathf.RoundToInt(exp);
                            Debug.Log(characterData._NpcDataNode.m_strNpcName + " 戰鬥經驗上升 " + levelExp);
                            characterData.SetNowPracticeExp(levelExp);
                        }
                        allyIndex++;

                    }
                }

            }
        }


        [HarmonyPatch(typeof(UINGUIGameOverMenu), "OnBillingButton")]
        class UINGUIGameOverMenu_OnBillingButton_Patch
        {
            /// <summary>
            /// In DLC mode it returns false and replaces the original billing handler. Otherwise it
            /// returns true and the original runs.
            /// </summary>
            static bool Prefix(UINGUIGameOverMenu __instance)
            {
                if (global::GameGlobal.m_bDLCMode)
                {
                    Time.timeScale = 1f;
                    Utility.SetActive(__instance.loseObj, true);
                    Utility.SetActive(__instance.winObj, true);
                    Utility.SetActive(__instance.endObj, true);
                    __instance.backgroundObj.collider.enabled = false;
                    Utility.SetActive(__instance.scoreObj, false);
                    Utility.SetActive(__instance.gameObject, false);
                    __instance.backgroundObj2.collider.enabled = false;
                    UINGUI.instance.uiGameOverMenu.gameObject.SetActive(true);

                    // The winning faction is read from the menu's private field and kept for the
                    // card click, which passes it to EndBattle.
                    UINGUIGameOverMenuDecorator.VictoryFactionID = Traverse.Create(__instance).Field("iVictoryFactionID").GetValue<int>();
                    if (UINGUIGameOverMenuDecorator.VictoryFactionID == 0)
                    {
                        // Two picks mean the first click re-rolls the cards and the second closes
                        // the screen.
                        UINGUIGameOverMenuDecorator.SelectNum = 2;
                        // 胜利显示界面
                        __instance.StartCoroutine(RefreshCoroutine());
                    }
                    else
                    {
                        Game.g_BattleControl.EndBattle(UINGUIGameOverMenuDecorator.VictoryFactionID);
                    }
                    return false;
                }
                return true;
            }

            static IEnumerator RefreshCoroutine()
            {
                // The screen is activated before waiting a frame, so the cards' Start (collider,
                // listener and label lookups) can run before Refresh fills them.
                UINGUIGameOverMenuDecorator.LevelUpSelectUI.SetActive(true);
                yield return null;
                UINGUIGameOverMenuDecorator.UILevelUpSelect.Refresh();
            }

        }

    }
}
