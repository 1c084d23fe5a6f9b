/*
 * Runs after the game's heal step and scales the healed amount by the healer's Treatment bonus
 * from its ability and its tile. For example, a 20% ability bonus plus 10% from the tile gives
 * 1.3, so 100 becomes 130, truncated toward zero by the int cast.
 */
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// 治疗效果提升
    /// </summary>
    [HarmonyPatch(typeof(AttackInstance), "ProcessHeal")]
    class AttackInstance_ProcessHeal_Patch
    {
        static void Postfix(AttackInstance __instance, UnitTB unit)
        {
            UnitTB healer = __instance.srcUnit;
            int distance = GridManager.Distance(healer.occupiedTile, __instance.targetUnit.occupiedTile);
            float healRate = healer.GetEffectPartValuePercent(_EffectPartTypeEx.Treatment.GetValue(), __instance.unitAbility, distance);
            healRate += healer.occupiedTile.GetEffectPartValuePercent(_EffectPartTypeEx.Treatment.GetValue(), healer);
            healRate *= 0.01f;
            healRate += 1f;
            __instance.damageDone = (int)(__instance.damageDone * healRate);
        }
    }
}
