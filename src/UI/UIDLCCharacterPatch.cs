/*
 * Extends the DLC character UI with a second inner-art grid, a weapon attack-type panel, a
 * counter-ability line with its own selection panel and an extra talent label, all cloned from
 * existing game widgets. A Start prefix builds them through UIDLCCharacterDecorator, whose static
 * fields then hold the widgets and the target UI for later calls. Postfixes on SetNeigong,
 * SetNeigongUse, ReSetGroupSkill and ResetTwoForm mirror each game update onto the matching cloned
 * widget, so the copies follow the game's slots index for index. CreateNeigongGrid has to run
 * before the other decorator members, since they read the fields it fills.
 */
using System.Collections.Generic;
using HarmonyLib;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using UnityEngine;
using Z_XiakePre_Pllugin.Data;

namespace Z_XiakePre_Pllugin.UI
{
    class UIDLCCharacterPatch
    {
        [HarmonyPatch(typeof(UIDLCCharacter), nameof(UIDLCCharacter.Start))]
        class UIDLCCharacter_Start_Patch
        {
            /// <summary>
            /// Returns true so the game's Start still runs after the extra widgets are built.
            /// </summary>
            static bool Prefix(UIDLCCharacter __instance)
            {
                UIDLCCharacterDecorator.CreateNeigongGrid(__instance);

                return true;
            }
        }


        [HarmonyPatch(typeof(UIDLCCharacter), nameof(UIDLCCharacter.SetNeigong))]
        class UIDLCCharacter_SetNeigong_Patch
        {
            static void Postfix(UIDLCCharacter __instance, int idx, NpcNeigong neigong, UIDLCCharacter.UIType type, int iNeigongLV)
            {
                // idx indexes m_NeigongList, so it must be below m_iOnceSkillMax, the number of
                // widgets made in CreateNeigongGrid; neigong is null for a character with no inner
                // art, whose slot stays empty.
                UIDLCCharacterDecorator.m_NeigongList[idx].SetGroupSkillText(neigong);
                if (neigong != null && neigong.bUse)
                {
                    Traverse traverse = UIDLCCharacterDecorator.Traverse;
                    WgDLCNeigong wgDLCNeigong = traverse.Field("m_Neigong").GetValue<WgDLCNeigong>();
                    // SetNeigongUse is itself postfixed below, so this marks both the game's slot
                    // and the cloned widget at idx as in use.
                    __instance.SetNeigongUse(idx, true);
                }
            }
        }

        [HarmonyPatch(typeof(UIDLCCharacter), nameof(UIDLCCharacter.SetNeigongUse))]
        class UIDLCCharacter_SetNeigongUse_Patch
        {
            static void Postfix(UIDLCCharacter __instance, int idx, bool buse)
            {
                UIDLCCharacterDecorator.m_NeigongList[idx].SetUsing(buse);
            }
        }



        [HarmonyPatch(typeof(UIDLCCharacter), nameof(UIDLCCharacter.ReSetGroupSkill))]
        class UIDLCCharacter_ReSetGroupSkill_Patch
        {
            static void Postfix(UIDLCCharacter __instance)
            {
                // Loops over the same m_iOnceSkillMax count that sized m_NeigongList in
                // CreateNeigongGrid.
                for (int j = 0; j < __instance.m_CtrlCharacter.m_iOnceSkillMax; j++)
                {
                    UIDLCCharacterDecorator.m_NeigongList[j].ReSetGroupSkill();
                }
            }

        }

        [HarmonyPatch(typeof(UIDLCCharacter), nameof(UIDLCCharacter.ResetTwoForm))]
        class UIDLCCharacter_ResetTwoForm_Patch
        {
            static void Postfix(UIDLCCharacter __instance)
            {
                // Hiding the counter-ability panel here means any reset of the game's two-form
                // panel also closes it, including the reset inside UpdateNowCounterAbilityTwoForm.
                UIDLCCharacterDecorator.m_nowConnterAbilityTwoForm.Obj.SetActive(false);
            }
        }


        /// <summary>
        /// Static holder for the cloned widgets; its state is shared across all calls and is bound
        /// to the UIDLCCharacter passed to CreateNeigongGrid.
        /// </summary>
        public class UIDLCCharacterDecorator
        {
            /// <summary>
            /// Filled by CreateUIWidget with m_iOnceSkillMax WgGroupSkill widgets; the patches
            /// index it with the game's own slot index.
            /// </summary>
            public static List<WgGroupSkill> m_NeigongList = new List<WgGroupSkill>();
            private static List<WgCharaAtkType> m_AtkTypeList = new List<WgCharaAtkType>();
            private static GameObject m_GridNeigong;
            private static GameObject GridAtk;
            private static Traverse m_Traverse;
            private static UIDLCCharacter m_Target;
            private static WgNowCounterAbility m_nowCounterAbility;
            public static WgNowConnterAbilityTwoForm m_nowConnterAbilityTwoForm;

            /// <summary>
            /// Built on first read over m_Target and then cached, so m_Target has to be set before
            /// that first read, which CreateNeigongGrid does first thing.
            /// </summary>
            public static Traverse Traverse
            {
                get
                {
                    if (m_Traverse == null)
                    {
                        m_Traverse = Traverse.Create(m_Target);
                    }
                    return m_Traverse;
                }
            }

            public static void CreateNeigongGrid(UIDLCCharacter __instance)
            {
                m_Target = __instance;
                //技艺
                var gridTalentl = Traverse.Field("m_GridTalentl").GetValue<Control>();
                // The talent grid is duplicated to hold the inner-art widgets, laid out two per
                // row with cells 270 apart.
                m_GridNeigong = Object.Instantiate(gridTalentl.GameObject).GetComponent<Transform>().gameObject;
                Transform t = m_GridNeigong.transform;
                GameObject pParent = gridTalentl.GameObject.transform.parent.gameObject;
                t.SetParent(pParent.transform, false);
                t.localPosition = new Vector3(-180, 384, 0);
                t.localScale = new Vector3(1, 1, 1);
                t.GetComponent<UIGrid>().arrangement = UIGrid.Arrangement.Horizontal;
                t.GetComponent<UIGrid>().maxPerLine = 2;
                t.GetComponent<UIGrid>().cellWidth = 270;
                ////低价内功             
                __instance.CreateUIWidget<WgGroupSkill>("Neigong", m_GridNeigong, __instance.m_WgGroupSkill, m_NeigongList, __instance.m_CtrlCharacter.m_iOnceSkillMax);


                for (int i = 0; i < m_NeigongList.Count; i++)
                {
                    // Each new widget reports clicks, hovers and selection to the same controller
                    // handlers the game's own group-skill widgets use.
                    m_NeigongList[i].GroupSkillOnClick = new System.Action<PracticeDataNode>(__instance.m_CtrlCharacter.GroupSkillOnClick);
                    m_NeigongList[i].GroupSkillOnHover = new System.Action<GameObject, bool>(__instance.m_CtrlCharacter.GroupSkillOnHover);
                    m_NeigongList[i].SetCurrent = new System.Action<GameObject>(__instance.m_CtrlCharacter.SetCurrent);
                }
                //顶部background
                var uiCharacter = Heluo.Wulin.Game.UI.Get<UICharacter>();
                var traverse = Traverse.Create(uiCharacter);
                // The top background is copied from the separate UICharacter screen obtained
                // through Game.UI.
                var pTop = Object.Instantiate(uiCharacter.transform.Find("Group/Background_Top").gameObject) as GameObject;
                t = pTop.transform;
                t.SetParent(pParent.transform, false);
                t.localPosition = new Vector3(156, 447, 0);
                // Walks backwards and uses Object.Destroy, which Unity applies at frame end; only
                // NeigongTitleIcon survives, moved to x -52.
                for (int j = t.childCount - 1; j >= 0; j--)
                {
                    Transform child = t.GetChild(j);
                    if (child.name != "NeigongTitleIcon")
                        Object.Destroy(child.gameObject);
                    else
                    {
                        child.localPosition = new Vector3(-52, 0, 0);
                    }
                }


                t.GetComponent<UISprite>().width = 824;


                //属性            
                var gridAtk = traverse.Field("m_GridAtk").GetValue<Control>();
                GridAtk = Object.Instantiate(gridAtk.GameObject) as GameObject;
                GridAtk.transform.SetParent(pParent.transform, false);
                int childCount = GridAtk.transform.childCount;
                for (int j = 0; j < childCount; j++)
                {
                    // Each child of the cloned attack grid carries one WgCharaAtkType; their child
                    // order is the index SetCharaAtkType uses.
                    m_AtkTypeList.Add(GridAtk.transform.GetChild(j).GetComponent<WgCharaAtkType>());
                    m_AtkTypeList[j].InitWidget(__instance);
                }
                GridAtk.transform.localPosition = new Vector3(-770, 220, 0);

                //当前招式
                var nowPractice = uiCharacter.transform.Find("Group/NowPractice").gameObject;
                pTop = Object.Instantiate(nowPractice) as GameObject;
                t = pTop.transform;
                t.SetParent(pParent.transform, false);
                // The copied WgNowPractice script is removed and WgNowCounterAbility added in its
                // place, so this line shows the counter ability instead of the current practice.
                UnityEngine.Object.Destroy(t.GetComponent<WgNowPractice>());
                for (int j = t.childCount - 1; j >= 0; j--)
                {
                    Transform child = t.GetChild(j);
                    // Only the label and the open icon are kept; the label gets new text.
                    if (child.name != "LblNowPractice" && child.name != "IconPracticeOpen" && child.name != "LblNowPractice")
                        UnityEngine.Object.Destroy(child.gameObject);
                    else if (child.name == "LblNowPractice")
                    {
                        child.GetComponent<UILabel>().text = "反击招式";
                    }
                }
                m_nowCounterAbility = t.gameObject.AddComponent<WgNowCounterAbility>();
                m_nowCounterAbility.InitWidget(__instance);
                t.localPosition = new Vector3(428, -504, 0);
                t.gameObject.SetActive(true);

                //内功查看窗口
                var practiceTwoForm = uiCharacter.transform.Find("Group/PracticeTwoForm").gameObject;
                pTop = Object.Instantiate(practiceTwoForm) as GameObject;
                t = pTop.transform;
                t.SetParent(gridTalentl.GameObject.transform.parent, false);
                for (int j = t.childCount - 1; j >= 0; j--)
                {
                    Transform child = t.GetChild(j);
                    if (child.name == "LblChangePractice")
                    {
                        child.GetComponent<UILabel>().text = "选择反击招式";
                    }
                }

                var practiceScript = t.GetComponent<WgPracticeTwoForm>();
                // The new component takes the original script's m_PracticeNode, so its entries are
                // built from the same node template.
                m_nowConnterAbilityTwoForm = pTop.AddComponent<WgNowConnterAbilityTwoForm>();
                m_nowConnterAbilityTwoForm.m_PracticeNode = practiceScript.m_PracticeNode;
                m_nowConnterAbilityTwoForm.InitWidget(__instance);
                t.localPosition = new Vector3(-519, 0, 0);

                //人物年龄
                GameObject pTalent = Object.Instantiate(__instance.transform.Find("Group/Status/LabelTalent").gameObject) as GameObject;
                pTalent.transform.SetParent(pParent.transform, false);
                pTalent.transform.localPosition = new Vector3(-1261, 0, 0);
                pTalent.transform.localScale = Vector3.one;
            }

            public static void UpdateNowCounterAbilityTwoForm()
            {
                // Collects every routine whose bUse is set into a pooled list, resets the two-form
                // panels, then hands the list to the counter-ability panel.
                var list = UnityEngine.Pool.CollectionPool<List<NpcRoutine>, NpcRoutine>.Get();
                foreach (var item in m_Target.m_CtrlCharacter.m_CurCaraData.RoutineList)
                {
                    if (item.bUse)
                    {
                        list.Add(item);
                    }
                }
                m_Target.ResetTwoForm();
                m_nowConnterAbilityTwoForm.UpdatePracticeTwoForm(list);
            }

            public static void UpdateNowCounterAbility()
            {
                // The current counter-ability ID comes from CharacterDataPatch by NPC ID; when
                // GetRoutineData finds no routine for it, the line keeps the default text.
                int reactionMatrixID = CharacterDataPatch.GetCurrentCounterAbilityID(m_Target.m_CtrlCharacter.m_CurCaraData.iNpcID);
                NpcRoutine reactionRoutine = m_Target.m_CtrlCharacter.m_CurCaraData.GetRoutineData(reactionMatrixID);
                string reactionMatrixName = "无";
                if (reactionRoutine != null)
                {
                    // Name and level are joined by three spaces, e.g. a level 3 routine shows as
                    // its name, three spaces, then 3.
                    reactionMatrixName = reactionRoutine.m_Routine.m_strRoutineName + "   " + reactionRoutine.iLevel.ToString();
                }
                m_nowCounterAbility.SetPractice(reactionMatrixName);
            }

            public static void SetCharaAtkType(int index, CharacterData.PropertyType type, int val)
            {
                // -999 is the hide marker that CharaAtkDefType sends for unused slots; index must
                // be below the number of WgCharaAtkType children collected in CreateNeigongGrid.
                if (val == -999)
                {
                    m_AtkTypeList[index].gameObject.SetActive(false);
                    return;
                }

                m_AtkTypeList[index].gameObject.SetActive(true);
                m_AtkTypeList[index].SetAtkTypeText(type, val);
            }
        }
    }
}
