/*
 * Talent effect codes for joining battle and for before and after protecting.
 */
namespace Z_XiakePre_Pllugin.Common
{
    internal enum TalentEffectEx
    {
        JoinBattle = 501,// 战斗开始就触发
        BeforeProtect = 502,
        AfterProtect = 503,
    }
}
