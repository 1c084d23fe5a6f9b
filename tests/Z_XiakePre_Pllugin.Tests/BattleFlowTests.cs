using System.Collections.Generic;
using System.Linq;
using Heluo.Wulin;
using UnityEngine;
using Xunit;

namespace Z_XiakePre_Pllugin.Tests
{
    public class BattleFlowTests
    {
        [Fact]
        public void AttackHitsDefenderAndCompletesAction()
        {
            BattleWorld.New();
            BattleWorld.Ability(9001, 50, cost: 10);
            var attacker = BattleWorld.Unit(300001, 0, 2, 9001);
            var defender = BattleWorld.Unit(300002, 1, 3, 9001);
            EngineLoop.RunFrames(2);
            attacker.OnNextTurn();
            Assert.True(attacker.Attack(new List<Tile> { defender.occupiedTile }, attacker.unitAbilityList[0]));
            EngineLoop.RunFrames(200);
            Assert.True(defender.HP < defender.fullHP);
            Assert.Equal(0, attacker.actionQueued);
            Assert.False(GameControlTB.IsActionInProgress());
        }
    }
}
