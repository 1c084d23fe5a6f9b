using Heluo.Wulin;
using Heluo.Wulin.UI;
using System;
using UnityEngine;
using Z_XiakePre_Pllugin.Data;

namespace Z_XiakePre_Pllugin.UI
{
	/// <summary>
	/// One row of the counter-attack popup: a routine in use, its level, and a mark on the current
	/// counter routine. Clicking the row makes its routine the counter routine and closes the popup.
	/// </summary>
	public class WgCounterAbilityNode : Widget
	{
		/// <summary>
		/// Set by the popup; a hovered row asks it to scroll that row into view.
		/// </summary>
		public new Action<GameObject> SetScrollBar;

		private UIDLCCharacter m_UICharacter;

		private NpcRoutine m_Routine;

		private Control m_LblPracticeName;

		private Control m_LblPracticeLevel;

		private Control m_SpriteUsing;

		public override void InitWidget(UILayer layer)
		{
			base.InitWidget(layer);
			m_UICharacter = layer as UIDLCCharacter;
			Control control = (Control)base.transform;
			control.OnClick += NodeOnClick;
			control.OnHover += NodeOnHover;
		}

		protected override void AssignControl(Transform sender)
		{
			// Only the row's labels and its in-use mark are wired up.
			switch (sender.name)
			{
			case "LblPracticeName":
				m_LblPracticeName = (Control)sender;
				break;
			case "LblPracticeLevel":
				m_LblPracticeLevel = (Control)sender;
				break;
			case "SpriteUsing":
				m_SpriteUsing = (Control)sender;
				break;
			}
		}

		public void SetWgPracticeNode(NpcRoutine routine)
		{
			m_Routine = routine;
			m_LblPracticeName.Text = routine.m_Routine.m_strRoutineName;
			m_LblPracticeLevel.Text = routine.iLevel.ToString();
			m_SpriteUsing.GameObject.SetActive(CharacterDataPatch.IsCurrentCounterAbilityID(NpcID, routine.iSkillID));
		}

		private int NpcID => m_UICharacter.m_CtrlCharacter.m_CurCaraData.iNpcID;

		private void NodeOnClick(GameObject go)
		{
			if (m_Routine == null)
			{
				return;
			}
			CharacterDataPatch.SetCurrentCounterAbilityID(NpcID, m_Routine.iSkillID);
			UIDLCCharacterPatch.UIDLCCharacterDecorator.UpdateNowCounterAbility();
			// ResetTwoForm hides this popup (see UIDLCCharacter_ResetTwoForm_Patch).
			m_UICharacter.ResetTwoForm();
		}

		private void NodeOnHover(GameObject go, bool bHover)
		{
			if (bHover && SetScrollBar != null)
			{
				SetScrollBar(go);
			}
		}
	}
}
