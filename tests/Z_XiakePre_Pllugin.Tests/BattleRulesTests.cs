using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;
using Xunit;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.Tests
{
    /// <summary>The AI turn, the conditions' life cycle, effect totals and direct effects.</summary>
    public class BattleRulesTests
    {
        private static readonly _EffectPartType HpAgainstSp = _EffectPartTypeEx.CompaeHpPer_SpPer.GetValue();

        /// <summary>A condition in the battle's condition table.</summary>
        private static ConditionNode Condition(int id, _ConditionType type, params EffectPart[] parts)
        {
            var table = Game.g_BattleControl.m_battleAbility.m_ConditionList;
            table.RemoveAll(c => c.m_iConditionID == id);
            var node = new ConditionNode { m_iConditionID = id, m_strName = "condition" + id, m_iCondType = type };
            node.m_effectPartList.AddRange(parts);
            table.Add(node);
            return node;
        }

        /// <summary>An effect part as the table holds it, its value already summed.</summary>
        private static EffectPart Part(_EffectPartType type, _EffectAccumulateType accumulate, int value1, int value2 = 0, int limit = 0, bool percent = false)
        {
            return new EffectPart { m_effectPartType = type, m_effectAccumulateType = accumulate, m_iValue1 = value1, m_iValue2 = value2, m_iValueLimit = limit, m_bPercent = percent, m_iValueSum = value1 };
        }

        /// <summary>A unit with one ability, started (its first frame run).</summary>
        private static UnitTB Started(int npcId, int factionID, int tileIndex)
        {
            BattleWorld.Ability(7001, 40);
            var unit = BattleWorld.Unit(npcId, factionID, tileIndex, 7001);
            EngineLoop.RunFrames(1);
            return unit;
        }

        private static void Call(UnitTB unit, string method, params object[] args)
        {
            Traverse.Create(unit).Method(method, args).GetValue();
        }

        private static ConditionNode Find(UnitTB unit, int id) => unit.unitConditionList.SingleOrDefault(c => c.m_iConditionID == id);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AiUnitStepsUpAndAttacksThePlayer(bool useThread)
        {
            BattleWorld.New();
            new GameObject("AI").AddComponent<AIManager>();
            UINGUI.Ensure();
            BattleWorld.Ability(7001, 40).targetArea = _TargetArea.Line;
            BattleWorld.Unit(7101, 0, 5, 7001);
            var enemy = BattleWorld.Unit(7102, 1, 3, 7001);
            enemy.animationTB.meleeAttackAniBody = enemy.gameObject;
            EngineLoop.RunFrames(1);
            enemy.OnNextTurn();
            var faction = UnitControl.GetFaction(1);
            faction.unitYetToMove.Add(0);
            AIManager_AIRoutine_Patch.IsUseThread = useThread;
            try
            {
                AIManager.AIRoutine(1);
                for (int i = 0; i < 600 && !faction.allUnitMoved; i++)
                {
                    EngineLoop.RunFrames(1);
                }
            }
            finally
            {
                AIManager_AIRoutine_Patch.IsUseThread = true;
            }
            Assert.True(faction.allUnitMoved);
            Assert.Same(BattleWorld.Tiles[4], enemy.occupiedTile);
            Assert.True(enemy.attacked);
            Assert.Contains(BattleWorld.Tiles[5], enemy.lastAttackTileList);
        }

        [Fact]
        public void BattleStartTalentAppliesAStackingConditionThatStacksToItsCap()
        {
            BattleWorld.New();
            var stack = Condition(7201, _ConditionType.StackStateBuff, Part(_EffectPartType.DEFENSE, _EffectAccumulateType.Integer, 1));
            stack.m_iRemoveByAttack = 2;
            stack.m_iRemoveOnHit = 3;
            Game.TalentNewData.GetTalentList().RemoveAll(t => t.m_iTalentID == 7401);
            var talent = new TalentNewDataNode { m_iTalentID = 7401 };
            talent.m_cEffetPartList.Add(new TalentResultPart { m_TalentEffect = (TalentEffect)TalentEffectEx.JoinBattle, iValue = 7201 });
            Game.TalentNewData.GetTalentList().Add(talent);
            GameWorld.AddNpc(7202, new int[0], new int[0], new[] { 7401 });

            var unit = Started(7202, 0, 2);
            Assert.Equal(2, Find(unit, 7201).m_iRemoveByAttack);

            var again = stack.Clone();
            again.m_strName = "source-condition7201";
            unit.ApplyCondition(again);
            var held = Find(unit, 7201);
            Assert.Equal(3, held.m_iRemoveByAttack);
            Assert.Equal("condition7201", held.m_strName);

            var hidden = Condition(7203, _ConditionType.LongTurnBuff);
            hidden.m_iMinTurn = -1;
            unit.ApplyConditionID(7203);
            Assert.DoesNotContain(unit.GetAllCondition(), c => c.m_iConditionID == 7203);
            Assert.Contains(unit.GetAllCondition(), c => c.m_iConditionID == 7201);
        }

        [Fact]
        public void ConditionsExpireByAttacksAndByHitsButStatesAndStacksStay()
        {
            BattleWorld.New();
            var unit = Started(7211, 0, 2);
            Condition(7212, _ConditionType.LongTurnBuff).m_iRemoveByAttack = 1;
            Condition(7213, _ConditionType.LongTurnBuff).m_iRemoveByAttack = 1;
            Condition(7214, _ConditionType.LongTurnDeBuff).m_iRemoveOnHit = 2;
            var state = Condition(7215, _ConditionType.StateBuff);
            state.m_iRemoveByAttack = 1;
            state.m_iRemoveOnHit = 1;
            var stack = Condition(7216, _ConditionType.StackStateDeBuff);
            stack.m_iRemoveByAttack = 1;
            stack.m_iRemoveOnHit = 4;
            foreach (int id in new[] { 7212, 7213, 7214, 7215, 7216 })
            {
                unit.ApplyConditionID(id);
            }

            Call(unit, "RemoveConditionByAttack");
            Assert.Equal(new[] { 7214, 7215, 7216 }, unit.unitConditionList.Select(c => c.m_iConditionID));
            Assert.Equal(1, Find(unit, 7216).m_iRemoveByAttack);

            Call(unit, "RemoveConditionOnHit");
            Assert.Equal(1, Find(unit, 7214).m_iRemoveOnHit);
            Call(unit, "RemoveConditionOnHit");
            Assert.Equal(new[] { 7215, 7216 }, unit.unitConditionList.Select(c => c.m_iConditionID));
            Assert.Equal(4, Find(unit, 7216).m_iRemoveOnHit);
        }

        [Fact]
        public void HpAgainstSpComparisonSwapsItsTwoConditions()
        {
            BattleWorld.New();
            var unit = Started(7221, 0, 2);
            Condition(7222, _ConditionType.LongTurnBuff);
            Condition(7223, _ConditionType.LongTurnBuff);
            Condition(7224, _ConditionType.Passive, Part(HpAgainstSp, _EffectAccumulateType.CompaeHpPer_SpPer, 7222, 7223));
            unit.ApplyConditionID(7224);
            var ability = unit.unitAbilityList[0];

            unit.HP = unit.fullHP / 5;
            unit.AbilityActivated(ability, false);
            Assert.NotNull(Find(unit, 7222));
            Assert.Null(Find(unit, 7223));

            unit.HP = unit.fullHP;
            unit.SP = unit.fullSP / 2;
            unit.AbilityActivated(ability, false);
            Assert.Null(Find(unit, 7222));
            Assert.NotNull(Find(unit, 7223));
        }

        [Fact]
        public void InnerArtGainsTableBuffsAndTriggersItsConditionsAtItsLevel()
        {
            BattleWorld.New();
            Condition(3001, _ConditionType.LongTurnBuff);
            Condition(3002, _ConditionType.LongTurnBuff);
            Condition(7231, _ConditionType.LongTurnBuff);
            var character = GameWorld.AddNpc(7232, new int[0], new[] { 1001 }, new int[0]);
            character.NeigongList[0].iLevel = 6;
            var unit = Started(7232, 0, 2);
            unit.unitNeigong = Game.NeigongData.m_Rows[1001];
            unit.iNeigongLv = 6;
            unit.InitNeigong();
            Assert.Equal(new[] { 3001, 3002 }, unit.unitNeigongConditionList.Select(c => c.m_iConditionID));

            unit.unitNeigongConditionList.Clear();
            unit.unitNeigongConditionList.Add(Condition(7233, _ConditionType.LongTurnBuff,
                Part(_EffectPartType.AddHpAndSp, _EffectAccumulateTypeEx.Combine.GetValue(), 0),
                Part(_EffectPartType.AddHpAndSp, _EffectAccumulateType.TotalHPPer, 10),
                Part(_EffectPartType.AddHpAndSp, _EffectAccumulateType.TotalHPPer, 4)));
            unit.HP = 100;
            Call(unit, "CalculateNeigong");
            Assert.Equal(100 + 50 + 20, unit.HP);

            var countdown = Condition(7234, _ConditionType.LongTurnBuff, Part(_EffectPartTypeEx.Condition.GetValue(), _EffectAccumulateType.Integer, 3, 0, 12));
            Traverse.Create(unit).Method("CalculateUnitCondition", countdown).GetValue<bool>();
            Assert.Equal(2, countdown.m_effectPartList[0].m_iValue1);
        }

        [Fact]
        public void EffectTotalsAddInnerArtAndConditionsByType()
        {
            BattleWorld.New();
            var unit = Started(7241, 0, 2);
            unit.unitNeigong = new NeigongNewDataNode { m_iNeigongID = 7242, m_strNeigongName = "neigong7242" };
            unit.iNeigongLv = 5;
            unit.unitNeigongConditionList.Add(Condition(7243, _ConditionType.Passive, Part(_EffectPartType.DEFENSE, _EffectAccumulateType.Integer, 20)));
            Condition(7244, _ConditionType.Normal,
                Part(_EffectPartType.DEFENSE, _EffectAccumulateType.Integer, 30),
                Part(_EffectPartType.DEFENSE, _EffectAccumulateType.Integer, 15, percent: true),
                Part(_EffectPartType.DEFENSE, _EffectAccumulateType.TotalHPPer, 10),
                Part(_EffectPartType.DEFENSE, _EffectAccumulateType.AurasBuff, 1000));
            Condition(7245, _ConditionType.Absolute, Part(_EffectPartType.DEFENSE, _EffectAccumulateType.Integer, 7));
            Condition(7246, _ConditionType.Remove, Part(_EffectPartType.DEFENSE, _EffectAccumulateType.Integer, 100));
            foreach (int id in new[] { 7244, 7245, 7246 })
            {
                unit.ApplyConditionID(id);
            }

            Assert.Equal(20 * 5 / 10 + 30 + 50 - 7, unit.GetEffectPartValue(_EffectPartType.DEFENSE));
            Assert.Equal(15, unit.GetEffectPartValuePercent(_EffectPartType.DEFENSE));
        }
    }
}
