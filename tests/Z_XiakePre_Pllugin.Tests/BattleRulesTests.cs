/*
 * Tests the battle rules of the game's units by building a small battle world, running engine
 * frames and reading back unit state. Each test starts from BattleWorld.New and registers its own
 * conditions, abilities and characters by id, so ids are unique per test. Private unit methods are
 * reached through Harmony's Traverse, and shared statics such as the AI threading flag, the
 * SP-reduction statistic, the current attack and a data-table row are put back afterwards.
 * Expected values are written as the arithmetic they come from. The started units appear to have
 * 500 full HP and 100 full SP.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;
using Xunit;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Config;

namespace Z_XiakePre_Pllugin.Tests
{
    /// <summary>The AI turn, the conditions' life cycle, effect totals and direct effects.</summary>
    public class BattleRulesTests
    {
        /// <summary>
        /// The part type for the HP-percent-against-SP-percent comparison, read once through the
        /// extension's GetValue.
        /// </summary>
        private static readonly _EffectPartType HpAgainstSp = _EffectPartTypeEx.CompaeHpPer_SpPer.GetValue();

        /// <summary>
        /// Registers the condition under its id and returns it, so later edits to the returned node
        /// affect what ApplyConditionID picks up.
        /// </summary>
        private static ConditionNode Condition(int id, _ConditionType type, params EffectPart[] parts) => BattleWorld.Condition(id, type, parts);

        /// <summary>An effect part as the table holds it, its value already summed.</summary>
        private static EffectPart Part(_EffectPartType type, _EffectAccumulateType accumulate, int value1, int value2 = 0, int limit = 0, bool percent = false)
        {
            // m_iValueSum starts equal to value1, so reading code sees a part whose sum has
            // already been taken.
            return new EffectPart { m_effectPartType = type, m_effectAccumulateType = accumulate, m_iValue1 = value1, m_iValue2 = value2, m_iValueLimit = limit, m_bPercent = percent, m_iValueSum = value1 };
        }

        /// <summary>A unit with one ability, started (its first frame run).</summary>
        private static UnitTB Started(int npcId, int factionID, int tileIndex)
        {
            // Ability 7001 is re-registered on every call, and each started unit gets it as its
            // only ability.
            BattleWorld.Ability(7001, 40);
            var unit = BattleWorld.Unit(npcId, factionID, tileIndex, 7001);
            // One frame runs the unit's start-up, after which its conditions, abilities and full
            // HP/SP are set.
            EngineLoop.RunFrames(1);
            return unit;
        }

        private static void Call(UnitTB unit, string method, params object[] args)
        {
            // Traverse calls the method by name through reflection, so private members can be
            // reached; the result is read and then dropped.
            Traverse.Create(unit).Method(method, args).GetValue();
        }

        /// <summary>
        /// SingleOrDefault gives null when the id is absent and throws if the unit holds the id
        /// twice, so a duplicated condition fails the test.
        /// </summary>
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
            // Gives the enemy's melee animation a non-null body object before it attacks.
            enemy.animationTB.meleeAttackAniBody = enemy.gameObject;
            EngineLoop.RunFrames(1);
            enemy.OnNextTurn();
            var faction = UnitControl.GetFaction(1);
            // Marks the faction's unit at index 0, the enemy, as still to move this turn.
            faction.unitYetToMove.Add(0);
            // The flag is static, so the finally block sets it back to true whatever the case ran.
            AIManager_AIRoutine_Patch.IsUseThread = useThread;
            try
            {
                AIManager.AIRoutine(1);
                // The planner's workers run in real time while frames are run at once, so the turn is
                // given real seconds rather than a count of frames.
                var clock = System.Diagnostics.Stopwatch.StartNew();
                // The 30-second limit keeps a stalled turn from hanging the run; the assert that
                // follows then fails instead.
                while (!faction.allUnitMoved && clock.Elapsed.TotalSeconds < 30)
                {
                    EngineLoop.RunFrames(1);
                }
            }
            finally
            {
                AIManager_AIRoutine_Patch.IsUseThread = true;
            }
            Assert.True(faction.allUnitMoved);
            // The enemy starts on tile 3 and the player is on tile 5, so a one-step move to tile 4
            // puts it next to its target.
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
            // The talent table is shared, so any talent 7401 left over from an earlier run is
            // removed before it is added again.
            Game.TalentNewData.GetTalentList().RemoveAll(t => t.m_iTalentID == 7401);
            var talent = new TalentNewDataNode { m_iTalentID = 7401 };
            talent.m_cEffetPartList.Add(new TalentResultPart { m_TalentEffect = (TalentEffect)TalentEffectEx.JoinBattle, iValue = 7201 });
            Game.TalentNewData.GetTalentList().Add(talent);
            GameWorld.AddNpc(7202, new int[0], new int[0], new[] { 7401 });

            var unit = Started(7202, 0, 2);
            // The talent applies 7201 once at battle start, carrying the condition's own count of
            // 2.
            Assert.Equal(2, Find(unit, 7201).m_iRemoveByAttack);

            var again = stack.Clone();
            again.m_strName = "source-condition7201";
            unit.ApplyCondition(again);
            var held = Find(unit, 7201);
            // Applying the same stacking condition again adds one to the held count, 2 to 3, which
            // stays under the cap of 3 in m_iRemoveOnHit.
            Assert.Equal(3, held.m_iRemoveByAttack);
            // The held node keeps its own name, not the name of the copy that was applied.
            Assert.Equal("condition7201", held.m_strName);

            var hidden = Condition(7203, _ConditionType.LongTurnBuff);
            // A minimum turn of -1 is expected to keep the condition out of GetAllCondition, while
            // 7201 stays listed.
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
            // One attack drops the two long buffs whose count is 1, keeps the hit-counted debuff,
            // and leaves the state and the stack in place with the stack's count unchanged at 1.
            Assert.Equal(new[] { 7214, 7215, 7216 }, unit.unitConditionList.Select(c => c.m_iConditionID));
            Assert.Equal(1, Find(unit, 7216).m_iRemoveByAttack);

            Call(unit, "RemoveConditionOnHit");
            // The first hit lowers 7214 from 2 to 1; the second removes it, while the state buff
            // and the stack, with count 4, stay.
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

            // HP at 20% against full SP chooses the first id, 7222; with full HP and SP at 50% the
            // comparison turns and 7223 replaces it.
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
        public void RoutineOverrideRowAddsRangeDamageAndConditionAndKeepsTheRest()
        {
            BattleWorld.New();
            BattleWorld.Ability(1001, 40, range: 1, cost: 10);
            var unit = BattleWorld.Unit(7235, 1, 2, 1001);
            EngineLoop.RunFrames(1);
            var ability = unit.unitAbilityList[0];
            // Range, damage and cost after start-up are the values expected once routine row
            // 100101 is applied, while name and effect type stay those of the base ability.
            Assert.Equal(("ability1001", 3, 190, 30), (ability.name, ability.range, ability.damageMin, ability.cost));
            Assert.Equal(_EffectType.Attack, ability.effectType);
            Assert.Contains(3001, ability.chainedAbilityIDList);

            // A row that removes every visual skill id leaves the ability with none.
            BattleWorld.Ability(1001, 40).skillIDList.Add(1001);
            var row = Z_XiaPre_Plugin.DataManager.Get<DLC_RoutineNewDataExtension>(100101);
            row.m_RemoveSkillEffectIDList = new List<int> { 1001 };
            try
            {
                unit.UpdateAbility();
            }
            finally
            {
                // The row belongs to the shared data manager, so its removal list is cleared again
                // even if UpdateAbility throws.
                row.m_RemoveSkillEffectIDList = null;
            }
            Assert.Equal(0, unit.unitAbilityList[0].skillID);
        }

        [Fact]
        public void InnerArtGainsTableBuffsAndTriggersItsConditionsAtItsLevel()
        {
            BattleWorld.New();
            Condition(3001, _ConditionType.LongTurnBuff);
            Condition(3002, _ConditionType.LongTurnBuff);
            Condition(7231, _ConditionType.LongTurnBuff);
            var character = GameWorld.AddNpc(7232, new int[0], new[] { 1001 }, new int[0]);
            // The character's record and the unit both carry level 6, and InitNeigong is expected
            // to pick conditions 3001 and 3002 for that level.
            character.NeigongList[0].iLevel = 6;
            var unit = Started(7232, 0, 2);
            unit.unitNeigong = Game.NeigongData.m_Rows[1001];
            unit.iNeigongLv = 6;
            unit.InitNeigong();
            Assert.Equal(new[] { 3001, 3002 }, unit.unitNeigongConditionList.Select(c => c.m_iConditionID));
            Assert.Equal("neigong1001", unit.unitNeigong.m_strNeigongName);

            // The conditions are replaced so CalculateNeigong works only on 7233.
            unit.unitNeigongConditionList.Clear();
            unit.unitNeigongConditionList.Add(Condition(7233, _ConditionType.LongTurnBuff,
                Part(_EffectPartType.AddHpAndSp, _EffectAccumulateTypeEx.Combine.GetValue(), 0),
                Part(_EffectPartType.AddHpAndSp, _EffectAccumulateType.TotalHPPer, 10),
                Part(_EffectPartType.AddHpAndSp, _EffectAccumulateType.TotalHPPer, 4)));
            unit.HP = 100;
            Call(unit, "CalculateNeigong");
            // The two TotalHPPer parts give 10% and 4% of 500 full HP, 50 and 20, added to the
            // starting 100.
            Assert.Equal(100 + 50 + 20, unit.HP);

            var countdown = Condition(7234, _ConditionType.LongTurnBuff, Part(_EffectPartTypeEx.Condition.GetValue(), _EffectAccumulateType.Integer, 3, 0, 12));
            // The condition part counts down by one per call, 3 to 2; the limit of 12 does not
            // change the result.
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

            // The inner-art part is scaled by level, 20 * 5 / 10 = 10; the Integer part adds 30;
            // TotalHPPer 10 adds 10% of 500 = 50; the Absolute condition takes 7 off. The
            // AurasBuff part and the Remove condition add nothing, and the percent part goes only
            // to the percent total.
            Assert.Equal(20 * 5 / 10 + 30 + 50 - 7, unit.GetEffectPartValue(_EffectPartType.DEFENSE));
            Assert.Equal(15, unit.GetEffectPartValuePercent(_EffectPartType.DEFENSE));
        }

        [Fact]
        public void CustomAccumulateTypesWorkTheirValuesOutFromTheBattle()
        {
            BattleWorld.New();
            var unit = Started(7251, 0, 2);
            // A friend on tile 3 and an enemy on tile 1 give the around-friend and battle-wide
            // parts something to count.
            BattleWorld.Unit(7252, 0, 3, 7001);
            BattleWorld.Unit(7253, 1, 1, 7001);
            unit.HP = 300;
            unit.SP = 10;
            var stack = Condition(7254, _ConditionType.StackStateBuff);
            stack.m_iRemoveByAttack = 5;
            stack.m_iRemoveOnHit = 9;
            // The SP-reduction statistic is global battle state and is read by the
            // CurrentStatisticsSpReduce part.
            BattleGlobalVariable.Instance.SpReduceStatistics = 80;
            Condition(7255, _ConditionType.Normal,
                Part(_EffectPartType.DEFENSE, _EffectAccumulateType.HPReduction_AddSp, 20, 5),
                Part(_EffectPartType.DamageModify, _EffectAccumulateType.SPReduction_AddHp, 10, 10, 50),
                Part(_EffectPartType.DistanceAvoid, _EffectAccumulateType.TargetConditionCount, 10, 2, 7254),
                Part(_EffectPartType.Blind, _EffectAccumulateType.TargetConditionCount, 99, 0, 7299),
                Part(_EffectPartType.CounterSoulRate, _EffectAccumulateType.CompaeHpPer_SpPer, 4, 8),
                Part(_EffectPartType.Critical, _EffectAccumulateType.AroundFriend, 6, 1),
                Part(_EffectPartType.ForceFailHit, _EffectAccumulateTypeEx.CurrentStatisticsSpReduce.GetValue(), 25),
                Part(_EffectPartType.ForceSuccessHit, _EffectAccumulateTypeEx.DefBlade.GetValue(), 10, 3));
            // Sets the unit's martial defence at property index 42 to 35, the value the DefBlade
            // part scales.
            unit.characterData._MartialDef.Set((CharacterData.PropertyType)42, 35);
            unit.ApplyConditionID(7254);
            unit.ApplyConditionID(7255);

            // HP 300 of 500 is 40% lost; 20 is the step and 5 the gain per step, so 40 / 20 * 5 =
            // 10.
            Assert.Equal(40 / 20 * 5, unit.GetEffectPartValue(_EffectPartType.DEFENSE));
            // SP 10 of 100 is 90% lost, giving 90 / 10 * 10 = 90, which the limit of 50 cuts down.
            Assert.Equal(50, unit.GetEffectPartValue(_EffectPartType.DamageModify));
            // The stack 7254 holds a count of 5; taking away value2 2 leaves 3, times 10 gives 30.
            Assert.Equal((5 - 2) * 10, unit.GetEffectPartValue(_EffectPartType.DistanceAvoid));
            // Condition 7299 is never registered or applied, yet the part still gives its full 99.
            Assert.Equal(99, unit.GetEffectPartValue(_EffectPartType.Blind));
            // HP at 60% is above SP at 10%, so value1 4 is used; with HP at 1%, at the end, value2
            // 8 is used.
            Assert.Equal(4, unit.GetEffectPartValue(_EffectPartType.CounterSoulRate));
            Assert.Equal(6, unit.GetEffectPartValue(_EffectPartType.Critical));
            // 25% of the statistic 80 is 20.
            Assert.Equal(20, unit.GetEffectPartValue(_EffectPartType.ForceFailHit));
            // Integer division gives 35 / 10 = 3, times 3 gives 9.
            Assert.Equal(35 / 10 * 3, unit.GetEffectPartValue(_EffectPartType.ForceSuccessHit));
            unit.HP = 5;
            Assert.Equal(8, unit.GetEffectPartValue(_EffectPartType.CounterSoulRate));
        }

        [Fact]
        public void AbsoluteBuffsComeFromConditionsAbilitiesAndAurasOnFriendsOrEnemies()
        {
            BattleWorld.New();
            var unit = Started(7261, 0, 2);
            Condition(7262, _ConditionType.Normal, Part(_EffectPartType.Blind, _EffectAccumulateType.Absolute, 0));
            Condition(7263, _ConditionType.LongTurnDeBuff, Part(_EffectPartType.ForceFailHit, _EffectAccumulateType.Absolute, 0));
            Condition(7264, _ConditionType.Global, Part(_EffectPartType.ForceSuccessHit, _EffectAccumulateType.Absolute, 0));
            unit.ApplyConditionID(7262);
            unit.ApplyConditionID(7263);
            var ability = unit.unitAbilityList[0];
            ability.chainedAbilityIDList.Add(7264);
            Assert.True(unit.GetEffectPartAbsoluteBuff(_EffectPartType.Blind));
            // An Absolute part on a long debuff does not count as an absolute buff, unlike the one
            // on the Normal condition.
            Assert.False(unit.GetEffectPartAbsoluteBuff(_EffectPartType.ForceFailHit));
            // The Global condition reaches the total only through the ability's chained ids, so
            // without the ability the answer is false.
            Assert.True(unit.GetEffectPartAbsoluteBuff(_EffectPartType.ForceSuccessHit, ability));
            Assert.False(unit.GetEffectPartAbsoluteBuff(_EffectPartType.ForceSuccessHit));

            Condition(7265, _ConditionType.LongTurnBuff,
                Part(_EffectPartType.DenyCounterAssist, _EffectAccumulateType.AurasAbsoluteBuff, 0, 0, 2),
                Part(_EffectPartType.ForceFailCritical, _EffectAccumulateType.AurasAbsolute, 0, 0, 1),
                Part(_EffectPartType.ForceSuccessCritical, _EffectAccumulateType.AurasAbsoluteBuff, 5, 0, 2),
                Part((_EffectPartType)26, _EffectAccumulateType.AurasAbsoluteBuff, 50, 0, 2));
            unit.ApplyConditionID(7265);
            // The limit of 2 must match the first argument and the second must be 0; either one
            // different gives false.
            Assert.True(unit.GetEffectPartAurasAbsoluteBuff(_EffectPartType.DenyCounterAssist, 2, 0));
            Assert.False(unit.GetEffectPartAurasAbsoluteBuff(_EffectPartType.DenyCounterAssist, 2, 1));
            Assert.False(unit.GetEffectPartAurasAbsoluteBuff(_EffectPartType.DenyCounterAssist, 3, 0));
            Assert.True(unit.GetEffectPartAurasAbsoluteBuff(_EffectPartType.ForceFailCritical, 1, 1));
            Assert.False(unit.GetEffectPartAurasAbsoluteBuff(_EffectPartType.ForceFailCritical, 2, 1));
            // This part has value 5 and limit 2, and does not match the arguments 1 and 0.
            Assert.False(unit.GetEffectPartAurasAbsoluteBuff(_EffectPartType.ForceSuccessCritical, 1, 0));
            unit.HP = unit.fullHP * 6 / 10;
            // Value 50 acts as an HP threshold here: 60% of full HP passes and 50% does not.
            Assert.True(unit.GetEffectPartAurasAbsoluteBuff((_EffectPartType)26, 1, 0));
            unit.HP = unit.fullHP / 2;
            Assert.False(unit.GetEffectPartAurasAbsoluteBuff((_EffectPartType)26, 1, 0));

            // A debuff part with value 0 passes and one with value 3 does not, unless its type is
            // the BuPo extension; a part whose accumulate type is AurasAbsoluteBuff never counts
            // as a debuff.
            Assert.True(unit.CheckAurasAbsoluteDebuff(Part(_EffectPartType.Blind, _EffectAccumulateType.AurasAbsoluteDebuff, 0)));
            Assert.False(unit.CheckAurasAbsoluteDebuff(Part(_EffectPartType.Blind, _EffectAccumulateType.AurasAbsoluteDebuff, 3)));
            Assert.True(unit.CheckAurasAbsoluteDebuff(Part(_EffectPartTypeEx.BuPo.GetValue(), _EffectAccumulateType.AurasAbsoluteDebuff, 3)));
            Assert.False(unit.CheckAurasAbsoluteDebuff(Part(_EffectPartType.Blind, _EffectAccumulateType.AurasAbsoluteBuff, 0)));
        }

        [Fact]
        public void ConditionInstantValuesCountOnlyGlobalAndInvisibleConditions()
        {
            BattleWorld.New();
            var unit = Started(7271, 0, 2);
            Condition(7272, _ConditionType.Global,
                Part(_EffectPartType.DEFENSE, _EffectAccumulateType.Integer, 12),
                Part(_EffectPartType.DEFENSE, _EffectAccumulateType.TotalHPPer, 2),
                Part(_EffectPartType.DEFENSE, _EffectAccumulateType.Integer, 30, percent: true));
            Condition(7273, _ConditionType.Invisible, Part(_EffectPartType.DEFENSE, _EffectAccumulateType.Integer, 9, percent: true));
            Condition(7274, _ConditionType.StateBuff, Part(_EffectPartType.DEFENSE, _EffectAccumulateType.Integer, 5));
            // None of these conditions is applied; the Integer 12 and 2% of 500 HP (10) are summed
            // straight from the table.
            Assert.Equal(12 + 10, unit.GetConditionInstantValue(_EffectPartType.DEFENSE, 7272));
            Assert.Equal(30, unit.GetConditionInstantValuePercent(_EffectPartType.DEFENSE, 7272));
            // The percent of an Invisible condition comes back negated.
            Assert.Equal(-9, unit.GetConditionInstantValuePercent(_EffectPartType.DEFENSE, 7273));
            // A StateBuff condition is not counted, and an unknown id gives 0.
            Assert.Equal(0, unit.GetConditionInstantValue(_EffectPartType.DEFENSE, 7274));
            Assert.Equal(0, unit.GetConditionInstantValue(_EffectPartType.DEFENSE, 7279));
        }

        [Fact]
        public void BuffConditionFromTheDataHealsRaisesInnerPowerAndResetsStatistics()
        {
            BattleWorld.New();
            var unit = Started(7301, 0, 2);
            Condition(7302, _ConditionType.LongTurnBuff,
                Part(_EffectPartType.AddHpAndSp, _EffectAccumulateType.TotalHPPer, 10),
                Part(_EffectPartType.AddInnerPower, _EffectAccumulateType.TotalSPPer, 20),
                Part(_EffectPartType.BattleActions, _EffectAccumulateType.Integer, 0),
                Part(_EffectPartType.RecordNumberOfHpReduced, _EffectAccumulateType.Integer, 0));
            unit.ApplyConditionID(7302);
            unit.HP = 200;
            unit.SP = 50;
            BattleGlobalVariable.Instance.SpReduceStatistics = 30;
            // Records 80 HP lost so that the RecordNumberOfHpReduced part has a value to reset.
            unit.AddBattleActions(BattleActions.RecordNumberOfHpReduced, 80);

            Call(unit, "CalculateCondition", Find(unit, 7302));
            // As a buff the condition adds 10% of 500 HP, 200 to 250, and 20% of 100 SP, 50 to 70.
            Assert.Equal(250, unit.HP);
            Assert.Equal(70, unit.SP);
            Assert.Equal(0, BattleGlobalVariable.Instance.SpReduceStatistics);
            Assert.Equal(0, unit.GetBattleActions(BattleActions.RecordNumberOfHpReduced));
        }

        [Fact]
        public void DirectEffectsHurtDrainAndBuffTheWeakestFriend()
        {
            BattleWorld.New();
            var unit = Started(7311, 0, 2);
            var friend = BattleWorld.Unit(7312, 0, 3, 7001);
            var enemy = BattleWorld.Unit(7313, 1, 1, 7001);
            EngineLoop.RunFrames(1);
            Call(unit, "CalculateCondition", Condition(7314, _ConditionType.LongTurnDeBuff,
                Part(_EffectPartType.AddHpAndSp, _EffectAccumulateType.TotalHPPer, 10),
                Part(_EffectPartType.AddInnerPower, _EffectAccumulateType.TotalSPPer, 20)));
            // As a debuff the same percentages are taken off: 500 - 50 = 450 HP, 100 - 20 = 80 SP.
            Assert.Equal(450, unit.HP);
            Assert.Equal(80, unit.SP);

            Condition(7315, _ConditionType.LongTurnBuff);
            friend.HP = 460;
            // The unit at 450 HP is below its friend at 460, so the buff goes to the unit; the
            // enemy is of another faction and is not a candidate.
            unit.DirectEffectPart("lowest", Part(_EffectPartTypeEx.AddBuff2LowestHpUnit.GetValue(), _EffectAccumulateType.Integer, 7315), _ConditionType.LongTurnBuff, 10);
            Assert.NotNull(Find(unit, 7315));
            Assert.Null(Find(friend, 7315));

            // Inner power scaled by full SP: the part keeps its value, so twice gains twice as much.
            unit.fullSP = 200;
            // Damage_TargetMaxHp on inner power gives 10% of full SP 200, 20 per call.
            var scaled = Part(_EffectPartType.AddInnerPower, _EffectAccumulateTypeEx.Damage_TargetMaxHp.GetValue(), 10);
            unit.DirectEffectPart("scaled", scaled, _ConditionType.LongTurnBuff, 10);
            unit.DirectEffectPart("scaled", scaled, _ConditionType.LongTurnBuff, 10);
            Assert.Equal(80 + 2 * 20, unit.SP);
            unit.fullSP = 100;
            // Full SP and SP are put back so the drain amounts below are counted from 100 and 80.
            unit.SP = 80;

            var poisoned = Condition(7316, _ConditionType.LongTurnDeBuff);
            poisoned.m_iMaxTurn = 9;
            enemy.unitNeigongConditionList.Add(poisoned);
            // The drain and poison parts read source and target from the current attack, which is
            // cleared in finally because it is shared battle state.
            BattleGlobalVariable.Instance.CurrentAttackInstance = new AttackInstance { srcUnit = unit, targetUnit = enemy };
            try
            {
                enemy.SP = 60;
                // The heal drains 30 HP from the enemy: 450 to 480 for the unit, 500 to 470 for
                // the enemy.
                unit.DirectEffectPart("drain", Part(_EffectPartType.HpHeal, _EffectAccumulateType.Integer, 30), _ConditionType.LongTurnBuff, 10);
                // Drains 15 SP: 80 to 95 for the unit, 60 to 45 for the enemy.
                unit.DirectEffectPart("drain", Part(_EffectPartType.BebleedingInnerPower, _EffectAccumulateType.Integer, 15), _ConditionType.LongTurnBuff, 10);
                // The poison part's value2, 3, becomes the max turn of the copied condition.
                unit.DirectEffectPart("poison", Part(_EffectPartType.Poison, _EffectAccumulateType.Integer, 1, 3), _ConditionType.LongTurnBuff, 10);
            }
            finally
            {
                BattleGlobalVariable.Instance.CurrentAttackInstance = null;
            }
            Assert.Equal(480, unit.HP);
            Assert.Equal(470, enemy.HP);
            Assert.Equal(95, unit.SP);
            Assert.Equal(45, enemy.SP);
            // The poison copies the target's inner-art condition and leaves the target's own as it was.
            Assert.Equal(3, Find(unit, 7316).m_iMaxTurn);
            Assert.Equal(("condition7316", 9), (poisoned.m_strName, poisoned.m_iMaxTurn));

            // With no attack under way there is nobody to drain.
            unit.DirectEffectPart("drain", Part(_EffectPartType.BebleedingInnerPower, _EffectAccumulateType.Integer, 15), _ConditionType.LongTurnBuff, 10);
            Assert.Equal(95, unit.SP);
        }

        [Fact]
        public void DirectEffectsChangeTheUnitItself()
        {
            BattleWorld.New();
            var unit = Started(7321, 0, 2);
            BattleWorld.Unit(7322, 0, 3, 7001);
            EngineLoop.RunFrames(1);
            unit.HP = 100;
            // A 10% raise of full HP gives 550, and HP is set to it from 100; the 30% SP raise
            // under Normal does the same for SP, 100 to 130.
            unit.DirectEffectPart("max", Part(_EffectPartType.AddMaxHp, _EffectAccumulateType.Integer, 10, percent: true), _ConditionType.LongTurnBuff, 10);
            unit.DirectEffectPart("max", Part(_EffectPartType.AddMaxSp, _EffectAccumulateType.Normal, 30, percent: true), _ConditionType.LongTurnBuff, 10);
            Assert.Equal(new[] { 550, 550, 130, 130 }, new[] { unit.HP, unit.fullHP, unit.SP, unit.fullSP });

            var stack = Condition(7323, _ConditionType.StackStateBuff);
            stack.m_iRemoveByAttack = 3;
            stack.m_iRemoveOnHit = 5;
            unit.ApplyConditionID(7323);
            // 3 + 4 = 7 is held at the cap of 5 from m_iRemoveOnHit; adding -9 then stops at 0 and
            // does not go negative.
            unit.DirectEffectPart("stack", Part(_EffectPartType.AddStateBuffStack, _EffectAccumulateType.Integer, 4, 0, 7323), _ConditionType.LongTurnBuff, 10);
            Assert.Equal(5, Find(unit, 7323).m_iRemoveByAttack);
            unit.DirectEffectPart("stack", Part(_EffectPartType.AddStateBuffStack, _EffectAccumulateType.Integer, -9, 0, 7323), _ConditionType.LongTurnBuff, 10);
            Assert.Equal(0, Find(unit, 7323).m_iRemoveByAttack);
            // RemoveBuff takes out the condition whose id is in the limit field.
            unit.DirectEffectPart("remove", Part(_EffectPartType.RemoveBuff, _EffectAccumulateType.Integer, 0, 0, 7323), _ConditionType.LongTurnBuff, 10);
            Assert.Null(Find(unit, 7323));

            unit.DirectEffectPart("stealth", Part(_EffectPartType.Stealth, _EffectAccumulateType.Integer, 0), _ConditionType.LongTurnBuff, 10);
            Assert.True(unit.bStealth);

            BattleWorld.Ability(7324, 25);
            // The new ability is added after the unit's existing 7001.
            unit.DirectEffectPart("ability", Part(_EffectPartType.AddAbility, _EffectAccumulateType.Integer, 0, 0, 7324), _ConditionType.LongTurnBuff, 10);
            Assert.Equal(new[] { 7001, 7324 }, unit.unitAbilityList.Select(a => a.ID));

            GameWorld.AddNpc(7325, new int[0], new int[0], new int[0]);
            // The NPC record gives the transform a name and id, which the unit then takes as its
            // own.
            Game.CharacterData.GetCharacterData(7325)._NpcDataNode = new NpcDataNode { iNpcID = 7325, m_strNpcName = "tiger" };
            unit.DirectEffectPart("transform", Part(_EffectPartType.TransformTo, _EffectAccumulateType.Integer, 0, 0, 7325), _ConditionType.LongTurnBuff, 10);
            Assert.Equal(new object[] { "tiger", 7325 }, new object[] { unit.unitName, unit.iUnitID });
        }
    }
}
