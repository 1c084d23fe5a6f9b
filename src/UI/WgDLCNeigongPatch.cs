/*
 * Adds left and right arrows to the DLC neigong widget that step through the neigong the current
 * character practises. The arrows are cloned from the character screen's member-switch arrows.
 * Each InitWidget call clones two new arrows and overwrites the static array. A click calls
 * ChangePracticeNeigong, which moves NowPractice through NeigongList with wraparound and then
 * hands the controller to SetPracticeNeigong.
 */
using HarmonyLib;
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Heluo.Wulin.UI;
using UnityEngine;

namespace Z_XiakePre_Pllugin.UI
{
    internal class WgDLCNeigongPatch
    {
        [HarmonyPatch(typeof(WgDLCNeigong), "InitWidget")]
        private class WgDLCNeigong_InitWidget_Patch
        {
            /// <summary>
            /// Holds the two cloned arrows, overwritten on each InitWidget.
            /// </summary>
            private static UIEventListener[] m_ChangeMemberList = new UIEventListener[2];
            private static void Postfix(WgDLCNeigong __instance, UILayer layer)
            {
                Traverse traverse = Traverse.Create(__instance);
                CtrlDLCCharacter ctrlCharacter = traverse.Field("m_CtrlCharacter").GetValue<CtrlDLCCharacter>();
                // Arrows are taken from UICharacter's private m_ChangeMemberList: element 0 is
                // placed at x -150 and steps left, element 1 at x +150 and steps right.
                var sourceArrows = Traverse.Create(Heluo.Wulin.Game.UI.Get<UICharacter>()).Field("m_ChangeMemberList").GetValue<UIEventListener[]>();
                Transform transform = (Object.Instantiate(sourceArrows[0].gameObject) as GameObject).transform;
                // Parenting with worldPositionStays false makes the position and scale below
                // relative to this widget.
                transform.SetParent(__instance.gameObject.transform, false);
                transform.localPosition = new Vector3(-150f, 0f, 0f);
                transform.localScale = Vector3.one;
                WgDLCNeigong_InitWidget_Patch.m_ChangeMemberList[0] = transform.GetComponent<UIEventListener>();
                // The lambda captures the controller read during this InitWidget call.
                WgDLCNeigong_InitWidget_Patch.m_ChangeMemberList[0].onClick = (go) =>
                {
                    ChangePracticeNeigong(ctrlCharacter, true);
                };
                transform = (Object.Instantiate(sourceArrows[1].gameObject) as GameObject).transform;
                transform.SetParent(__instance.gameObject.transform, false);
                transform.localPosition = new Vector3(150f, 0f, 0f);
                transform.localScale = Vector3.one;
                WgDLCNeigong_InitWidget_Patch.m_ChangeMemberList[1] = transform.GetComponent<UIEventListener>();
                WgDLCNeigong_InitWidget_Patch.m_ChangeMemberList[1].onClick = (go) =>
                {
                    ChangePracticeNeigong(ctrlCharacter, false);
                };
            }

            private static void ChangePracticeNeigong(CtrlDLCCharacter ctrlDLCCharacter, bool left)
            {
                // If NowPractice matches no entry, index stays 0, so left goes to the last neigong
                // and right to the second.
                int index = 0;
                for (int i = 0; i < ctrlDLCCharacter.m_CurCaraData.NeigongList.Count; ++i)
                {
                    if (ctrlDLCCharacter.m_CurCaraData.NeigongList[i].m_Neigong.m_iNeigongID == ctrlDLCCharacter.m_CurCaraData.NowPractice)
                    {
                        index = i;
                        break;
                    }
                }
                // Wraps around at both ends, e.g. with 3 entries, left from index 0 gives -1 and
                // becomes 2, and right from index 2 gives 3 and becomes 0.
                index = !left ? index + 1 : index - 1;
                if (index < 0)
                    index = ctrlDLCCharacter.m_CurCaraData.NeigongList.Count - 1;
                if (index >= ctrlDLCCharacter.m_CurCaraData.NeigongList.Count)
                    index = 0;
                ctrlDLCCharacter.m_CurCaraData.NowPractice = ctrlDLCCharacter.m_CurCaraData.NeigongList[index].m_Neigong.m_iNeigongID;

                // The other patch's helper applies the newly chosen NowPractice to the controller.
                CtrlDLCCharacterPatch.CtrlDLCCharacter_CharaNeigong_Patch.SetPracticeNeigong(ctrlDLCCharacter);
            }
        }

    }
}
