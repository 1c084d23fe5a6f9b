/*
 * Shows the character's current counter ability and an icon that opens the counter-ability popup.
 * InitWidget needs a UIDLCCharacter layer, from which it takes the character controller, and it
 * treats the first child as the title label. The icon swaps between two sprites on hover or key
 * select. A click resets the sprite and asks the decorator to refresh the popup.
 */
using Heluo.Wulin;
using static Heluo.Wulin.Game;
using Heluo.Wulin.UI;
using System.Collections;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.UI
{
	public class WgNowCounterAbility : Widget
	{
		private CtrlDLCCharacter m_CtrlCharacter;

		private UIDLCCharacter m_UICharacter;

		private Control m_IconPracticeOpen;

		private Control m_LblNowParactice;

		private Control m_LblTitle;

		public override void InitWidget(UILayer layer)
		{
			base.InitWidget(layer);
			m_UICharacter = layer as UIDLCCharacter;
			m_CtrlCharacter = m_UICharacter.m_CtrlCharacter;
			// Relies on the title being the widget's first child.
			m_LblTitle = (Control)base.transform.GetChild(0);
		}

		protected override void AssignControl(UnityEngine.Transform sender)
		{
			Control control = (Control)sender;
			// Only IconPracticeOpen reaches the wiring below; the label is stored and every other
			// child is ignored.
			switch (sender.name)
			{
			case "LblNowPractice":
				m_LblNowParactice = (Control)sender;
				return;
			default:
				return;
			case "IconPracticeOpen":
				break;
			}
			control.OnClick += IconPracticeOpenOnClick;
			control.OnHover += IconPracticeOpenOnHover;
			control.OnKeySelect += IconPracticeOpenOnKeySelect;
			m_IconPracticeOpen = control;
			// Registers the icon as the layer's Select input button, so keyboard or pad selection
			// can trigger it.
			base.ParentLayer.SetInputButton(EInputType.Select, control.Listener);
		}

		public void SetIconPracticeOpen(string name)
		{
			m_IconPracticeOpen.SpriteName = name;
		}

		public void SetPractice(string title)
		{
			m_LblNowParactice.Text = title;
			// The title is written one frame later by a coroutine.
			CoroutineUtil.Start(this.SetTitle());
		}

		private IEnumerator SetTitle()
		{
			yield return null;
			m_LblTitle.Text = "反击招式";
		}

		private void IconPracticeOpenOnHover(UnityEngine.GameObject go, bool bHover)
		{
			if (bHover)
			{
				m_IconPracticeOpen.SpriteName = "cdata_041";
			}
			else
			{
				m_IconPracticeOpen.SpriteName = "cdata_040";
			}
			if (bHover)
			{
				// Only pointer hover moves the controller's current selection; key select just
				// swaps the sprite.
				m_CtrlCharacter.SetCurrent(go);
			}
		}

		private void IconPracticeOpenOnKeySelect(UnityEngine.GameObject go, bool bHover)
		{
			if (bHover)
			{
				m_IconPracticeOpen.SpriteName = "cdata_041";
			}
			else
			{
				m_IconPracticeOpen.SpriteName = "cdata_040";
			}
		}

		private void IconPracticeOpenOnClick(UnityEngine.GameObject go)
		{
			// Resets the sprite to its non-hover state before the popup opens.
			SetIconPracticeOpen("cdata_040");
			UIDLCCharacterPatch.UIDLCCharacterDecorator.UpdateNowCounterAbilityTwoForm();
		}
	}
}
