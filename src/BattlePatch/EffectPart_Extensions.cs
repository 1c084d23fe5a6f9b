/*
 * Reports whether an effect part is an aura: true for InvokedAuras, AbsoluteAurasFriend or
 * AbsoluteAuras accumulation, and false for any other kind.
 */
namespace Z_XiakePre_Pllugin.BattlePatch
{
    public static class EffectPart_Extensions
    {
        public static bool IsAurasEffectPart(this EffectPart effectPart)
        {
            return effectPart.m_effectAccumulateType == _EffectAccumulateType.InvokedAuras || effectPart.m_effectAccumulateType == _EffectAccumulateType.AbsoluteAurasFriend || effectPart.m_effectAccumulateType == _EffectAccumulateType.AbsoluteAuras;
        }
    }
}
