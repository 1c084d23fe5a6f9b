/*
 * Keys for per-unit battle counters. Values from 0 are one block; the block from 1000 mirrors it
 * per turn and ends at TurnNumberEnd; RecordNumberOfHpReduced sits apart at 5000.
 */
namespace Z_XiakePre_Pllugin.Common
{
    public enum BattleActions
    {
        NumberOfAttack,// 轮发动攻击
        NumberOfDefend, // 轮成功防御
        NumberOfCounter,// 轮成功反击
        NumberOfDodge,//轮成功闪避
        NumberOfCritical, // 轮成功暴击
        NumberOfSpCost, // 当轮灵气消耗
        NumberOfMove,//轮移动距离
        NumberOfHpReduced,//轮生命扣除
        NumberOfNormalAttack,//轮发动普通攻击

        TurnNumberOfAttack=1000,
        TurnNumberOfDefend,
        TurnNumberOfCounter,
        TurnNumberOfDodge,//闪避
        TurnNumberOfCritical,
        TurnNumberOfSpCost,
        TurnNumberOfMove,
        TurnNumberOfHpReduced,
        TurnNumberOfNormalAttack,
        TurnNumberEnd,

        RecordNumberOfHpReduced = 5000,
    }
}
