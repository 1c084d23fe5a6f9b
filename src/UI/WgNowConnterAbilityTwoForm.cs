/*
 * Lists counter-ability routines in a scrolling popup, one reusable node per routine. InitWidget
 * swaps the node template's component before base initialisation, so every node cloned later is a
 * WgCounterAbilityNode. UpdatePracticeTwoForm grows the node pool when it is too small, shows one
 * node per routine and resets selection and scroll only when the popup was hidden before the call.
 * Each shown node calls SetScrollBar when selected, and Update handles the mouse wheel while the
 * form is active.
 */
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Heluo.Wulin.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.UI
{
	public class WgNowConnterAbilityTwoForm : Widget
	{
		private List<WgCounterAbilityNode> m_WgPracticeNode = new List<WgCounterAbilityNode>();

		private Control m_PracticeTwoForm;

		private Control m_GridPractice;

		public GameObject m_PracticeNode;

		private Control m_PracticeScrollBar;

		private Control m_PracticeScrollView;

		private int m_iMaxCount;

		private int m_iLastSelect;

		/// <summary>
		/// Passed together with m_iMaxCount to both scroll helpers.
		/// </summary>
		private int m_iTwoFormMaxAmount = 7;

		private bool firstOpen;

		private Control m_LblTitle;

		public override void InitWidget(UILayer layer)
		{
			// The swap must happen before base.InitWidget, because CreatePractice clones this
			// template and the clones keep whatever component it holds.
			UnityEngine.Object.Destroy(m_PracticeNode.GetComponent<WgPracticeNode>());
			m_PracticeNode.AddComponent<WgCounterAbilityNode>();
			base.InitWidget(layer);
		}

		protected override void AssignControl(UnityEngine.Transform sender)
		{
			UIWidget component = sender.GetComponent<UIWidget>();
			if (component != null)
			{
				// Every assigned child's NGUI depth is raised by 51, so the popup draws above
				// widgets with lower depth.
				component.depth += 51;
			}
			switch (sender.name)
			{
			case "PracticeTwoForm":
				m_PracticeTwoForm = (Control)sender;
				break;
			case "LblTwoFormTitle":
			// Both label names feed m_LblTitle; if both exist, the one assigned last wins.
			case "LblChangePractice":
				m_LblTitle = (Control)sender;
				break;
			case "PracticeScrollBar":
				m_PracticeScrollBar = (Control)sender;
				break;
			case "PracticeScrollView":
				m_PracticeScrollView = (Control)sender;
				break;
			case "GridPractice":
				m_GridPractice = (Control)sender;
				break;
			case "IconCloseTwoForm":
			{
				Control control = (Control)sender;
				// Close clicks and hovers go to the parent layer, which this cast expects to be a
				// UIDLCCharacter.
				UIDLCCharacter uIDLCCharacter = base.ParentLayer as UIDLCCharacter;
				control.OnClick += uIDLCCharacter.IconCloseTwoFormOnClick;
				control.OnHover += uIDLCCharacter.IconCloseTwoFormOnHover;
				control.SetPlaySound(UIPlaySound.Trigger.onClick, UIAudioData.eUIAudio.btn_click_05);
				break;
			}
			}
		}

		public void UpdatePracticeTwoForm(List<NpcRoutine> routineList)
		{
			// This is true only when the popup was inactive before this call, and it triggers the
			// selection and scroll reset at the end.
			firstOpen = !base.Obj.activeSelf;
			base.Obj.SetActive(value: true);
			CoroutineUtil.Start(this.SetTitle());
			// m_iMaxCount keeps the routine count for the scroll and wheel helpers.
			int rowCount = m_iMaxCount = routineList.Count;
			// The pool only grows. With 5 nodes and 8 routines, 3 are created. With 3 routines,
			// nodes 3 and 4 are just hidden by the loop below.
			if (m_WgPracticeNode.Count < rowCount)
			{
				CreatePractice(rowCount - m_WgPracticeNode.Count);
			}
			for (int i = 0; i < m_WgPracticeNode.Count; i++)
			{
				m_WgPracticeNode[i].Obj.SetActive(value: false);
				if (i < routineList.Count)
				{
					m_WgPracticeNode[i].Obj.SetActive(value: true);
					m_WgPracticeNode[i].SetScrollBar = SetScrollBar;
					if (i < routineList.Count)
					{
						m_WgPracticeNode[i].SetWgPracticeNode(routineList[i]);
					}
				}
			}
			m_GridPractice.GetComponent<UIGrid>().Reposition();
			if (firstOpen)
			{
				m_iLastSelect = 0;
				firstOpen = false;
				m_PracticeScrollBar.sliderValue = 0f;
			}
		}

		private IEnumerator SetTitle()
		{
			yield return null;
			m_LblTitle.Text = "选择反击招式";
		}

		private void CreatePractice(int max)
		{
			base.ParentLayer.CreateUIWidget<WgCounterAbilityNode>("PracticeNode", m_GridPractice.GameObject, m_PracticeNode, m_WgPracticeNode, max);
			m_GridPractice.GetComponent<UIGrid>().Reposition();
			m_PracticeScrollBar.sliderValue = 0f;
		}

		public void SetScrollBar(GameObject go)
		{
			// Finds the selected node's index, or -1 if none matches. Moving to a higher index
			// than the last selection scrolls with down false, and anything else uses down true.
			int index = m_WgPracticeNode.FindIndex((WgCounterAbilityNode x) => x.Obj == go);
			if (index > m_iLastSelect)
			{
				// For example, going from 2 to 5 gives down false, and going back from 5 to 1
				// gives down true. Reselecting the same index also takes the down branch.
				SetScrollBar(index, m_iTwoFormMaxAmount, m_iMaxCount, down: false, m_PracticeScrollBar);
			}
			else
			{
				SetScrollBar(index, m_iTwoFormMaxAmount, m_iMaxCount, down: true, m_PracticeScrollBar);
			}
			m_iLastSelect = index;
		}

		private void Update()
		{
			// The wheel is handled only while the popup object is active.
			if (m_PracticeTwoForm != null && m_PracticeTwoForm.GameObject.activeSelf)
			{
				CheckMouseWheel(m_iMaxCount, m_iTwoFormMaxAmount, m_PracticeScrollBar, m_PracticeScrollView, false);
				SetMouseWheel(m_PracticeScrollBar);
			}
		}
	}
}
