/*
 * Checks that battle events (battle start, rounds, turns, battle end, death, walking, resting and
 * recovery) apply the conditions named by the effect parts that units carry, and that trigger
 * gates, position talents, around counts and range triggers pick the right units. Each test builds
 * a new battle through BattleWorld, attaches ConditionNode objects whose EffectPart entries pair
 * an event type with a condition ID in m_iValue1, and runs engine frames. It then calls game
 * methods directly and reads the result through Has. GameControlTB and UnitTB statics are shared
 * between tests, so each test sets the counters it depends on, and the try blocks restore fog of
 * war, the console and the event handler.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;
using Xunit;
using Z_XiakePre_Pllugin.BattlePatch;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin.Tests
{
    public class BattleEventTests
    {
        /// <summary>
        /// Every condition built by this helper is a LongTurnBuff. The target conditions are made
        /// once with no parts before any battle applies them.
        /// </summary>
        private static ConditionNode Condition(int id, params EffectPart[] parts) => BattleWorld.Condition(id, _ConditionType.LongTurnBuff, parts);

        /// <summary>An effect part that, on the event, applies a condition to the unit itself.</summary>
        private static EffectPart OnEvent(_EffectPartType type, int conditionId) =>
            new EffectPart { m_effectPartType = type, m_effectAccumulateType = _EffectAccumulateType.CurrentAndLimit, m_iValue1 = conditionId };

        /// <summary>The head of a list whose later effects wait for the conditions after it (all of them when allMustPass).</summary>
        private static EffectPart ConditionTrigger(bool allMustPass) =>
            new EffectPart { m_effectPartType = _EffectPartTypeEx.ConditionTrigger.GetValue(), m_bPercent = allMustPass };

        /// <summary>
        /// Matches on condition ID alone, so any copy of the condition anywhere in the list counts.
        /// </summary>
        private static bool Has(UnitTB unit, int conditionId) => unit.unitConditionList.Any(c => c.m_iConditionID == conditionId);

        /// <summary>A started battle of two units, each carrying the condition.</summary>
        private static (UnitTB, UnitTB) Battle(ConditionNode condition)
        {
            // Starts from a new world, so units and tiles from earlier tests are gone.
            BattleWorld.New();
            BattleWorld.Ability(501, 10);
            // The second argument is the faction and the third the tile index: the unit at tile 1
            // is faction 0, and the other unit is faction 1 at tile 2.
            var ours = BattleWorld.Unit(910001, 0, 1, 501);
            var theirs = BattleWorld.Unit(910002, 1, 2, 501);
            // Each unit gets its own clone, so whatever one unit's copy records does not reach the
            // other unit's copy.
            ours.unitConditionList.Add(condition.Clone());
            theirs.unitConditionList.Add(condition.Clone());
            // One frame runs before the test drives the units.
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

            // roundCounter is reset so that the next OnNewRound counts as the first round. Battle
            // start and round start fire on that round for both factions, and RoundEndAfter does
            // not.
            GameControlTB.roundCounter = 0;
            GameControlTB.OnNewRound();
            Assert.True(Has(ours, 9101) && Has(theirs, 9101) && Has(ours, 9102));
            Assert.False(Has(ours, 9103));

            // RoundEndAfter fires only once a round has gone before, so it first appears on the
            // second round.
            GameControlTB.OnNewRound();
            Assert.True(Has(ours, 9103) && Has(theirs, 9103));

            // With turnID 0, the turn that ends belongs to faction 0, so only ours gets the
            // TurnEnd condition.
            GameControlTB.turnID = 0;
            GameControlTB.MoveToNextTurn();
            Assert.True(Has(ours, 9104));
            Assert.False(Has(theirs, 9104));

            // Both factions get the BattleEnd condition, whichever side the argument names.
            GameControlTB.BattleEnded(0);
            Assert.True(Has(ours, 9105) && Has(theirs, 9105));
        }

        [Fact]
        public void NextTurnRaisesMyTurnOnlyForTheFactionInTurn()
        {
            Condition(9111);
            var (ours, theirs) = Battle(Condition(9110, OnEvent(_EffectPartType.MyTurn, 9111)));
            // turnID 1 is faction 1's turn, so OnNextTurn raises MyTurn only for theirs.
            GameControlTB.turnID = 1;
            ours.OnNextTurn();
            theirs.OnNextTurn();
            Assert.False(Has(ours, 9111));
            Assert.True(Has(theirs, 9111));
        }

        [Fact]
        public void DeathCheckRaisesDeathTriggersOnlyOnceTheUnitHasDied()
        {
            Condition(9121);
            var onDeath = OnEvent(_EffectPartType.Death, 9121);
            // With m_bPercent set, the Death part applies its condition to the killer instead of
            // the dying unit.
            onDeath.m_bPercent = true;
            var (ours, killer) = Battle(Condition(9120, onDeath));

            // While the unit still has HP, the death check applies nothing.
            ours.CheckTalentDeadth(killer);
            Assert.False(Has(killer, 9121));

            // Damage equal to the current HP brings HP to zero, so the next check sees a dead
            // unit.
            ours.ApplyDamage(ours.HP, killer);
            ours.CheckTalentDeadth(killer);
            Assert.True(Has(killer, 9121));
            Assert.False(Has(ours, 9121));
        }

        [Fact]
        public void TalentPositionChainsAbilitiesByDirectionAndLoneness()
        {
            var talent = new TalentNewDataNode { m_iTalentID = 9130, m_strTalentName = "talent9130" };
            // Talent effects 110, 108, 109 and 111 chain abilities 701 to 704 in that order.
            foreach (var (effect, chained) in new[] { (110, 701), (108, 702), (109, 703), (111, 704) })
            {
                talent.m_cEffetPartList.Add(new TalentResultPart { m_TalentEffect = (TalentEffect)effect, iValue = chained });
            }
            // The talent list is shared, so any earlier 9130 entry is dropped before adding the
            // new one.
            Game.TalentNewData.GetTalentList().RemoveAll(t => t.m_iTalentID == 9130);
            Game.TalentNewData.GetTalentList().Add(talent);
            GameWorld.AddNpc(910003, new int[0], new int[0], new[] { 9130 });
            BattleWorld.New();
            BattleWorld.Ability(501, 10);
            var attacker = BattleWorld.Unit(910003, 0, 0, 501);
            var target = BattleWorld.Unit(910002, 1, 1, 501);
            // The target is placed on tile 1 so that its facing is measured against the attacker
            // on tile 0.
            target.transform.position = BattleWorld.Tiles[1].pos;
            EngineLoop.RunFrames(1);

            // A fresh UnitAbility on each call keeps chained IDs from building up across facings.
            int[] Chained(Vector3 facing)
            {
                var ability = new UnitAbility();
                target.thisT.rotation = Quaternion.LookRotation(facing);
                attacker.CheckTalentPosition(target, ability, BattleWorld.Tiles[0], false);
                return ability.chainedAbilityIDList.ToArray();
            }
            // Facing +x chains 701, -x chains 702 and +z chains 703. 704 appears with every
            // facing, since the attacker has no friend on the field.
            Assert.Equal(new[] { 701, 704 }, Chained(new Vector3(1, 0, 0)));
            Assert.Equal(new[] { 702, 704 }, Chained(new Vector3(-1, 0, 0)));
            Assert.Equal(new[] { 703, 704 }, Chained(new Vector3(0, 0, 1)));

            // A null target chains nothing at all, not even 704.
            var none = new UnitAbility();
            attacker.CheckTalentPosition(null, none, BattleWorld.Tiles[0], false);
            Assert.Empty(none.chainedAbilityIDList);
        }

        [Fact]
        public void MoveWalksTheUnitAndRestCountsTheTilesWalked()
        {
            Condition(9141);
            Condition(9142);
            // This gate passes only when the tiles walked equal 1.
            var moveCondition = new EffectPart { m_effectPartType = _EffectPartTypeEx.Condition.GetValue(), m_iValueLimit = (int)TriggerConditionType.MoveTileCount, m_iValue1 = 1, m_iValue2 = (int)_EqualType.Equal };
            var (unit, _) = Battle(Condition(9140, ConditionTrigger(true), moveCondition, OnEvent(_EffectPartType.RoundStart, 9141)));
            // This condition applies 9142 whenever a rest follows no movement.
            unit.unitConditionList.Add(Condition(9143, OnEvent(_EffectPartType.NotMove_43, 9142)));
            int newPositions = 0;
            // Counts the onNewPositionE events raised while the unit walks.
            UnitPositionHandler onNewPosition = u => newPositions++;
            UnitTB.onNewPositionE += onNewPosition;
            // Fog of war is a shared static, so the finally block turns it back off.
            GameControlTB.enableFogOfWar = true;
            try
            {
                unit.OnNextTurn();
                Assert.True(unit.Move(BattleWorld.Tiles[0]));
                // 60 frames at 1/30 s each give 2 s of game time at timeScale 1, enough for a
                // one-tile walk.
                EngineLoop.RunFrames(60);
            }
            finally
            {
                UnitTB.onNewPositionE -= onNewPosition;
                GameControlTB.enableFogOfWar = false;
            }
            // The unit now occupies tile 0, and tile 1 is left empty.
            Assert.Same(unit, BattleWorld.Tiles[0].unit);
            Assert.Null(BattleWorld.Tiles[1].unit);
            Assert.True(unit.moved && unit.bIsMoving);
            Assert.Equal(0, unit.actionQueued);
            // The one-tile walk raises exactly one new-position event.
            Assert.Equal(1, newPositions);

            // After one tile walked, the MoveTileCount gate passes at round start and applies
            // 9141.
            GameControlTB.OnNewRound();
            Assert.True(Has(unit, 9141));
            // The first rest follows the walk, so the not-moved part stays quiet. The walk is not
            // carried into the second rest, which then applies 9142.
            unit.RestAndRecoveHPMP();
            Assert.False(Has(unit, 9142));
            unit.RestAndRecoveHPMP();
            Assert.True(Has(unit, 9142));

            unit.RemoveConditionID(9142, "");
            unit.Move(BattleWorld.Tiles[1]);
            EngineLoop.RunFrames(60);
            // BackToOrigTile undoes the walk, so the rest after it counts as not moved.
            unit.BackToOrigTile();
            unit.RestAndRecoveHPMP();
            Assert.True(Has(unit, 9142));

            // A stunned unit refuses to move, and Move returns false.
            unit.stun = 1;
            Assert.False(unit.Move(BattleWorld.Tiles[0]));
        }

        [Fact]
        public void RecoveryEndsTheUnitsTurn()
        {
            var (unit, _) = Battle(Condition(9150));
            unit.OnNextTurn();
            // Even a recovery of 0 marks the unit as both attacked and moved, which ends its turn.
            unit.RecoveHPMP(0);
            Assert.True(unit.attacked && unit.moved);
        }
    
        /// <summary>
        /// m_iValueLimit carries the trigger type, m_iValue1 the threshold, m_iValue2 a second
        /// operand (condition ID or cooldown), and m_bPercent makes the threshold a percentage.
        /// </summary>
        private static EffectPart When(TriggerConditionType type, int value1, int value2 = 0, bool percent = false) =>
            new EffectPart { m_effectPartType = _EffectPartTypeEx.Condition.GetValue(), m_iValueLimit = (int)type, m_iValue1 = value1, m_iValue2 = value2, m_bPercent = percent };

        [Fact]
        public void EachTriggerConditionTypeGatesTheEffect()
        {
            Condition(9161);
            var (unit, _) = Battle(Condition(9160));
            // Stack condition used by the BuffStackNum checks below.
            var stacks = Condition(9162);
            stacks.m_iCondType = _ConditionType.StackStateBuff;
            stacks.m_iRemoveByAttack = 3;
            stacks.m_iRemoveOnHit = 5;
            unit.ApplyConditionID(9162);
            unit.ApplyDamage(300);
            // SP is 10 of 100, which is 10 percent.
            unit.SP = 10;
            unit.fullSP = 100;
            var gate = new ConditionNode { m_iConditionID = 9160, m_strName = "gate" };
            // Swaps in a gate of a trigger head, the given conditions and a RoundStart part for
            // 9161, raises RoundStart, and reports whether 9161 was applied.
            bool Fires(bool allMustPass, params EffectPart[] conditions)
            {
                // Clears 9160 (including the clone added by Battle) and any 9161 left by the
                // previous call, so each call is judged alone.
                unit.unitConditionList.RemoveAll(c => c.m_iConditionID == 9160 || c.m_iConditionID == 9161);
                gate.m_effectPartList = new[] { ConditionTrigger(allMustPass) }.Concat(conditions).Append(OnEvent(_EffectPartType.RoundStart, 9161)).ToList();
                unit.unitConditionList.Add(gate);
                unit.EffectPartAfterSuccess(_EffectPartType.RoundStart, null, null);
                return Has(unit, 9161);
            }

            Assert.True(Fires(true, When(TriggerConditionType.Probability, 100)));
            Assert.False(Fires(true, When(TriggerConditionType.Probability, 0)));
            // With no defends this turn, a defend count of 0 matches and 1 does not.
            Assert.True(Fires(true, When(TriggerConditionType.TurnNumberOfDefend_Equal, 0)));
            Assert.False(Fires(true, When(TriggerConditionType.TurnNumberOfDefend_Equal, 1)));
            // RoundStart was raised with no attack, so an AttackType check fails.
            Assert.False(Fires(true, When(TriggerConditionType.AttackType, 1)));
            Assert.True(Fires(true, When(TriggerConditionType.Hp_Low, 50, percent: true)));
            Assert.False(Fires(true, When(TriggerConditionType.Hp_Low, 100)));
            // 10 percent SP is below 20 percent. It is not below the absolute value 5, since 10 >=
            // 5.
            Assert.True(Fires(true, When(TriggerConditionType.Sp_Low, 20, percent: true)));
            Assert.False(Fires(true, When(TriggerConditionType.Sp_Low, 5)));
            // m_iValue2 names condition 9162. Its stack count meets 3 but not 4.
            Assert.True(Fires(true, When(TriggerConditionType.BuffStackNum, 3, 9162)));
            Assert.False(Fires(true, When(TriggerConditionType.BuffStackNum, 4, 9162)));

            // The same part object is used twice. It passes once and then fails, so firing uses up
            // the HP loss counted so far.
            var hpLost = When(TriggerConditionType.AccHpReduce_Per, 50);
            Assert.True(Fires(true, hpLost));
            Assert.False(Fires(true, hpLost));

            // Cooldown 2 blocks the reuse right after firing. Two calls of CalculateUnitCondition
            // count it down, so it passes again.
            var coolDown = When(TriggerConditionType.CD, 0, 2);
            Assert.True(Fires(true, coolDown));
            Assert.False(Fires(true, coolDown));
            Traverse.Create(unit).Method("CalculateUnitCondition", gate).GetValue();
            Traverse.Create(unit).Method("CalculateUnitCondition", gate).GetValue();
            Assert.True(Fires(true, coolDown));

            // With allMustPass one failing condition blocks the effect. Without it one passing
            // condition is enough, and none passing still blocks.
            Assert.False(Fires(true, When(TriggerConditionType.Probability, 100), When(TriggerConditionType.Probability, 0)));
            Assert.True(Fires(false, When(TriggerConditionType.Probability, 0), When(TriggerConditionType.Probability, 100)));
            Assert.False(Fires(false, When(TriggerConditionType.Probability, 0)));

            // A passive condition passes the same gate when it is calculated.
            var passive = new ConditionNode { m_iCondType = _ConditionType.Passive, m_strName = "passive" };
            foreach (int chance in new[] { 0, 100 })
            {
                var raise = new EffectPart { m_effectPartType = _EffectPartType.AddMaxHp, m_effectAccumulateType = _EffectAccumulateType.Integer, m_iValueSum = 10 };
                passive.m_effectPartList = new[] { ConditionTrigger(false), When(TriggerConditionType.Probability, chance), raise }.ToList();
                // The AddMaxHp 10 shows up in fullHP only when the 100 chance passes. With 0
                // chance fullHP is unchanged.
                int fullHP = unit.fullHP;
                Traverse.Create(unit).Method("CalculateCondition", passive).GetValue();
                Assert.Equal(chance == 0 ? fullHP : fullHP + 10, unit.fullHP);
            }
        }
    
        [Fact]
        public void RangeGuardAndHoveredTilePrint()
        {
            BattleWorld.New();
            // A null centre tile gives an empty range instead of throwing.
            Assert.Empty(GridManager.GetTilesWithinRange(null, 1, 2));

            // Console output is captured, and the finally block restores it along with
            // EnablePrintCell.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Tile 3 is hovered with printing off and tile 5 with it on, so only Tile5 may
                // appear in the output.
                GM.GMConsle.EnablePrintCell = false;
                Traverse.Create(BattleWorld.Tiles[3]).Method("OnTouchMouseEnter").GetValue();
                GM.GMConsle.EnablePrintCell = true;
                Traverse.Create(BattleWorld.Tiles[5]).Method("OnTouchMouseEnter").GetValue();
            }
            finally
            {
                GM.GMConsle.EnablePrintCell = false;
                Console.SetOut(console);
            }
            Assert.DoesNotContain("Tile3", output.ToString());
            Assert.Contains("Tile5", output.ToString());
        }

        [Fact]
        public void AroundCountsAndRangeTriggersReachTheUnitsInRange()
        {
            Condition(9171);
            Condition(9172);
            EffectPart Apply(int conditionId) => new EffectPart { m_effectPartType = _EffectPartType.RoundStart, m_iValue1 = conditionId, m_bPercent = true };
            // A range trigger aimed at enemies, with 1 and 2 as its two ranges. The `once` parts
            // after it and the two Apply parts pair with those ranges.
            EffectPart Trigger(_EffectPartTypeEx type) => new EffectPart { m_effectPartType = type.GetValue(), m_iValue1 = 1, m_iValue2 = 2, m_iValueLimit = (int)UnitTB_EffectPartAfterSuccess_Patch.TargetType.Enemy };
            var once = new EffectPart { m_iValue1 = 1, m_iValue2 = 2 };
            BattleWorld.New();
            BattleWorld.Ability(501, 10);
            // Source is faction 0 on tile 3. Enemies sit on tiles 2, 5 and 7, and friends on tiles
            // 4 and 6.
            var source = BattleWorld.Unit(910001, 0, 3, 501);
            var near = BattleWorld.Unit(910002, 1, 2, 501);
            var friend = BattleWorld.Unit(910004, 0, 4, 501);
            var second = BattleWorld.Unit(910005, 1, 5, 501);
            BattleWorld.Unit(910006, 0, 6, 501);
            var far = BattleWorld.Unit(910007, 1, 7, 501);
            source.unitConditionList.Add(Condition(9170, Trigger(_EffectPartTypeEx.RangeTrigger_DiffRangeDiffEffect_Add), once, once, Apply(9171), Apply(9172)));
            EngineLoop.RunFrames(1);

            // At 10 per unit, enemies sum to 20, which is two counted enemies. Friends would also
            // reach 20, but stop at the limit of 15.
            var friends = new EffectPart { m_effectAccumulateType = _EffectAccumulateType.AroundFriend, m_iValue1 = 10, m_iValue2 = 3, m_iValueLimit = 15 };
            var enemies = new EffectPart { m_effectAccumulateType = _EffectAccumulateType.AroundEnemy, m_iValue1 = 10, m_iValue2 = 2 };
            source.CalculateEffectPart(friends);
            source.CalculateEffectPart(enemies);
            Assert.Equal(15, friends.m_iValueSum);
            Assert.Equal(20, enemies.m_iValueSum);

            source.EffectPartAfterSuccess(_EffectPartType.RoundStart, null, null);
            // In Add mode the nearer ring gets both conditions and the farther ring only 9172.
            // Friends, the far enemy and the source itself get nothing.
            Assert.True(Has(near, 9171) && Has(near, 9172) && Has(second, 9172));
            Assert.False(Has(second, 9171) || Has(friend, 9172) || Has(far, 9172) || Has(source, 9171));

            // 9172 is removed first, so its return proves the Cover variant applied it again.
            second.RemoveConditionID(9172, "");
            // Overwrites the first entry of the source's list, where the test expects the Add
            // variant, so that only the Cover trigger runs.
            source.unitConditionList[0] = Condition(9173, Trigger(_EffectPartTypeEx.RangeTrigger_DiffRangeDiffEffect_Cover), once, once, Apply(9171), Apply(9172));
            source.EffectPartAfterSuccess(_EffectPartType.RoundStart, null, null);
            Assert.True(Has(second, 9172));
            Assert.False(Has(friend, 9172) || Has(far, 9172));
        }
    }
}
