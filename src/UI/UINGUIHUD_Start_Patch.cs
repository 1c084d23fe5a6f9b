/*
 * Once the HUD has started, gives the battle message label a collider that resizes with the label,
 * and passes drags on the label to the message text list.
 */
using HarmonyLib;
using UnityEngine;

namespace Z_XiakePre_Pllugin.UI
{

    [HarmonyPatch(typeof(UINGUIHUD), "Start")]
    class UINGUIHUD_Start_Patch
    {
        static void Postfix(UINGUIHUD __instance)
        {
			// 可拖拽对话框的add collider
			var textList = __instance.battleMessageObj.GetComponent<UITextList>();
			var label = textList.textLabel;
			label.gameObject.AddComponent<BoxCollider>();
			label.autoResizeBoxCollider = true;
			UIEventListener.Get(label.gameObject).onDrag += delegate (GameObject go, Vector2 delta)
			{
				textList.OnDrag(delta);
			};
		}

	}
}
