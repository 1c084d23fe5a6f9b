/*
 * Drives whole attacks and single hits through the battle code and checks their outcomes: SP costs
 * and cooldowns, counters, assists, double attacks, the damage and heal formulas, SP shields and
 * absorption, hit and critical rates, the choice of counter skill, building an expansion battle
 * map, and battle music. Most tests start from Duel or BattleWorld.New, start an action and run up
 * to 300 engine frames. They then check HP, SP, that actionQueued is back at 0 and that
 * GameControlTB reports no action in progress. Private game methods are reached through Traverse.
 * Tests change shared state such as GameGlobal.m_bDLCMode, the battle condition table and the team
 * list directly.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Heluo.Wulin;
using UnityEngine;
using Xunit;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Data;

namespace Z_XiakePre_Pllugin.Tests
{
    public class BattleFlowTests
    {
        [Fact]
        public void AttackHitsDefenderAndCompletesAction()
        {
            BattleWorld.New();
            // A condition that the attack chains onto the defender. The test reads the damage it
            // records back out of its first effect part.
            var mark = Condition(500010, _EffectPartType.HP, _EffectAccumulateType.Normal, 0);
            mark.m_iCondType = _ConditionType.State;
            mark.m_iCondTarget = 1;
            // The condition table is shared, so an earlier 500010 is removed before adding this
            // one.
            BattleControl.instance.m_battleAbility.m_ConditionList.RemoveAll(c => c.m_iConditionID == 500010);
            BattleControl.instance.m_battleAbility.m_ConditionList.Add(mark);
            var table = BattleWorld.Ability(9001, 50, cost: 10);
            table.cdDuration = 2;
            table.chainedAbilityIDList.Add(500010);
            var attacker = BattleWorld.Unit(300001, 0, 2, 9001);
            var defender = BattleWorld.Unit(300002, 1, 3, 9001);
            EngineLoop.RunFrames(2);
            attacker.OnNextTurn();
            var ability = attacker.unitAbilityList[0];
            // Activation pays the cost of 10 SP and starts the cooldown of 2.
            attacker.AbilityActivated(ability, false);
            Assert.Equal(attacker.fullSP - 10, attacker.SP);
            Assert.Equal(2, ability.cooldown);

            // An attack without an ability is refused.
            Assert.False(attacker.Attack(new List<Tile> { defender.occupiedTile }, null));
            Assert.True(attacker.Attack(new List<Tile> { defender.occupiedTile }, ability));
            // 200 frames are about 6.7 s of game time, enough for the hit and the completion of
            // the action.
            EngineLoop.RunFrames(200);
            int damage = defender.fullHP - defender.HP;
            Assert.True(damage > 0);
            Assert.Equal(damage, defender.unitConditionList.Single(c => c.m_iConditionID == 500010).m_effectPartList[0].m_iValueBase);
            Assert.Equal(0, attacker.actionQueued);
            Assert.False(GameControlTB.IsActionInProgress());
        }

        [Fact]
        public void DefenderCountersOnlyAttackerInItsAbilityRange()
        {
            // The defender's range-1 counter reaches an attacker on tile 2 but not one on tile 1.
            // The attacker's range 2 reaches the defender on tile 3 from either tile.
            foreach (int attackerTile in new[] { 2, 1 })
            {
                BattleWorld.New();
                BattleWorld.Ability(9001, 50, range: 2, cost: 10);
                BattleWorld.Ability(9002, 50, range: 1, cost: 10);
                var attacker = BattleWorld.Unit(300001, 0, attackerTile, 9001);
                var defender = BattleWorld.Unit(300002, 1, 3, 9002);
                // ForceSuccessCounter makes the counter happen whenever the attacker is in range.
                defender.unitConditionList.Add(Condition(500001, _EffectPartType.ForceSuccessCounter, _EffectAccumulateType.Absolute, 0));
                EngineLoop.RunFrames(2);
                attacker.OnNextTurn();
                attacker.Attack(new List<Tile> { defender.occupiedTile }, attacker.unitAbilityList[0]);
                EngineLoop.RunFrames(200);
                Assert.Equal(attackerTile == 2, attacker.HP < attacker.fullHP);
                Assert.True(defender.HP < defender.fullHP);
                Assert.Equal(0, attacker.actionQueued);
                Assert.False(GameControlTB.IsActionInProgress());
            }
        }

        [Fact]
        public void StolenSkillTurnsBackAHitOfAWeaponTheDefenderUses()
        {
            BattleWorld.New();
            var routines = Traverse.Create(Game.RoutineNewData).Field("m_RoutineDataNodeList").GetValue<List<RoutineNewDataNode>>();
            routines.RemoveAll(r => r.m_iRoutineID == 9103);
            // Routine 9103 is given a blade type, matching the weapon type added to the defender.
            routines.Add(new RoutineNewDataNode { m_iRoutineID = 9103, m_RoutineType = WeaponType.Blade });
            BattleWorld.Ability(9103, 50).skillID = 77;
            BattleWorld.Ability(9104, 50, range: 0);
            var attacker = BattleWorld.Unit(300001, 0, 2, 9103);
            var defender = BattleWorld.Unit(300002, 1, 3, 9104);
            defender.characterData.WeaponTypeList.Add(WeaponType.Blade);
            defender.unitConditionList.Add(Condition(500011, _EffectPartType.StealDamageAndSkillCounterAttack, _EffectAccumulateType.Absolute, 0));
            EngineLoop.RunFrames(2);
            var aInst = new AttackInstance { srcUnit = attacker, targetUnit = defender, unitAbility = attacker.unitAbilityList[0] };
            // MoveFlower returns the same instance, marked as a counter-attack.
            Assert.Same(aInst, defender.MoveFlower(aInst));
            Assert.True(aInst.counterAttacking);
        }

        [Fact]
        public void DoubleAttackPaysAgainHitsAndCompletes()
        {
            var (attacker, defender) = Duel();
            EngineLoop.RunFrames(2);
            // The first call has no targets and the second has the defender. actionInProgress is
            // set before each call, so the check afterwards shows the call ended the action.
            foreach (var targets in new[] { new List<Tile>(), new List<Tile> { defender.occupiedTile } })
            {
                GameControlTB.actionInProgress = true;
                attacker.DoubleAttack(attacker.unitAbilityList[0], targets);
                EngineLoop.RunFrames(200);
                Assert.False(GameControlTB.IsActionInProgress());
            }
            // After both calls only 10 SP is gone, the cost of one attack.
            Assert.Equal(attacker.fullSP - 10, attacker.SP);
            Assert.True(defender.HP < defender.fullHP);
            Assert.Equal(0, attacker.actionQueued);
        }

        [Fact]
        public void ProcessedHitHurtsDefenderByAttackAgainstDefence()
        {
            BattleWorld.New();
            // Expansion mode is on for this formula.
            GameGlobal.m_bDLCMode = true;
            GameWorld.AddNpc(310001, new[] { 9101 }, new int[0], new int[0]);
            Game.RoutineNewData.GetRoutineNewData(9101).m_RoutineType = WeaponType.Sword;
            BattleWorld.Ability(9101, 50, cost: 10);
            var attacker = BattleWorld.Unit(310001, 0, 2, 9101);
            var defender = BattleWorld.Unit(310002, 1, 3, 9101);
            attacker.characterData._TotalProperty._MartialArts.Set((CharacterData.PropertyType)21, 40);
            defender.characterData._TotalProperty._MartialDef.Set((CharacterData.PropertyType)41, 10);
            var hit = new AttackInstance { srcUnit = attacker, unitAbility = attacker.unitAbilityList[0] };
            // 0.1 x 50 x 10 = 50, and 50 x 1.657 = 82.85, which the test expects as 83.
            hit.Process(defender);
            // 0.1 x damage 50 x cost 10 SP, times 0.6 + 1.2 x (tanh((40 - 10) / 30) + 1) / 2 = 1.657.
            Assert.Equal(83, hit.damageDone);
            defender.ApplyHitEffect(hit);
            Assert.Equal(defender.fullHP - 83, defender.HP);
        }

        [Fact]
        public void HealRaisesAFriendsHpByTheTreatmentScaledAmount()
        {
            BattleWorld.New();
            // The heal is 40. The healer's 50 percent Treatment raises it by half: 40 x 3 / 2 =
            // 60, so HP goes from 100 to 160.
            BattleWorld.Ability(9005, 40, range: 2, cost: 10).effectType = _EffectType.Heal;
            var healer = BattleWorld.Unit(300001, 0, 2, 9005);
            var friend = BattleWorld.Unit(300003, 0, 3, 9005);
            healer.unitConditionList.Add(Condition(500030, _EffectPartTypeEx.Treatment.GetValue(), _EffectAccumulateType.Normal, 50, percent: true));
            friend.HP = 100;
            EngineLoop.RunFrames(2);
            healer.OnNextTurn();
            healer.Attack(new List<Tile> { friend.occupiedTile }, healer.unitAbilityList[0]);
            EngineLoop.RunFrames(200);
            Assert.Equal(100 + 40 * 3 / 2, friend.HP);
            Assert.False(GameControlTB.IsActionInProgress());
        }

        [Fact]
        public void ShieldTakesItsShareFromSpWhileSpLasts()
        {
            var (attacker, defender) = Duel();
            // 30 percent of each hit is taken from SP: a 100 hit costs 70 HP and 30 SP.
            defender.unitConditionList.Add(Condition(500002, (_EffectPartType)16, _EffectAccumulateType.Normal, 30, percent: true));
            var hit = new AttackInstance { srcUnit = attacker, targetUnit = defender, unitAbility = attacker.unitAbilityList[0], damageDone = 100 };
            defender.ApplyHitEffect(hit);
            Assert.Equal(defender.fullHP - 70, defender.HP);
            Assert.Equal(defender.fullSP - 30, defender.SP);

            // With 20 SP left, only 20 is absorbed, so HP takes 80 and SP ends at 0.
            defender.SP = 20;
            defender.ApplyHitEffect(hit);
            Assert.Equal(defender.fullHP - 70 - 80, defender.HP);
            Assert.Equal(0, defender.SP);
        }

        [Fact]
        public void HitRateHonoursForcedMissAndCostGrowsWithKills()
        {
            var (attacker, defender) = Duel();
            var ability = attacker.unitAbilityList[0];
            defender.unitConditionList.Add(Condition(500003, _EffectPartType.ForceFailHit, _EffectAccumulateType.Absolute, 0));
            // ForceFailHit makes the hit rate 0, and Process marks the hit missed with no HP lost.
            Assert.Equal(0f, attacker.GetAbilityToTargetHitRate(defender, ability, attacker.occupiedTile));
            var hit = new AttackInstance { srcUnit = attacker, unitAbility = ability };
            hit.Process(defender);
            defender.ApplyHitEffect(hit);
            Assert.True(hit.missed);
            Assert.Equal(defender.fullHP, defender.HP);

            Assert.Equal(10, attacker.GetAbilityCost(ability));
            // One kill doubles the cost from 10 to 20. Passing true returns the base cost of 10.
            attacker.iDeadPlus = 1;
            Assert.Equal(20, attacker.GetAbilityCost(ability));
            Assert.Equal(10, attacker.GetAbilityCost(ability, true));
        }

        [Fact]
        public void CriticalRateTakesTheBonusOfTheSideHit()
        {
            var (attacker, defender) = Duel();
            var table = BattleControl.instance.m_battleAbility.m_ConditionList;
            var bonuses = new[] { Condition(400001, _EffectPartType.ForceSuccessCritical, _EffectAccumulateType.Normal, 10, true), Condition(400003, _EffectPartType.ForceSuccessCritical, _EffectAccumulateType.Normal, 30, true), Condition(400005, _EffectPartType.ForceSuccessCritical, _EffectAccumulateType.Normal, 20, true) };
            table.AddRange(bonuses);
            // Facing -x gives the 10 bonus, +x the 30 and +z the 20.
            var rates = new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1) }.Select(facing =>
            {
                defender.transform.rotation = Quaternion.LookRotation(facing);
                return Mathf.RoundToInt(100 * attacker.GetAbilityToTargetCriticalRate(defender, attacker.unitAbilityList[0], attacker.occupiedTile));
            }).ToArray();
            // The bonuses are removed before the assert, so a failing assert does not leave them
            // in the shared table.
            bonuses.ToList().ForEach(c => table.Remove(c));
            Assert.Equal(new[] { 10, 30, 20 }, rates);

            // A target on no tile is rated as on a tile without the doubling debuff.
            float onTile = attacker.GetAbilityToTargetCriticalRate(defender, attacker.unitAbilityList[0], attacker.occupiedTile);
            // A null occupiedTile must give the same rate as the tile it had.
            defender.occupiedTile = null;
            Assert.Equal(onTile, attacker.GetAbilityToTargetCriticalRate(defender, attacker.unitAbilityList[0], attacker.occupiedTile));
        }

        [Fact]
        public void ExpansionBattlePlacesRandomEnemiesAndRebuildsTeam()
        {
            BattleWorld.New();
            GameGlobal.m_bDLCMode = true;
            // Tiles from index 4 onward become faction 1 placement tiles.
            BattleWorld.Tiles.Skip(4).ToList().ForEach(t => t.factionID = 1);
            GameWorld.AddNpc(320001, new int[0], new int[0], new int[0]);
            // This member is hurt for 2 turns and is left out of the starting team.
            GameWorld.AddNpc(320002, new int[0], new int[0], new int[0]).iHurtTurn = 2;
            TeamStatus.m_Instance.m_TeamMemberList = new List<int> { 320001, 320002 };
            var ban = new BattleAreaNode { m_iID = 1 };
            for (int id = 320011; id <= 320014; id++)
            {
                GameWorld.AddNpc(id, new int[0], new int[0], new int[0]);
                // 320014 has m_iTurn 0, and the other three have -1.
                ban.m_EnemyList.Add(new BattleJoinCharacterNode { m_iCharID = id, m_iFaction = 1, m_iTurn = id == 320014 ? 0 : -1 });
            }
            BuildBattleMap(ban);

            // After building, only the m_iTurn 0 enemy stays in the area's list. Two of the -1
            // enemies are placed on faction 1 tiles.
            Assert.Equal(320014, Assert.Single(ban.m_EnemyList).m_iCharID);
            var enemies = UnitControl.instance.allUnits;
            Assert.Equal(2, enemies.Count);
            Assert.All(enemies, u => Assert.True(u.iUnitID < 320014 && u.occupiedTile.factionID == 1 && u.occupiedTile.unit == u));
            Assert.Equal(new[] { 320001 }, UnitControl.instance.playerUnitsList[0].starting.Select(u => u.iUnitID));
            Assert.True(UnitControl.instance.IsFactionAllUnitPlaced());
            // Starting the battle picks a track starting with Battle0.
            BattleControl.instance.StartBattle(1);
            Assert.StartsWith("Battle0", Game.m_strBGMusic);

            // A map without random enemies gets none, not the last map's.
            BattleWorld.New();
            BattleWorld.Tiles.Skip(4).ToList().ForEach(t => t.factionID = 1);
            BuildBattleMap(new BattleAreaNode { m_iID = 1 });
            Assert.Empty(UnitControl.instance.allUnits);
        }

        [Fact]
        public void CounterAndFriendsAssistBothHitAndAttackersQueueEndsAtZero()
        {
            var (attacker, defender) = Duel();
            BattleWorld.Ability(9003, 50, range: 2, cost: 10);
            var friend = BattleWorld.Unit(300003, 1, 4, 9003);
            // An assist part with limit 5 on the defender's friend. The friend is put in the auras
            // of the defender's tile and has a range-2 ability.
            var assist = Condition(500005, (_EffectPartType)0x3ec, _EffectAccumulateType.Normal, 100);
            assist.m_effectPartList[0].m_iValueLimit = 5;
            friend.unitConditionList.Add(assist);
            defender.occupiedTile.AurasUnitList.Add(friend);
            defender.unitConditionList.Add(Condition(500001, _EffectPartType.ForceSuccessCounter, _EffectAccumulateType.Absolute, 0));
            EngineLoop.RunFrames(2);
            attacker.OnNextTurn();
            attacker.Attack(new List<Tile> { defender.occupiedTile }, attacker.unitAbilityList[0]);
            // Each completion of the attacker's action is seen once: the next action is started at once.
            int completions = 0;
            // Re-marking the action as in progress after each completion means a second completion
            // would be counted again. The test expects only one.
            for (int frame = 0; frame < 300; frame++)
            {
                EngineLoop.RunFrames(1);
                if (!GameControlTB.IsActionInProgress())
                {
                    completions++;
                    GameControlTB.actionInProgress = true;
                }
            }
            // The counter and the friend's assist each hit the attacker as hard as the attacker
            // hit the defender, so the attacker loses twice that.
            Assert.Equal(attacker.fullHP - 2 * (defender.fullHP - defender.HP), attacker.HP);
            Assert.Equal(0, attacker.actionQueued);
            Assert.Equal(1, completions);
        }

        [Fact]
        public void FriendWithAnAssistTalentJoinsTheAttackUnlessItLacksSp()
        {
            var losses = new List<int>();
            // With 5 SP the friend cannot pay the cost of 10 and stays out of the attack. With 100
            // SP it joins, pays 10 and doubles the defender's loss.
            foreach (int friendSp in new[] { 5, 100 })
            {
                var (attacker, defender) = Duel();
                var friend = BattleWorld.Unit(300003, 0, 1, 9001);
                friend.SP = friendSp;
                attacker.occupiedTile.AurasUnitList.Add(friend);
                EngineLoop.RunFrames(2);
                attacker.OnNextTurn();
                attacker.Attack(new List<Tile> { defender.occupiedTile }, attacker.unitAbilityList[0]);
                EngineLoop.RunFrames(300);
                losses.Add(defender.fullHP - defender.HP);
                Assert.Equal(friendSp == 100 ? 90 : 5, friend.SP);
                Assert.Equal(0, attacker.actionQueued);
                Assert.False(GameControlTB.IsActionInProgress());
            }
            Assert.True(losses[0] > 0);
            Assert.Equal(2 * losses[0], losses[1]);
        }

        [Fact]
        public void CounterSkillIsTheMembersChoiceElseTheStrongestReadyOne()
        {
            BattleWorld.New();
            BattleWorld.Ability(9001, 50);
            BattleWorld.Ability(9002, 80);
            GameWorld.AddNpc(330003, new[] { 9002, 9001 }, new int[0], new int[0]);
            var chosen = BattleWorld.Unit(330001, 0, 1, 9001, 9002);
            var inUse = BattleWorld.Unit(330003, 0, 2, 9001, 9002);
            var enemy = BattleWorld.Unit(330002, 1, 3, 9001, 9002);
            // Both 330001 and 330003 are team members. The enemy is not.
            TeamStatus.m_Instance.m_TeamMemberList = new List<int> { 330001, 330003 };
            // With no stored choice, 330003 uses the order of its NPC data, which lists 9002
            // first.
            CharacterDataPatch.characterDataPatchDic.Remove(330003);
            CharacterDataPatch.SetCurrentCounterAbilityID(330001, 9002);
            Assert.Equal(9002, chosen.GetCountAttackAbility().ID);
            // A chosen ID the unit lacks falls back to 9001.
            CharacterDataPatch.SetCurrentCounterAbilityID(330001, 9999);
            Assert.Equal(9001, chosen.GetCountAttackAbility().ID);
            Assert.Equal(9002, inUse.GetCountAttackAbility().ID);

            // The enemy takes the strongest ready skill, 9002 at 80. Once 9002 is on cooldown, it
            // takes 9001.
            Assert.Equal(9002, enemy.GetCountAttackAbility().ID);
            enemy.unitAbilityList[1].cooldown = 1;
            Assert.Equal(9001, enemy.GetCountAttackAbility().ID);
        }

        [Fact]
        public void AbsorbedHitRestoresSpWithTheRecoveryBonusUpToFull()
        {
            var (attacker, defender) = Duel();
            var recovery = _EffectPartTypeEx.SpRecovery.GetValue();
            defender.unitConditionList.Add(Condition(500020, recovery, _EffectAccumulateType.Normal, 50, percent: true));
            defender.unitConditionList.Add(Condition(500021, recovery, _EffectAccumulateType.Normal, 5));
            // With 10 SP to start, one absorbed 40 hit gives 75 and leaves HP full.
            defender.SP = 10;
            var hit = new AttackInstance { srcUnit = attacker, targetUnit = defender, unitAbility = attacker.unitAbilityList[0], damageDone = 40, damageAbsorbToSP = true };
            defender.ApplyHitEffect(hit);
            // 40 x 1.5 + 5.
            Assert.Equal(10 + 65, defender.SP);
            Assert.Equal(defender.fullHP, defender.HP);
            // A second absorb would pass fullSP, so SP stops at fullSP.
            defender.ApplyHitEffect(hit);
            Assert.Equal(defender.fullSP, defender.SP);
        }

        [Fact]
        public void BattleMusicIsPickedAgainAtLoadEndOnlyInTheExpansion()
        {
            BattleWorld.New();
            foreach (bool expansion in new[] { false, true })
            {
                GameGlobal.m_bDLCMode = expansion;
                Game.m_strBGMusic = "town";
                // LoadEnd picks a battle track again only in expansion mode.
                Traverse.Create(BattleControl.instance).Method("LoadEnd").GetValue();
                Assert.Equal(expansion, Game.m_strBGMusic.StartsWith("Battle0"));
            }
        }

        /// <summary>A new battle with two units face to face, each with ability 9001.</summary>
        private static (UnitTB attacker, UnitTB defender) Duel()
        {
            // Faction 0 on tile 2 faces faction 1 on tile 3, both with a 50-damage ability that
            // costs 10 SP.
            BattleWorld.New();
            BattleWorld.Ability(9001, 50, cost: 10);
            return (BattleWorld.Unit(300001, 0, 2, 9001), BattleWorld.Unit(300002, 1, 3, 9001));
        }

        /// <summary>The game builds the map of a battle area as the battle loads.</summary>
        private static void BuildBattleMap(BattleAreaNode ban) => Traverse.Create(BattleControl.instance).Method("BuildBattleMap", new BattleField(), ban).GetValue();

        /// <summary>
        /// The value goes into both m_iValue1 and m_iValueSum, and the condition holds this single
        /// part.
        /// </summary>
        private static ConditionNode Condition(int id, _EffectPartType type, _EffectAccumulateType accumulate, int value, bool percent = false)
        {
            var part = new EffectPart { m_effectPartType = type, m_effectAccumulateType = accumulate, m_iValue1 = value, m_iValueSum = value, m_bPercent = percent };
            return new ConditionNode { m_iConditionID = id, m_strName = "condition" + id, m_iCondType = _ConditionType.Normal, m_effectPartList = { part } };
        }
    }
}
