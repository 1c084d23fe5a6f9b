/*
 * After the combat menu resets its shop and info entries, shows the treasury and trade controls,
 * read from private fields, and repositions the option grid so its layout includes them.
 */
using HarmonyLib;
using Heluo.Wulin.UI;

namespace Z_XiakePre_Pllugin.UI
{
	internal class WgCombatMenuPatch
	{
		[HarmonyPatch(typeof(WgCombatMenu), "ResetShopAndInfo")]
		class WgCombatMenuPatch_ResetShopAndInfo_Patch
		{
			static void Postfix(WgCombatMenu __instance)
			{
				HarmonyLib.Traverse traverse = HarmonyLib.Traverse.Create(__instance);
				traverse.Field("m_Treasury").GetValue<Heluo.Wulin.Control>().GameObject.SetActive(true);
				traverse.Field("m_Trade").GetValue<Heluo.Wulin.Control>().GameObject.SetActive(true);
				traverse.Field("m_OptionGroup").GetValue<Heluo.Wulin.Control>().GetComponent<UIGrid>().Reposition();
			}
		}
	}
}
