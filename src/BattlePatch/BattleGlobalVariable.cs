/*
 * Holds battle context shared through a singleton: the attacker, defender and attack instance of
 * the current exchange, the unit using an ability with its instance, and a running SP reduction
 * tally. ClearPerUnitTurn resets only the three attack fields on the shared Instance.
 */
using Z_XiakePre_Pllugin.Design;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    public class BattleGlobalVariable : Singleton<BattleGlobalVariable>
    {
        public UnitTB CurrentAttacker
        {
            get;
            set;
        }

        public UnitTB CurrentDefender
        {
            get;
            set;
        }
        public AttackInstance CurrentAttackInstance
        {
            get;
            set;
        }

        public UnitTB CurrentAbilityUser
        {
            get;
            set;
        }
        public AttackInstance CurrentAbilityUseInstance
        {
            get;
            set;
        }

        public int SpReduceStatistics
        {
            get;
            set;
        }

        /// <summary>
        /// Sets both ability fields together so that they describe the same ability use.
        /// </summary>
        public void SetCurrentAbilityUser_Instance(UnitTB user, AttackInstance attackInstance)
        {
            this.CurrentAbilityUser = user;
            this.CurrentAbilityUseInstance = attackInstance; 
        }

        /// <summary>
        /// Clears the fields on the shared Instance, not on this. The ability user, its instance
        /// and SpReduceStatistics are kept.
        /// </summary>
        public void ClearPerUnitTurn()
        {
            BattlePatch.BattleGlobalVariable.Instance.CurrentAttackInstance = null;
            BattlePatch.BattleGlobalVariable.Instance.CurrentAttacker = null;
            BattlePatch.BattleGlobalVariable.Instance.CurrentDefender = null;
        }

    }
}
