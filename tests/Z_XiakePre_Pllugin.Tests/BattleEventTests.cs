using System.Linq;
using Heluo.Wulin;
using UnityEngine;
using Xunit;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.Tests
{
    public class BattleEventTests
    {
        /// <summary>A condition in the battle's condition table.</summary>
        private static ConditionNode Condition(int id, params EffectPart[] parts)
        {
            Game.g_BattleControl.m_battleAbility.m_ConditionList.RemoveAll(c => c.m_iConditionID == id);
            var condition = new ConditionNode { m_iConditionID = id, m_strName = "condition" + id, m_iCondType = _ConditionType.LongTurnBuff, m_effectPartList = parts.ToList() };
            Game.g_BattleControl.m_battleAbility.m_ConditionList.Add(condition);
            return condition;
        }

        /// <summary>An effect part that, on the event, applies a condition to the unit itself.</summary>
        private static EffectPart OnEvent(_EffectPartType type, int conditionId) =>
            new EffectPart { m_effectPartType = type, m_effectAccumulateType = _EffectAccumulateType.CurrentAndLimit, m_iValue1 = conditionId };

        private static bool Has(UnitTB unit, int conditionId) => unit.unitConditionList.Any(c => c.m_iConditionID == conditionId);

        /// <summary>A started battle of two units, each carrying the condition.</summary>
        private static (UnitTB, UnitTB) Battle(ConditionNode condition)
        {
            BattleWorld.New();
            BattleWorld.Ability(501, 10);
            var ours = BattleWorld.Unit(910001, 0, 1, 501);
            var theirs = BattleWorld.Unit(910002, 1, 2, 501);
            ours.unitConditionList.Add(condition.Clone());
            theirs.unitConditionList.Add(condition.Clone());
            EngineLoop.RunFrames(1);
            return (ours, theirs);
        }

        [Fact]
        public void RoundsTurnsAndBattleEndRaiseTheirTriggers()
        {
            for (int id = 9101; id <= 9105; id++) Condition(id);
            var (ours, theirs) = Battle(Condition(9100,
                OnEvent(_EffectPartType.WhenStartBattle, 9101), OnEvent(_EffectPartType.RoundStart, 9102),
                OnEvent(_EffectPartType.RoundEndAfter, 9103), OnEvent(_EffectPartType.TurnEnd, 9104),
                OnEvent(_EffectPartType.BattleEnd, 9105)));

            GameControlTB.roundCounter = 0;
            GameControlTB.OnNewRound();
            Assert.True(Has(ours, 9101) && Has(theirs, 9101) && Has(ours, 9102));
            Assert.False(Has(ours, 9103));

            GameControlTB.OnNewRound();
            Assert.True(Has(ours, 9103) && Has(theirs, 9103));

            GameControlTB.turnID = 0;
            GameControlTB.MoveToNextTurn();
            Assert.True(Has(ours, 9104));
            Assert.False(Has(theirs, 9104));

            GameControlTB.BattleEnded(0);
            Assert.True(Has(ours, 9105) && Has(theirs, 9105));
        }
    }
}
