/*
 * Extends battle units with extra turn-based combat rules: per-unit counters and attack records
 * held in UnitTBPatch, gathering of effect parts from conditions, equipment and tile auras,
 * config-driven rewrites of abilities and the neigong, and extra attacks such as random double
 * attacks, ShouZhu attacks, assist counters and preemptive counters. Most extra attacks follow one
 * path: a check rolls against an effect part's value, builds an AttackInstance, deducts SP through
 * AttackCostSP, then starts AttackRoutineSkill. That routine turns the unit, processes targets
 * ordered by distance, raises the onAttackS event, waits for preemptive counters, plays the skill,
 * grants routine experience and bumps the battle action counters. Private UnitTB members are
 * reached through a Harmony Traverse. The static tileCompareBase is shared state that
 * AttackRoutineSkill sets just before it sorts targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Heluo.Wulin;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Design;
using Z_XiakePre_Pllugin.Config;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;
using Z_XiakePre_Pllugin.Data;
using System.Reflection;
using static UnitTB;
using UnityEngine.Pool;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// 扩展方法
    /// 意义在于不需要反射获取字段
    /// 注意添加字段的时候需要把字段初始化的步骤添加到CharcterDataPatch
    /// </summary>
    public static class UnitTBExtern
    {
        /// <summary>
        /// Returns the Harmony Traverse that UnitTBPatch keeps for this unit. The rest of this
        /// class uses it to read and write private UnitTB fields such as lastAttackInstance,
        /// goStealth and rotateSpeed, and to call private methods such as ActionComplete,
        /// ChargeMove, ChangeModel and UpdateEffectCompare.
        /// </summary>
        public static Traverse GetTraverse(this UnitTB unit)
        {
            return UnitTBPatch.GetTraverse(unit);
        }

        /// <summary>
        /// Looks up a condition on the unit by id through UnitTBPatch. The extra second semicolon
        /// is an empty statement and has no effect.
        /// </summary>
        public static ConditionNode GetCondition(this UnitTB unit, int id)
        {
            return UnitTBPatch.GetCondition(unit, id); ;
        }

        public static DamageDirection GetDamageDirection(this AttackInstance attack) => AttackInstancePatch.GetDamageDirection(attack);

        public static DamageDirection ProcessTargetDirection(this UnitTB target, Tile origTile, bool showEffectOverlay = false) => UnitTBPatchHelper.ProcessTargetDirection(target, origTile, showEffectOverlay);

        /// <summary>
        /// Converts the extended effect-part enum to the base _EffectPartType value with GetValue,
        /// then calls the EffectPartAfterSuccess overload that takes the base type.
        /// CheckEffectPartList uses this to apply an effect to each randomly chosen target.
        /// </summary>
        public static bool EffectPartAfterSuccess(this UnitTB unit, _EffectPartTypeEx typePart, UnitAbility currentAbility, UnitTB targetUnit) => unit.EffectPartAfterSuccess(typePart.GetValue(), currentAbility, targetUnit);

        /// <summary>
        /// Reads the move tile count that UnitTBPatch stores for this unit. AttackRoutineSkill adds
        /// this count to the NumberOfMove battle action each time it runs.
        /// </summary>
        public static int GetMoveTileCount(this UnitTB unit)
        {
            return UnitTBPatch.GetMoveTileCount(unit);
        }
        /// <summary>
        /// 记录上一次受到的攻击指令
        /// </summary>
        public static void RecordLastAttack(this UnitTB unit,UnitTB target, AttackInstance attack)
        {
            UnitTBPatch.RecordLastAttack(unit, target, attack);
        }

        /// <summary>
        /// Reads back what RecordLastAttack stored for the same target.
        /// </summary>
        public static AttackInstance GetLastAttack(this UnitTB unit, UnitTB target)
        {
            return UnitTBPatch.GetLastAttack(unit, target);
        }

        /// <summary>
        /// Stores the attack under the given target as the attack now in progress.
        /// AttackRoutineSkill calls this for each processed target before the skill plays, which is
        /// earlier than RecordLastAttack.
        /// </summary>
        public static void RecordCurrentAttack(this UnitTB unit, UnitTB target, AttackInstance attack)
        {
            UnitTBPatch.RecordCurrentAttack(unit, target, attack);
        }

        public static AttackInstance GetCurrentAttack(this UnitTB unit, UnitTB target)
        {
            return UnitTBPatch.GetCurrentAttack(unit, target);
        }

        public static void SetMoveTileCount(this UnitTB unit, int num)
        {
            UnitTBPatch.SetMoveTileCount(unit, num);
        }

        /// <summary>
        /// Reads one battle action counter, for example NumberOfAttack or TurnNumberOfSpCost, from
        /// UnitTBPatch.
        /// </summary>
        public static int GetBattleActions(this UnitTB unit, Z_XiakePre_Pllugin.Common.BattleActions action)
        {
            return UnitTBPatch.GetBattleActions(unit, action);
        }

        /// <summary>
        /// Read-modify-write on a counter followed by an event. Example: a stored count of 3 and a
        /// value of 2 leave 5, and then OnAddBattleActionNumber fires for that action. Of the
        /// counter writers here, this method alone raises the event.
        /// </summary>
        public static void AddBattleActions(this UnitTB unit , Z_XiakePre_Pllugin.Common.BattleActions action, int value)
        {
            UnitTBPatch.SetBattleActions(unit, action, unit.GetBattleActions(action) + value);
            BattleEventTrigger.Instance.OnAddBattleActionNumber(unit, action);
        }

        /// <summary>
        /// Subtracts without clamping and raises no event, so a count of 1 reduced by 3 is stored
        /// as -2.
        /// </summary>
        public static void ReduceBattleActions(this UnitTB unit, Z_XiakePre_Pllugin.Common.BattleActions action, int value)
        {
            UnitTBPatch.SetBattleActions(unit, action, unit.GetBattleActions(action) - value);
        }

        /// <summary>
        /// Overwrites the counter directly. Like ReduceBattleActions it does not raise
        /// OnAddBattleActionNumber.
        /// </summary>
        public static void SetBattleActions(this UnitTB unit, Z_XiakePre_Pllugin.Common.BattleActions action, int value)
        {
            UnitTBPatch.SetBattleActions(unit, action, value);
        }

        /// <summary>
        /// Sets the ShouZhu uses left. CheckShouZhuDaiTu refuses to fire at 0 or below, and
        /// WaitToNearAttackRoutine lowers the count by one per attack unless an absolute
        /// ShouZhuPerTurn buff is present.
        /// </summary>
        public static void SetShouZhuRemain(this UnitTB unit, int num)
        {
            UnitTBPatch.SetShouZhuRemain(unit, num);
        }

        public static int GetShouZhuRemain(this UnitTB unit)
        {
            return UnitTBPatch.GetShouZhuRemain(unit);
        }

        /// <summary>
        /// Sets the assist counter uses left. It follows the same rule as the ShouZhu count, gated
        /// in CheckAssistCounterAttack and lowered in CounterAssistAttackRoutine.
        /// </summary>
        public static void SetAssitCounterRemain(this UnitTB unit, int num)
        {
            UnitTBPatch.SetAssitCounterRemain(unit, num);
        }

        public static int GetAssitCounterRemain(this UnitTB unit)
        {
            return UnitTBPatch.GetAssitCounterRemain(unit);
        }

        /// <summary>
        /// Stores the processed per-target attack instances of the current attack.
        /// AttackRoutineSkill sets the list, and CheckAssisCounterAttack reads it to skip units
        /// that this attack already targets.
        /// </summary>
        public static void SetCurAttackInstances(this UnitTB unit,List<AttackInstance> data)
        {
            UnitTBPatch.SetCurAttackInstances(unit ,data);
        }

        public static List<AttackInstance> GetCurAttackInstances(this UnitTB unit)
        {
            return UnitTBPatch.GetCurAttackInstances(unit);
        }
        /// <summary>
        /// c11Change ,(除血法外的)主动技能会导致反震技反弹给其他人 , 加上根据这个来判断是否已经反击过了的逻辑即可防止滥用
        /// </summary>
        public static void RecordByCounterAttackUnit(this UnitTB unit, UnitTB byUnit)
        {
            // CheckAssisCounterAttack records each assisting unit on the attacked unit, so the
            // same helper fails the IsByCounterAttackUnit test until ClearByCounterAttackUnit
            // empties the record.
            UnitTBPatch.RecordByCounterAttackUnit(unit, byUnit);
        }

        public static bool IsByCounterAttackUnit(this UnitTB unit, UnitTB byUnit)
        {
            return UnitTBPatch.IsByCounterAttackUnit(unit, byUnit);
        }

        public static void ClearByCounterAttackUnit(this UnitTB unit)
        {
            UnitTBPatch.ClearByCounterAttackUnit(unit);
        }

        /// <summary>
        /// 获取角色的天赋
        /// </summary>
        public static void GetTalentResultParts(this UnitTB unit, TalentEffect effect, List<TalentResultPart> resultParts)
        {
            resultParts.Clear();
            CharacterData data = unit.characterData;
            for (int i = 0; i < data.TalentList.Count; i++)
            {
                int talentID = data.TalentList[i];
                TalentNewDataNode talentData = Game.TalentNewData.GetTalentData(talentID);
         

                if (talentData != null)
                {
            
                    for (int j = 0; j < talentData.m_cEffetPartList.Count; j++)
                    {
                        TalentResultPart talentResultPart = talentData.m_cEffetPartList[j];
                        if (talentResultPart != null && talentResultPart.m_TalentEffect == effect)
                        {
                            resultParts.Add(talentResultPart);
                        }
                    }
                }
            }
        }

   

        /// <summary>
        /// True only when the unit has a neigong and no absolute Neigong debuff applies for the
        /// given ability. Every neigong condition loop in this class is guarded by this check.
        /// </summary>
        public static bool IsNeigongRunning(this UnitTB __instance, UnitAbility currentAbility)
        {
            return __instance.unitNeigong != null && !__instance.GetEffectPartAbsoluteDebuff(_EffectPartType.Neigong, currentAbility);
        }

        /// <summary>
        /// 获得BUFF 和 地格BUFF
        /// </summary>
        /// <param name="result"></param>
        /// <param name="typePart"></param>
        /// <param name="uAb"></param>
        public static void GetAbsoluteBuffEffectPartsUnitTile(this UnitTB __instance, List<EffectPart> result, _EffectPartType typePart, UnitAbility uAb)
        {
            // Appends to the caller's list without clearing it. Unit-owned parts come first, then
            // aura parts from the occupied tile, which is skipped when the unit has no tile.
            __instance.GetAbsoluteBuffEffectPart(result, typePart, uAb);

            if (__instance.occupiedTile != null)
            {
                __instance.GetTileAbsoluteBuffEffectPart(__instance.occupiedTile, result, typePart);
            }
           
        }

        /// <summary>
        /// 初始化 - 获得武功BUFF
        /// </summary>
        /// <param name="result"></param>
        /// <param name="uAb"></param>
        public static void GetAbsoluteBuffEffectPart(this UnitTB __instance, List<EffectPart> result, _EffectPartType typePart, UnitAbility currentAbility)
        {
            // Neigong conditions are only consulted while the neigong runs. Normal conditions are
            // always consulted, followed by chained-ability and equipment conditions, so parts
            // appear in that order in the result.
            if (__instance.IsNeigongRunning(currentAbility))
            {
                for (int i = 0; i < __instance.unitNeigongConditionList.Count; i++)
                {
                    __instance.unitNeigongConditionList[i].GetAbsoluteEffectParts(result, __instance, typePart);
                }
            }

            for (int i = 0; i < __instance.unitConditionList.Count; i++)
            {
                __instance.unitConditionList[i].GetAbsoluteEffectParts(result, __instance, typePart);
            }

            GetUnitAbilityAbsoluteBuffEffectPart(__instance, result, typePart, currentAbility);
        }

        /// <summary>
        /// 获取角色身上的装备
        /// </summary>
        public static void GetUnitAbilityAbsoluteBuffEffectPart(this UnitTB __instance, List<EffectPart> result, _EffectPartType typePart,UnitAbility uAb)
        {
          
            //获得装备BUFF
            var conditions = CollectionPool<List<int>, int>.Get();
            // Chained ability ids go in before equipment ids, so the same condition id from both
            // sources is processed twice and adds its parts twice. The list comes from a pool and
            // is handed back at the end of the method.
            if (uAb != null && uAb.chainedAbilityIDList.Count > 0)
            {
                conditions.AddRange(uAb.chainedAbilityIDList);       
            }

            conditions.AddRange(__instance.GetEquipCondition());

  

            for (int k = 0; k < conditions.Count; k++)
            {
                // An id of 0 is skipped without a lookup. An id that has no node is logged and
                // skipped.
                if (conditions[k] == 0)
                {
                    continue;
                }

                ConditionNode conditionNode = Heluo.Wulin.Game.g_BattleControl.m_battleAbility.GetConditionNode(conditions[k]);

                if (conditionNode == null)
                {
                    UnityEngine.Debug.LogError(conditions[k] + " 狀態找不到");
                    continue;
                }

                // Only Passive conditions give absolute parts here. EffectPartAfterUseAbility
                // walks the same ids without this filter.
                if (conditionNode.m_iCondType != _ConditionType.Passive)
                {
                    continue;
                }


                conditionNode.GetAbsoluteEffectParts(result, __instance, typePart);
            }

            CollectionPool<List<int>, int>.Release(conditions);
        }

        public static void GetTileAbsoluteBuffEffectPart(this UnitTB __instance, Tile tile, List<EffectPart> result, _EffectPartType typePart)
        {
            // The faction used for friend checks comes from the unit if there is one, otherwise
            // from the tile's occupant, otherwise it stays 100.
            int iFaction = 100;
            if (__instance != null)
            {
                iFaction = __instance.factionID;
            }
            else if (tile.unit != null)
            {
                iFaction = tile.unit.factionID;
            }

            for (int i = 0; i < tile.AurasUnitList.Count; i++)
            {
                UnitTB aurasUnitTB = tile.AurasUnitList[i];
                // An aura owner standing on the queried tile is skipped, and so is the queried
                // unit itself, so a unit never receives its own aura through this path.
                if (tile == aurasUnitTB.occupiedTile)
                {
             
                    continue;
                }

                if (__instance != null && __instance == aurasUnitTB)
                {
                  
                    continue;
                }

                // The distance from the tile to the aura owner is passed on as iRange. Only
                // positive distances reach GetAurasAbsoluteBuffEffectPart, which is consistent
                // with the same-tile skip above.
                int iRange = GridManager.Distance(tile, aurasUnitTB.occupiedTile);
                if (iRange > 0)
                {
                
                    aurasUnitTB.GetAurasAbsoluteBuffEffectPart(result, typePart, iRange, iFaction);
                }
            }
        }

        /// <summary>
        /// 光环
        /// </summary>
        /// <param name="result"></param>
        public static void GetAurasAbsoluteBuffEffectPart(this UnitTB __instance, List<EffectPart> result, _EffectPartType typePart, int iRange, int iTileUnitFactionID)
        {
            // Friendship is computed once against the faction of the unit on the tile. Every
            // condition then picks friend-side or foe-side aura parts from it.
            bool bFriend = __instance.CheckFriendFaction(iTileUnitFactionID);
            // A null ability is passed because aura checks are not tied to any ability in use.
            if (__instance.IsNeigongRunning(null))
            {
                for (int i = 0; i < __instance.unitNeigongConditionList.Count; i++)
                {
                    __instance.unitNeigongConditionList[i].GetAurasAbsoluteEffectParts(result, __instance, typePart, bFriend, iRange);
                }
            }

            for (int i = 0; i < __instance.unitConditionList.Count; i++)
            {
                __instance.unitConditionList[i].GetAurasAbsoluteEffectParts(result, __instance, typePart, bFriend, iRange);
            }
        }

        public static bool CheckRandomDblAttack(this UnitTB __instance, UnitAbility uab, out UnitAbility toUseAbility, out List<Tile> targetTileList)
        {
            // Only tiles from the last attack that suit the ability's target type are kept. Both
            // out parameters are assigned before any return, so callers can read them even on a
            // false result.
            targetTileList = __instance.FilterTileByAbilityTargetType(__instance.lastAttackTileList, uab);
            toUseAbility = null;

            if (targetTileList.Count <= 0)
            {
                return false;
            }

            // The pooled list is released on both the empty path and the normal path.
            var result = CollectionPool<List<EffectPart>, EffectPart>.Get();

            __instance.GetAbsoluteBuffEffectPartsUnitTile(result, _EffectPartTypeEx.RandomDblAttack.GetValue(), uab);
            if (result.IsNullOrEmpty())
            {
                CollectionPool<List<EffectPart>, EffectPart>.Release(result);
                return false;
            }


            bool bRet = false;
            // Each RandomDblAttack part gets its own roll. The loop stops at the first success, so
            // with two 50% parts the overall chance is 75%.
            foreach (EffectPart effectPart in result)
            {

                if (__instance.CheckRandomDblAttack(out toUseAbility, effectPart))
                {
                    bRet = true;
                    break;
                }
            }
            CollectionPool<List<EffectPart>, EffectPart>.Release(result);
            return bRet;
        }

        public static bool CheckRandomDblAttack(this UnitTB __instance, out UnitAbility toUseAbility, EffectPart effectPart)
        {
            // m_iValue1 is read as a percentage. 30 becomes 0.3, a 30% chance, while 150 clamps to
            // 1 and always succeeds and any value of 0 or less never does.
            float f = effectPart.m_iValue1;
            f = Mathf.Clamp(f * 0.01f, 0f, 1f);
            toUseAbility = null;

   
            if (UnityEngine.Random.Range(0f, 1f) < f)
            {
                // m_iValue2 chooses the pool: 0 picks from the character's routines, 1 from the
                // unit's abilities, and 2 from routines whose skill id is not in abilityIDList. An
                // m_iValueLimit other than -1 narrows the pool by routine type or weapon type.
                if (effectPart.m_iValue2 == 0)
                {
                    /** 随机目前是选择 套数 **/
                    List<NpcRoutine> routines = __instance.characterData.RoutineList;

                    if (effectPart.m_iValueLimit != -1)
                    {
                        // FindAll builds a new list, so the filter never changes
                        // characterData.RoutineList.
                        routines = routines.FindAll(x => (int)x.m_Routine.m_RoutineType == effectPart.m_iValueLimit);
                    }

                    // A null pick, which happens when no routine is left after filtering, turns an
                    // already successful roll into a false result.
                    NpcRoutine routine = Utility.GetRandomElement(routines);
                    if (routine == null)
                    {
                        return false;
                    }
                    toUseAbility = AbilityManagerTB.GetUnitAbility(routine.iSkillID);
                    if (toUseAbility == null)
                    {               
                        Log.Error("找不到技能 : " + routine.iSkillID.ToString());
                        return false;
                    }
                }
                else if (effectPart.m_iValue2 == 1)
                {
                    /** 随机目前是选择 武器类型  !! 手动攻击Dbl会报错请千万不要设置非攻击类型的武功。 */
                    List<UnitAbility> abilities = __instance.unitAbilityList;

                    if (effectPart.m_iValueLimit != -1)
                    {
                        // The filter compares the weapon type as an int against m_iValueLimit.
                        abilities = abilities.FindAll(x => (int)x.GetWeaponType() == effectPart.m_iValueLimit);
                    }

                    toUseAbility = abilities.GetRandomElement();
                    if (toUseAbility == null)
                    {         
                        return false;
                    }
                }
                else if (effectPart.m_iValue2 == 2)
                {
                    /** 随机目前是选择 不是套数里面的技能 */

                    List<NpcRoutine> list = __instance.characterData.RoutineList.FindAll(x => !__instance.abilityIDList.Contains(x.iSkillID));

                    if (effectPart.m_iValueLimit != -1)
                    {
                        list = list.FindAll(x => (int)x.m_Routine.m_RoutineType == effectPart.m_iValueLimit);
                    }

                    NpcRoutine routine = Utility.GetRandomElement(list);
                    if (routine == null)
                    {
                        return false;
                    }
                    toUseAbility = AbilityManagerTB.GetUnitAbility(routine.iSkillID);
                    if (toUseAbility == null)
                    {

                        Log.Error("找不到技能 : " + routine.iSkillID.ToString());
                        return false;
                    }
                }


                // The battle message and the overlay use only the first effect string. If the list
                // is empty, the attack still counts as triggered but nothing is shown.
                List<string> effectString = __instance.GetEffectString(_EffectPartTypeEx.RandomDblAttack.GetValue());

                if (effectString.Count > 0)
                {
                    UINGUI.BattleMessage(string.Format(Game.StringTable.GetString(260030), effectString[0], "二次攻击"));
                    new EffectOverlay(__instance.thisT.position + new Vector3(0f, 1.5f, 0f), effectString[0], _OverlayType.ParentedUI, 0f);
                }

 

                return true;
            }

            return false;

        }
        /// <summary>
        /// When no tile is left, the private ActionComplete runs after 0.2 seconds to close the
        /// action. Otherwise an instance typed Skill_RandomDoubleAttack pays SP and starts
        /// AttackRoutineSkill as a coroutine on the unit itself.
        /// </summary>
        public static void DoubleRandomAttack(this UnitTB __instance, UnitAbility uab, List<Tile> targetTileList)
        {
            UnityEngine.Debug.LogWarning("DoubleRandomAttack");
            Traverse t = __instance.GetTraverse();
            if (targetTileList.Count <= 0)
            {
                UnityEngine.Debug.LogWarning("No Tile Cancel DoubleRandomAttack");
                IEnumerator enumerator = t.Method("ActionComplete", 0.2f).GetValue<IEnumerator>();
                __instance.StartCoroutine(enumerator);

                return;
            }

            // Only source, type and ability are set here. AttackRoutineSkill clones this instance
            // once for each target.
            AttackInstance attInstance = new AttackInstance();
            attInstance.srcUnit = __instance;
            attInstance.type = _AttackTypeEx.Skill_RandomDoubleAttack.GetValue();
            attInstance.unitAbility = uab;

            __instance.AttackCostSP(attInstance);

            __instance.StartCoroutine(__instance.AttackRoutineSkill(targetTileList, attInstance));
        }

        /// <summary>
        /// Subtracts the ability cost from SP and adds the full cost to both the total and per-turn
        /// SP counters. Example: SP 10 and cost 15 leave -5, both counters grow by 15, and
        /// ShowSpLow then clamps SP to 0 and marks the attack as out of AP.
        /// </summary>
        public static void AttackCostSP(this UnitTB __instance, AttackInstance attackInstance)
        {
            int abilityCost = __instance.GetAbilityCost(attackInstance.unitAbility);
            __instance.SP -= abilityCost;
            __instance.AddBattleActions(Z_XiakePre_Pllugin.Common.BattleActions.NumberOfSpCost, abilityCost);
            __instance.AddBattleActions(Z_XiakePre_Pllugin.Common.BattleActions.TurnNumberOfSpCost, abilityCost);
            // The SP display is updated with the raw, possibly negative value before ShowSpLow
            // clamps it.
            __instance.UpdateInternalForceEffectCompare();
            
            __instance.ShowSpLow(attackInstance);
        }


        public static void UpdateInternalForceEffectCompare(this UnitTB __instance)
        {
            __instance.GetTraverse().Method("UpdateEffectCompare", new object[]
                    {
            _EffectPartType.SP,
            __instance.SP,
            __instance.GetFullSP()

                    }).GetValue();//内力锁定动画
        }

        /// <summary>
        /// Acts only on negative SP. It resets SP to 0, shows the OutOfAP overlay and sets outofAP
        /// on the given attack instance.
        /// </summary>
        public static void ShowSpLow(this UnitTB __instance, AttackInstance attackInstance)
        {
            if (__instance.SP < 0)
            {
                __instance.SP = 0;
                new EffectOverlay(__instance.thisT.position + new Vector3(0f, 0.5f, 0f), string.Empty, _OverlayType.OutOfAP, 0f);
                attackInstance.outofAP = true;
            }
             
        }



        /// <summary>
        /// Returns the iterator without running it. Nothing happens until a caller starts it as a
        /// coroutine, either on the unit or through CoroutineUtil.
        /// </summary>
        public static IEnumerator AttackRoutineSkill(this UnitTB __instance, List<Tile> list, AttackInstance attackInstance)
        {
            return AttackRoutineSkill_Patch(__instance, list, attackInstance);
        }

        /// <summary>
        /// AttackRoutineSkill sets this to the attacker's tile just before sorting the targets. It
        /// is shared across all units, so it always holds the base of the most recent sort.
        /// </summary>
        static Tile tileCompareBase = null;
        /// <summary>
        /// Sorts farther tiles first. With the base at distance 3 from tile_a and 1 from tile_b,
        /// the result is -1 and tile_a comes before tile_b. Tiles that are null or have no unit
        /// compare as equal to everything.
        /// </summary>
        static int CompareTileDistFunc(Tile tile_a, Tile tile_b)
        {
            if (tile_a == null)
                return 0;
            if (tile_a.unit == null)
                return 0;
            if (tile_b == null)
                return 0;
            if (tile_b.unit == null)
                return 0;
            int dist_a = GridManager.Distance(tileCompareBase, tile_a);
            int dist_b = GridManager.Distance(tileCompareBase, tile_b);
            if (dist_a > dist_b)
                return -1;
            else if (dist_a < dist_b)
                return 1;
            return 0;
        }

        /// <summary>
        /// Calls the private ActionComplete with the delay and returns its iterator, which the
        /// caller must start.
        /// </summary>
        public static IEnumerator ActionComplete(this UnitTB __instance, float delay)
        {
            return __instance.GetTraverse().Method("ActionComplete", new object[]
                {
            delay

            }).GetValue<IEnumerator>();
        }

        /// <summary>
        /// Returns the private ChargeMove iterator for the given tile. AttackRoutineSkill starts it
        /// and then polls bSpeicalAction.
        /// </summary>
        public static IEnumerator ChargeMove(this UnitTB __instance, Tile chargeTile)
        {
            return __instance.GetTraverse().Method("ChargeMove", new object[]
                {
            chargeTile

            }).GetValue<IEnumerator>();
        }

        /// <summary>
        /// Removes only the first matching reference from unitConditionList. Neigong conditions are
        /// left alone.
        /// </summary>
        public static void RemoveCondition(this UnitTB __instance, ConditionNode conditionNode)
        {
            __instance.unitConditionList.Remove(conditionNode);
        }
        public static void Stealth(this UnitTB __instance)
        {
            // Needs more than one unit returned by GetAllFriend for the faction, and does nothing
            // if the unit is already stealthed. While bStealth stays true, IsCanCounterAttack
            // refuses counters by this unit.
            if (UnitControl.GetAllFriend(__instance.factionID).Count > 1 && !__instance.bStealth)
            {
                __instance.bStealth = true;
                GameObject original = (Resources.Load("BattleField/TalentStealth", typeof(GameObject)) as GameObject);
                Traverse t = __instance.GetTraverse();
                // The stealth effect is parented to the unit and stored in the private goStealth
                // field.
                GameObject gameObject = (UnityEngine.Object.Instantiate(original) as GameObject);
                gameObject.transform.parent = __instance.transform;
                t.Field("goStealth").SetValue(gameObject);
                new EffectOverlay(__instance.thisT.position + new Vector3(0f, 1.5f, 0f), "隐匿", _OverlayType.ParentedUI, 0f);
            }
        }
        /// <summary>
        /// Main attack sequence shared by normal attacks and every extra attack in this class. Its
        /// steps run in a fixed order: turn toward the targets, clone and process each target, wait
        /// for preemptive counters, play the skill, grant experience, wait for the unit to leave
        /// its action, then update counters and events. Each yield hands control back to Unity for
        /// a frame or a timed wait.
        /// </summary>
        private static IEnumerator AttackRoutineSkill_Patch(UnitTB __instance, List<Tile> targetTileList, AttackInstance attInstance)
        {
            Traverse t = __instance.GetTraverse();
      

            //当前为null的变得不为null   防止BUG
            t.Field("lastAttackInstance").SetValue(attInstance);
            // Only Normal attacks wait for ActionCommenced. Extra attacks such as ShouZhu, assist
            // counter and random double attack start at once.
            if (attInstance.type == _AttackType.Normal)
            {

                while (!GameControlTB.ActionCommenced())
                {
                    yield return null;
                }

                Debug.LogWarning(__instance.unitName + " AttackRoutineSkill actionInProgress = true");
            }

            // The current ability user is published globally before any counter changes, so
            // handlers triggered further down can read it.
            BattleGlobalVariable.Instance.SetCurrentAbilityUser_Instance(__instance, attInstance);
            if (attInstance.type == _AttackType.Normal)
            {
                __instance.AddBattleActions(Z_XiakePre_Pllugin.Common.BattleActions.NumberOfNormalAttack, 1);
                __instance.AddBattleActions(Z_XiakePre_Pllugin.Common.BattleActions.TurnNumberOfNormalAttack, 1);
            }
            // The stored move tile count is added to NumberOfMove on every run, extra attacks
            // included.
            var MoveTileCount = __instance.GetMoveTileCount();
            __instance.AddBattleActions(Z_XiakePre_Pllugin.Common.BattleActions.NumberOfMove, MoveTileCount);
            
            __instance.bAttackPlus = false;
            t.Field("bSteal").SetValue(false);
            // 360 works as an unset marker. If no target tile has a unit, the angle stays 360 and
            // the check below assigns the unchanged rotation, so no turn happens.
            float turnAngle = 360f;
            Transform thisT = __instance.thisT;
            Quaternion lookRotation = thisT.rotation;

            //动画转向    多个地格则旋转幅度最小的 假如本身占地格则临时为0度防止旋转动画
            if (targetTileList.Count > 1)
            {
                // For several targets the unit turns toward whichever one needs the smallest turn.
                // Each target found is marked bBeTarget. Meeting the unit's own tile cancels
                // turning and stops the scan, so tiles after it are not marked.
                foreach (Tile tile in targetTileList)
                {
                    if (!(tile == null) && !(tile.unit == null))
                    {

                        if (tile.unit == __instance)
                        {
                            turnAngle = 0;
                            lookRotation = thisT.rotation;
                            break;
                        }

                        Quaternion quaternion = Quaternion.LookRotation(tile.pos - thisT.position);
                        float angle = Quaternion.Angle(thisT.rotation, quaternion);
                        if (angle < turnAngle)
                        {
                            lookRotation = quaternion;
                            turnAngle = angle;
                        }
                        tile.unit.bBeTarget = true;
                    }
                }
            }
            else if (targetTileList.Count == 1)
            {

                // A single target is not marked bBeTarget. Targeting oneself keeps the current
                // facing.
                if (targetTileList[0].unit == __instance)
                {
                    turnAngle = 0;
                    lookRotation = thisT.rotation;
                }
                else
                {
                    lookRotation = Quaternion.LookRotation(targetTileList[0].pos - thisT.position);
                    turnAngle = Quaternion.Angle(thisT.rotation, lookRotation);
                }
            }

            //旋转不到5度则直接旋转
            if (turnAngle < 5f || turnAngle >= 360f)
            {
                // Small turns, or none at all, are applied in one step without animation.
                thisT.rotation = lookRotation;
            }
            else
            {
                // Slerps toward the target each frame. Example: rotateSpeed 10 at 0.016 s per
                // frame gives a factor of 0.16. The 0.05 floor makes sure every frame makes
                // progress. The loop snaps into place once within 2 degrees or after 0.5 seconds.
                float time = 0f;
                do
                {
                    time += Time.deltaTime;
                    float slerpFactor = Time.deltaTime * t.Field("rotateSpeed").GetValue<float>();
                    slerpFactor = Mathf.Clamp(slerpFactor, 0.05f, 1f);
                    thisT.rotation = Quaternion.Slerp(thisT.rotation, lookRotation, slerpFactor);

                    if (Quaternion.Angle(thisT.rotation, lookRotation) < 2f || time > 0.5f)
                    {
                        thisT.rotation = lookRotation;
                        break;
                    }
                    yield return null;
                }
                while (time <= 0.5f);
            }


      

            // The talent skill rate is set on the template instance before cloning, so every
            // per-target clone carries it.
            attInstance.fTalentSkillRate = __instance.TalentLessMoney();
            //按顺序来
            List<AttackInstance> collection = new List<AttackInstance>();
            tileCompareBase = __instance.occupiedTile;

            // List.Sort reorders the caller's list in place, so the list handed in comes back
            // sorted farthest first.
            targetTileList.Sort(CompareTileDistFunc);
            foreach (Tile tile in targetTileList)
            {
                if (!(tile == null) && !(tile.unit == null))
                {
                    // Each target gets its own clone, so results from Process for one target stay
                    // separate from the others.
                    AttackInstance attackInstance = attInstance.Clone();


                    attackInstance.Process(tile.unit);

                    collection.Add(attackInstance);
                    //记录当前攻击人
                    __instance.RecordCurrentAttack(attackInstance.protect ? attackInstance.protectUnit : attackInstance.targetUnit, attackInstance);


                    //攻击发动事件
                    FieldInfo eventField = __instance.GetType().GetField("onAttackS", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    // The static onAttackS delegate is read through reflection on each target.
                    // Missing pieces are logged and only block the event, not the attack.
                    if (eventField == null)
                    {
                        Log.Error("eventField is null");
                    }

                    var eventInfo = eventField?.GetValue(null);

                    if (eventInfo == null)
                    {
                        Log.Error("eventInfo is null");
                    }

                    var eventRaiseMethod = eventInfo?.GetType().GetMethod("Invoke");
                    if (eventRaiseMethod == null)
                    {
                        Debug.LogError("eventRaiseMethod is null");
                    }

                    // Healing instances never raise the attack event.
                    if (eventInfo != null && eventRaiseMethod != null && !attackInstance.heal)
                    {
                        eventRaiseMethod.Invoke(eventInfo, new object[] { __instance, tile.unit });
                    }
                    // One queued action is added per processed target. The total decides below
                    // whether the routine goes on or ends at once.
                    __instance.actionQueued++;                       
                }
            }

            // Clears the target marks that the rotation step set, including those of tiles that
            // were not processed.
            foreach (Tile tile in targetTileList)
            {
                if (!(tile == null) && !(tile.unit == null))
                {
                    tile.unit.bBeTarget = false;
                }
            }

            // With nothing queued, a negative count is reset to 0 and ActionComplete ends the
            // action after 0.26 seconds, so no animation, experience or counters follow.
            if (__instance.actionQueued <= 0)
            {
                __instance.actionQueued = 0;
                CoroutineUtil.Start(__instance.ActionComplete(0.26f));
                yield break;
            }

           
            //远程冲锋技能
            if (collection.Count > 0 && __instance.bCharge)
            {

                // Charge attacks move the unit first and poll bSpeicalAction every 0.1 seconds
                // until the move finishes. Then the charge state is reset, every target turns
                // toward the attacker and the attacker faces the first target.
                __instance.StartCoroutine(__instance.ChargeMove(__instance.tChargeToTile));
                while (__instance.bSpeicalAction)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                __instance.bCharge = false;
                __instance.tChargeToTile = null;
                foreach (AttackInstance attackInstance in collection)
                {
                    attackInstance.targetUnit.RotateToUnit(attackInstance.srcUnit);
                }



                collection[0].srcUnit.RotateToUnit(collection[0].targetUnit);
            }
            // Stored before the preemptive checks, so assist and counter logic started from here
            // can see which units this attack already targets.
            __instance.SetCurAttackInstances(collection);
            int preemptiveCount = 0;
            int actionQueuedCached = __instance.actionQueued;
            foreach (AttackInstance item in collection)
            {
                // The checks short-circuit, so CheckPreemptiveAttack, which changes the instance,
                // only runs for counterable instances whose target has an absolute
                // PreemptiveAttack buff.
                if (item.counterattack
                    && item.targetUnit.GetUnitTileAbsoluteBuff((_EffectPartType)_EffectPartTypeEx.PreemptiveAttack, null) 
                    && CheckPreemptiveAttack(item.targetUnit, item) )
                {

                    preemptiveCount++;
                }
            }
            if (preemptiveCount > 0)
            {
                // Raises the queue by the number of preemptive counters and waits until it falls
                // back to the cached value. Example: 2 queued plus 1 preemptive gives 3, and the
                // wait lasts until it drops back to 2.
                __instance.actionQueued += preemptiveCount;

                while (__instance.actionQueued > actionQueuedCached)
                {
                    yield return null;
                }

                // If a preemptive counter destroyed the attacker, the queue is cleared and the
                // action ends before the skill plays.
                if (__instance.IsDestroyed())
                {
                    __instance.actionQueued = 0;
                    CoroutineUtil.Start(__instance.ActionComplete(0.26f));
                    yield break;
                }
            }


            if (attInstance.unitAbility.skillIDList.Count > 1)
            {
                // With several skill effects, one is chosen at random. The int overload of
                // Random.Range excludes its maximum, so the index runs from 0 to Count-1.
                int index = UnityEngine.Random.Range(0, attInstance.unitAbility.skillIDList.Count);

                int skillID = attInstance.unitAbility.skillIDList[index];

                __instance.animationTB.PlaySkill(skillID, collection);
            }
            else
            {
                __instance.animationTB.PlaySkill(attInstance.unitAbility.skillID, collection);
            }
          

     

            // Experience goes only to non-item skills outside DLC mode, and only when the ability
            // matches one of the character's routines.
            if (!attInstance.unitAbility.bItemSkill && !GameGlobal.m_bDLCMode)
            {
                NpcRoutine routineData = __instance.characterData.GetRoutineData(attInstance.unitAbility.ID);
                if (routineData != null)
                {
                    int routineExp = __instance.GetRoutineMartialAttack(attInstance.unitAbility.ID);
                    // Cooldown scales the gain. With cdDuration 2 and a base of 10, the gain is
                    // (0.5*2+1)*10 = 20. Zero or more levels gained shows the experience message,
                    // and a positive count also shows the two level-up messages.
                    routineExp = Mathf.RoundToInt((0.5f * (float)attInstance.unitAbility.cdDuration + 1f) * (float)routineExp);
                    int levelsGained = NPC.m_instance.SetRoutineExp(__instance.characterData, attInstance.unitAbility.ID, routineExp);
                    if (levelsGained >= 0)
                    {
                        UINGUI.BattleMessage(string.Format(Game.StringTable.GetString(260016), __instance.unitName, attInstance.unitAbility.name, routineExp.ToString()));
                    }
                    if (levelsGained > 0)
                    {
                        
                        UINGUI.BattleMessage(string.Format(Game.StringTable.GetString(260017)
                            , __instance.unitName
                            , attInstance.unitAbility.name
                            , __instance.GetRoutineLv(attInstance.unitAbility.ID).ToString()
                            ));

                        UINGUI.BattleMessage(string.Format(Game.StringTable.GetString(260018), __instance.unitName, routineData.GetLvUpString(levelsGained)));

                    }
                }
            }

            // Conditions that attacks remove are dropped only for Normal or Special effect types.
            if (attInstance.unitAbility.GetEffectType() == _EffectType.Normal || attInstance.unitAbility.GetEffectType() == _EffectType.Special)
            {
                t.Method("RemoveConditionByAttack").GetValue();
            }
            // Waits frame by frame until the unit is out of its action, so the counters and events
            // below follow the skill's resolution.
            while (__instance.InAction())
            {
                yield return null;
            }
            __instance.AddBattleActions(Z_XiakePre_Pllugin.Common.BattleActions.NumberOfAttack, 1);
            __instance.AddBattleActions(Z_XiakePre_Pllugin.Common.BattleActions.TurnNumberOfAttack, 1);
            // The first per-target instance is published as the global current attack.
            BattleGlobalVariable.Instance.CurrentAttackInstance = collection[0];
            if (!attInstance.unitAbility.bItemSkill)
            {
                // Item skills skip the after-use-ability event.
                BattleEventTrigger.Instance.OnAfterUseAbility(__instance, collection);
            }
            // The last-attack records are written here, after the action, keyed on the protector
            // when there is one.
            foreach (AttackInstance item in collection)
            {
                //记录当前攻击人
                __instance.RecordLastAttack(item.protect ? item.protectUnit : item.targetUnit, item);
            }
            BattleGlobalVariable.Instance.ClearPerUnitTurn();
            // Recomputes parts whose accumulate type falls in the CompareTargetMaxHp to
            // CompareTargetDefCounterRate range. The condition count is cached when the loop
            // starts.
            for (int i = 0, count = __instance.unitConditionList.Count; i < count; i++)
            {
                ConditionNode conditionNode = __instance.unitConditionList[i];
                for (int j = 0, ccount = conditionNode.m_effectPartList.Count; j < ccount; j++)
                {
                    EffectPart effectPart = conditionNode.m_effectPartList[j];
                    if (effectPart.m_effectAccumulateType >= _EffectAccumulateTypeEx.CompareTargetMaxHp.GetValue()
                        && effectPart.m_effectAccumulateType <= _EffectAccumulateTypeEx.CompareTargetDefCounterRate.GetValue())
                    {
                        //可能重置成0，需要系统再度update
                        t.Method("CalculateEffectPart", new object[]
                        {
                        effectPart,
                        0

                        }).GetValue();
                    }
                }
            }
            yield break;
        }








        /// <summary>
        /// Runs the RandomTarget pattern over neigong conditions (only while the neigong runs),
        /// normal conditions, and chained-ability and equipment conditions. Returns true if any of
        /// them fired. Unlike GetUnitAbilityAbsoluteBuffEffectPart, it uses a fresh list and does
        /// not filter for Passive.
        /// </summary>
        public static bool EffectPartAfterUseAbility(this UnitTB __instance, _EffectPartType typePart, UnitAbility currentAbility, List<AttackInstance> attackInstances)
        {
            bool actived = false;

            if (__instance.IsNeigongRunning(currentAbility))
            {
                for (int i = 0; i < __instance.unitNeigongConditionList.Count; i++)
                {
                    var conditionNode = __instance.unitNeigongConditionList[i];
                    bool isActive = false;

                    if (CheckEffectPartList(conditionNode.m_effectPartList, typePart, __instance, attackInstances, conditionNode.m_strName))
                    {
                        isActive = true;
                        actived = true;
                    }
                }
            }

            for (int i = 0; i < __instance.unitConditionList.Count; i++)
            {
                var conditionNode = __instance.unitConditionList[i];
                bool isActive = false;

                if (CheckEffectPartList(conditionNode.m_effectPartList, typePart, __instance, attackInstances, conditionNode.m_strName))
                {
                    isActive = true;
                    actived = true;
                }

            }


            // Chained ability ids come first, then equipment. Zero ids and unknown ids are skipped
            // as in the absolute-buff gathering.
            List<int> conditions = new List<int>();
            if (currentAbility != null && currentAbility.chainedAbilityIDList.Count > 0)
            {
                conditions.AddRange(currentAbility.chainedAbilityIDList);
            }

            conditions.AddRange(__instance.GetEquipCondition());

            for (int k = 0; k < conditions.Count; k++)
            {
                if (conditions[k] == 0)
                {
                    continue;
                }

                ConditionNode conditionNode = Heluo.Wulin.Game.g_BattleControl.m_battleAbility.GetConditionNode(conditions[k]);

                if (conditionNode == null)
                {
                    UnityEngine.Debug.LogError(conditions[k] + " 狀態找不到");
                    continue;
                }

          

                bool isActive = false;
                if (CheckEffectPartList(conditionNode.m_effectPartList, typePart, __instance, attackInstances, conditionNode.m_strName))
                {
                    isActive = true;
                    actived = true;
                }
            }

            return actived;
        }


        /// <summary>
        /// 根据目标类型  + 判断条件 确认是否随机目标打开
        /// </summary>
        /// <returns></returns>
        private static bool CheckEffectPartList(List<EffectPart> m_effectPartList, _EffectPartType typePart, UnitTB __instance, List<AttackInstance> attackInstances, string conditionName)
        {
            bool isActive = false;
            if (m_effectPartList.IsNullOrEmpty())
            {
                return isActive;
            }

            if (m_effectPartList[0].m_effectPartType == _EffectPartTypeEx.RandomTarget.GetValue() && m_effectPartList[1].m_effectPartType == typePart)
            {
                Log.Error("RandomTarget : " + typePart);
                EffectPart effectPart = m_effectPartList[0];
                int targetCount = Mathf.Min(attackInstances.Count, effectPart.m_iValue1);
                Log.Error("RandomTarget  targetCount : " + targetCount);
                var resultTargetList = CollectionPool<List<AttackInstance>, AttackInstance>.Get();

                // The pooled list is filled through GetRandomElements and released once the
                // effects have been applied.
                attackInstances.GetRandomElements(ref resultTargetList, targetCount);

                foreach (AttackInstance attackInstance in resultTargetList)
                {
                    __instance.EffectPartAfterSuccess(typePart, attackInstance.unitAbility, attackInstance.targetUnit);
                }
                CollectionPool<List<AttackInstance>, AttackInstance>.Release(resultTargetList);

                isActive = true;

            }

            return isActive;
        }
        /// <summary>
        /// Restores move and attack allowances to their per-turn values, clears the moved and
        /// attacked flags, and registers the unit with UnitControl for one more move.
        /// </summary>
        public static void ActionAgain(this UnitTB __instance)
        {
            __instance.moveRemain = __instance.GetMovePerTurn();
            __instance.attackRemain = __instance.GetAttackPerTurn();
            __instance.moved = false;
            __instance.attacked = false;
            UnitControl.OneMoreMoveUnit(__instance);
        }

        /// <summary>
        /// Rebuilds each ability from config and range bonuses. Afterwards it refreshes aura ranges
        /// if the counter ability's range changed, since aura conditions depend on it.
        /// </summary>
        public static void UpdateAbility(this UnitTB __instance)
        {
            int range = 0;

            // The counter ability's range before the update is the baseline. A changed range after
            // the loop triggers the aura refresh.
            var counterAbility = __instance.GetCounterAbility();
            range = counterAbility?.range ?? 0;

            bool setAurasUpdate = false;


            for (int j = 0, m = __instance.unitAbilityList.Count; j < m; j++)
            {
                UnitAbility ability = __instance.unitAbilityList[j];


                bool setAurasUpdateIn = false;
                if (ability == counterAbility)
                {
                    range = ability.range;
                    setAurasUpdateIn = true;
                }

                // Matches config rows whose Id divided by 100 equals the ability ID. Integer
                // division makes rows 12301 and 12345 both apply to ability 123.
                var config = Z_XiaPre_Plugin.DataManager.FindAll<DLC_RoutineNewDataExtension>(x => x.Id/100 == ability.ID);
    
                if (!config.IsNullOrEmpty())
                {
                    // The entry is replaced by a fresh ability from AbilityManagerTB, which drops
                    // earlier config changes. Faction and current cooldown are carried over from
                    // the old object.
                    __instance.unitAbilityList[j] = AbilityManagerTB.GetUnitAbility(ability.ID);
         
                    __instance.unitAbilityList[j].factionID = ability.factionID;
                    __instance.unitAbilityList[j].cooldown = ability.cooldown;
                    ability = __instance.unitAbilityList[j];


                    foreach (var item in config)
                    {
                   
                        // Each row applies only when its condition passes for this unit id. Rows
                        // apply in list order, so later rows work on values already changed by
                        // earlier ones.
                        if (item.CheckCondition(__instance.iUnitID))
                        {
                   
                            // "none" and -1 mark fields that the row leaves unchanged.
                            if (item.m_strRoutineName != "none")
                            {
                                ability.name = item.m_strRoutineName;
                            }

                            if (item.m_strSkillIconName != "none")
                            {
                                ability.iconName = item.m_strSkillIconName;
                            }

                            if (item.m_bNeedToSelectTarget != -1)
                            {
                                ability.requireTargetSelection = item.m_bNeedToSelectTarget == 1;
                            }

                            if (item.m_iSkillType != -1)
                            {
                                ability.effectType = (_EffectType)item.m_iSkillType;
                            }

                            if (item.m_iTargetType != -1)
                            {
                                ability.targetType = (_AbilityTargetType)item.m_iTargetType;
                            }

                            if (item.m_iTargetArea != -1)
                            {
                                ability.targetArea = (_TargetArea)item.m_iTargetArea;
                            }
                            //a1p1 ,数值是不固定的需要调用这个才更新
                            __instance.GetEffectPartValue(_EffectPartTypeEx.AbilityRange.GetValue());

                            // The row's offset is floored at 0 before the AbilityRange bonus is
                            // added. Example: range 3 with m_iRange -5 gives 0, and a bonus of 1
                            // makes it 1.
                            ability.range = Mathf.Max(0, ability.range + item.m_iRange)
                                + (int)__instance.GetEffectPartValue(_EffectPartTypeEx.AbilityRange.GetValue());

                            // Each offset is floored at 0. Example: damageMin 10 with m_iDamage
                            // -15 becomes 0.
                            ability.aoeRange = Mathf.Max(0, ability.aoeRange + item.m_iAOE);
                            ability.damageMin = Mathf.Max(0, ability.damageMin + item.m_iDamage);
                            ability.damageMax = Mathf.Max(0, ability.damageMax + item.m_iDamage);
                            ability.cost = Mathf.Max(0, ability.cost + item.m_iRequestSP);
                            ability.cdDuration = Mathf.Max(0, ability.cdDuration + item.m_iCD);

    
                            if (item.m_RemoveSkillEffectIDList != null)
                            {
                                foreach (var skillID in item.m_RemoveSkillEffectIDList)
                                {
                                    ability.skillIDList.Remove(skillID);
                                }

                                // skillID always follows the first remaining entry, and is 0
                                // once every entry is removed.
                                ability.skillID = ability.skillIDList.FirstOrDefault();
                            }


                            // After adding, skillID follows the first entry. Example: an empty
                            // list plus [7, 8] gives skillID 7.
                            if (item.m_AddSkillEffectIDList != null)
                            {
                                ability.skillIDList.AddRange(item.m_AddSkillEffectIDList);

                                ability.skillID = ability.skillIDList[0];
                            }

                            if (item.m_RemoveConditionIDList != null)
                            {
                                foreach (var conID in item.m_RemoveConditionIDList)
                                {
                                    ability.chainedAbilityIDList.Remove(conID);
                                }
                            }

                            // AddRange does not check for ids already present.
                            if (item.m_AddConditionIDList != null)
                            {
                                ability.chainedAbilityIDList.AddRange(item.m_AddConditionIDList);                              
                            }

                        }
                    }                 
                }
                else
                {
                    // Abilities without config rows have their range reset to the configured base
                    // plus the current AbilityRange bonus.
                    __instance.GetEffectPartValue(_EffectPartTypeEx.AbilityRange.GetValue());
                    var unitAbilityConfig = UnitAbilityExtensions.GetAbilityConfig(ability.ID);
    
                    ability.range = unitAbilityConfig.range + (int)__instance.GetEffectPartValue(_EffectPartTypeEx.AbilityRange.GetValue());

                }


                // Only the counter ability sets setAurasUpdateIn, so only a change in its range
                // can set setAurasUpdate.
                if (setAurasUpdateIn && ability.range != range)
                {
                    setAurasUpdate = true;
                }
            }

            // Each neigong and normal condition updates its special aura range. UpdateAuras runs
            // once, and only when at least one of them reports a change.
            if (setAurasUpdate)
            {
                bool update = false;
                for (int j = 0; j < __instance.unitNeigongConditionList.Count; j++)
                {
                    if (__instance.unitNeigongConditionList[j].UpdateSpecicalAurasRange(__instance))
                    {
                        update = true;
                    }
                }

                for (int j = 0; j < __instance.unitConditionList.Count; j++)
                {
                    if (__instance.unitConditionList[j].UpdateSpecicalAurasRange(__instance))
                    {
                        update = true;
                    }
                }

                if (update)
                {
                    __instance.UpdateAuras();
                }

            }
        }

      

        /// <summary>
        /// Applies neigong config rows whose Id divided by 100 equals the neigong ID and whose
        /// condition passes for this unit. Within each row, the name and tip go first, then buff
        /// additions, then removals by condition id.
        /// </summary>
        public static void UpdateNeigong(this UnitTB __instance)
        {
            if (__instance.unitNeigong == null)
            {
                return;
            }


            var unitNeigong = __instance.unitNeigong;
            var config = Z_XiaPre_Plugin.DataManager.FindAll<DLC_NeigongDataExtension>(x => x.Id/100 == unitNeigong.m_iNeigongID);

            if (config != null)
            {
                foreach (var item in config)
                {

           
                    if (item.CheckCondition(__instance.iUnitID))
                    {
                        if (item.m_strNeigongName != "none")
                        {
                            unitNeigong.m_strNeigongName = item.m_strNeigongName;
                        }

                        if (item.m_strNeigongTip != "none")
                        {
                            unitNeigong.m_strNeigongTip = item.m_strNeigongTip;
                        }

                        if (item.m_AddBuffList != null)
                        {
                            for (int i = 0; i < item.m_AddBuffList.Count; i++)
                            {
                                var condition = Game.g_BattleControl.m_battleAbility.GetConditionNode(item.m_AddBuffList[i]);

                                if (condition != null)
                                {
                                    // The template node is cloned and its effect parts
                                    // initialised, so changes on the unit's copy do not affect the
                                    // shared node from m_battleAbility.
                                    ConditionNode con = condition.Clone();
                                    con.InitEffectPart();
                                  
                                    __instance.unitNeigongConditionList.Add(con);
                                }
                            }
                        }



                        if (item.m_RemoveBuffList != null)
                        {
                      

                            for (int i = 0; i < item.m_RemoveBuffList.Count; i++)
                            {
                                // Removes every neigong condition whose id matches, including
                                // conditions this same row has just added.
                                __instance.unitNeigongConditionList.RemoveIf(x => x.m_iConditionID == item.m_RemoveBuffList[i]);
                            
                            }
                        }
                    }
             

                }
            }

        }





        /// <summary>
        /// 更新武功描述+攻击+消耗+范围 特化版本
        /// </summary>
        public static void UpdateAbilityRange(this UnitTB __instance)
        {

            // Resets each non-null ability's range to its AbilityManagerTB template plus the
            // AbilityRange bonus. Unlike UpdateAbility, it ignores config rows and does not touch
            // auras.
            foreach (var ability in __instance.unitAbilityList)
            {
                if (ability != null)
                {
                    UnitAbility unitAbility = AbilityManagerTB.GetUnitAbility(ability.ID);     
            
                    ability.range = unitAbility.range
                        + (int)__instance.GetEffectPartValue(_EffectPartTypeEx.AbilityRange.GetValue());
                }
            }
        }


        /// <summary>
        /// In Combine mode, part 0 carries the result and the others are summed into it. Example:
        /// parts [Combine, A sum 5, B sum 3] apply one effect of 8. Dynamic accumulate types in the
        /// list are skipped, and every effect is applied as a Normal condition.
        /// </summary>
        public static void TriggerNeigongCondition(this UnitTB __instance, ConditionNode conditionNode, int lv, string name)
        {
            EffectPart effectPart = conditionNode.m_effectPartList[0];
            int iCombineValue = 0;
            bool bCombine = effectPart.m_effectAccumulateType == _EffectAccumulateTypeEx.Combine.GetValue();
            for (int i = (bCombine ? 1 : 0); i < conditionNode.m_effectPartList.Count; i++)
            {
                EffectPart effectPart2 = conditionNode.m_effectPartList[i];

            
                if (effectPart2.m_effectAccumulateType == _EffectAccumulateType.SelfTeamMaxWeaponAttackCount ||
                    effectPart2.m_effectAccumulateType == _EffectAccumulateType.SelfTeamMaxWeaponDefenceCount ||
                    effectPart2.m_effectAccumulateType == _EffectAccumulateType.NearDifferentFactionCount ||
                    effectPart2.m_effectAccumulateType == _EffectAccumulateType.DynamicModifyDefense ||
                    effectPart2.m_effectAccumulateType == _EffectAccumulateType.ColosDirection ||
                    effectPart2.m_effectAccumulateType == _EffectAccumulateType.SelfHpRate ||
                    effectPart2.m_effectAccumulateType == _EffectAccumulateType.SelfSpRate)
                {
                    continue;
                }





                __instance.CalculateEffectPart(effectPart2);
                if (bCombine)
                {
                    iCombineValue += effectPart2.m_iValueSum;
                    continue;
                }

                __instance.DirectEffectPart(name, effectPart2, _ConditionType.Normal, lv);
            }
            if (bCombine)
            {
                effectPart.m_iValueSum = iCombineValue;
                __instance.DirectEffectPart(name, effectPart, _ConditionType.Normal, lv);
            }
        }

        /// <summary>
        /// 心法/技能触发的执行函数
        /// </summary>
        /// <param name="conditionNode">心法/技能Node</param>
        public static void TriggerCondition(this UnitTB __instance, ConditionNode conditionNode, int lv, string name)
        {
            EffectPart effectPart = conditionNode.m_effectPartList[0];
            if (effectPart.m_effectAccumulateType == _EffectAccumulateTypeEx.Combine.GetValue())
            {
                __instance.TriggerCondition_Combine(conditionNode, lv, name);
                return;
            }

            if (effectPart.m_effectPartType == _EffectPartTypeEx.ConditionTrigger.GetValue())
            {
                if (conditionNode.m_iCondType == _ConditionType.Passive
                    || conditionNode.m_iCondType == _ConditionType.OnAttacking)
                {
                    TriggerCondition_Conditional(__instance, conditionNode, lv, name);
                    return;
                }
            }


          


            for (int i = 0; i < conditionNode.m_effectPartList.Count; i++)
            {
                EffectPart effectPart2 = conditionNode.m_effectPartList[i];

                if (effectPart2.m_effectAccumulateType == _EffectAccumulateType.DynamicModifyDefense)
                {
                    continue;
                }

                __instance.CalculateEffectPart(effectPart2);
                __instance.DirectEffectPart(name, effectPart2, conditionNode.m_iCondType, lv);
            }
    
 


        }

        /// <summary>
        /// Same summing as the Combine branch of TriggerNeigongCondition. Here only
        /// DynamicModifyDefense is skipped, and the node's condition type is passed on.
        /// </summary>
        public static void TriggerCondition_Combine(this UnitTB __instance, ConditionNode conditionNode, int lv, string name)
        {
            int iCombineValue = 0;
            for (int i = 1; i < conditionNode.m_effectPartList.Count; i++)
            {
                EffectPart effectPart2 = conditionNode.m_effectPartList[i];

                if (effectPart2.m_effectAccumulateType == _EffectAccumulateType.DynamicModifyDefense)
                {
                    continue;
                }

                __instance.CalculateEffectPart(effectPart2);
                iCombineValue += effectPart2.m_iValueSum;
            }

            EffectPart effectPart = conditionNode.m_effectPartList[0];
            effectPart.m_iValueSum = iCombineValue;
            __instance.DirectEffectPart(name, effectPart, conditionNode.m_iCondType, lv);
        }

        /// <summary>
        /// 条件化自身技能/内功
        /// </summary>
        /// <param name="__instance"></param>
        /// <param name="conditionNode"></param>
        /// <param name="lv"></param>
        /// <param name="name"></param>
        private static void TriggerCondition_Conditional(UnitTB __instance, ConditionNode conditionNode, int lv, string name)
        {
            EffectPart effectPart = conditionNode.m_effectPartList[0];
            var cons = CollectionPool<List<EffectPart>, EffectPart>.Get();
            int i = 1;

            for (; i < conditionNode.m_effectPartList.Count; i++)
            {
                if (conditionNode.m_effectPartList[i].m_effectPartType != _EffectPartTypeEx.Condition.GetValue())
                {
                    break;
                }

                cons.Add(conditionNode.m_effectPartList[i]);
            }

            // Starts true in all-must-pass mode or when there are no tests, and false in
            // any-may-pass mode.
            bool triggered = effectPart.m_bPercent || cons.Count == 0;

            for (int j = 0; j < cons.Count; j++)
            {
                if (TriggerConditionHelper.CheckTriggerCondition(cons[j], __instance))
                {
                    // In all-must-pass mode a passing test just moves on to the next one.
                    if (effectPart.m_bPercent)
                    continue;
                    triggered = true;
                    break;
                }

                // In all-must-pass mode, one failing condition cancels the trigger. In
                // any-may-pass mode a failure is simply skipped. An empty condition list leaves triggered
                // true, so the effects always fire.
                if (effectPart.m_bPercent) 
                {
                    triggered = false;
                    break;
                }
            }

            if (triggered)
            {
                Log.Error("TriggerCondition_Conditional : " + triggered + " begin index : " + i);
                // i still holds the index where the tests ended, so only the parts after them are
                // applied.
                for (; i < conditionNode.m_effectPartList.Count; i++)
                {
                    EffectPart effectPart2 = conditionNode.m_effectPartList[i];

                    if (effectPart2.m_effectAccumulateType == _EffectAccumulateType.DynamicModifyDefense)
                    {
                        continue;
                    }

                    __instance.CalculateEffectPart(effectPart2);
                    __instance.DirectEffectPart(name, effectPart2, conditionNode.m_iCondType, lv);
                }

            }

        }


        /// <summary>
        /// 灵势专用获取目标方法
        /// </summary>
        /// <param name="attackInstance"></param>
        /// <returns></returns>
        public static UnitTB GetTargetUnit(this UnitTB __instance, AttackInstance attackInstance)
        {
            // A null attack resolves to the unit itself. A unit other than the attacker resolves
            // to the attacker. The attacker resolves to the protector when the attack was
            // redirected, otherwise to its target.
            if(attackInstance == null)
            {
                return __instance;
            }

            if(__instance != attackInstance.srcUnit)
            {
                return attackInstance.srcUnit;
            }

            if(!attackInstance.protect)
            {
                return attackInstance.targetUnit;
            }
            return attackInstance.protectUnit;

        }

        /// <summary>
        /// Counts the character's routines whose martial type equals the given weapon type as an
        /// int.
        /// </summary>
        public static int GetRoutineNumWithWeaponType(this UnitTB __instance,  WeaponType weaponType)
        {
            int num = 0;
            int CharacterSWMTypeInt = (int)weaponType;
            for (int i = 0; i < __instance.characterData.RoutineList.Count; i++)
            {
                if (__instance.GetRoutineMartialType(__instance.characterData.RoutineList[i].iSkillID) == CharacterSWMTypeInt)
                {
                    num += 1;
                }
            }
            return num;
        }

        /// <summary>
        /// The ability is appended to both the id list and the ability list with the unit's faction
        /// and no cooldown. UpdateAbility runs even when the lookup fails.
        /// </summary>
        public static void AddAbility(this UnitTB __instance, int abilityID)
        {

            Log.Info("AddAbility : " + abilityID.ToString());
            UnitAbility item = AbilityManagerTB.GetUnitAbility(abilityID);
            if (item != null)
            {



                __instance.abilityIDList.Add(abilityID);
                __instance.unitAbilityList.Add(item);
                item.factionID = __instance.factionID;
                item.cooldown = 0;
            }

            __instance.UpdateAbility();
        }


        /// <summary>
        /// Team members use the stored counter ability id and fall back to the first ability.
        /// Others take the ready ability with the highest damageMin. The strict comparison against
        /// a starting 0 skips abilities whose damageMin is 0 and keeps the first one on ties. An
        /// empty list gives null.
        /// </summary>
        public static UnitAbility GetCounterAbility(this UnitTB __instance)
        {
            if (__instance.unitAbilityList.IsNullOrEmpty())
            {
                return null;
            }
   
            UnitAbility unitAbility = null;
            if (TeamStatus.m_Instance.CheckTeamMember(__instance.iUnitID))
            {
                int id = CharacterDataPatch.GetCurrentCounterAbilityID(__instance.characterData.iNpcID);
                unitAbility = __instance.unitAbilityList.Find(x => x.ID == id);
                if (unitAbility == null)
                {
                    unitAbility = __instance.unitAbilityList[0];
                }
            }
            else
            {
                float maxDamageMin = 0f;
                for (int j = 0, m = __instance.unitAbilityList.Count; j < m; j++)
                {
                    
                    if (__instance.unitAbilityList[j].cooldown == 0 && __instance.unitAbilityList[j].damageMin > maxDamageMin)
                    {
                        unitAbility = __instance.unitAbilityList[j];
                        maxDamageMin = unitAbility.damageMin;
                    }
                }

                if (unitAbility == null)
                {
                    unitAbility = __instance.unitAbilityList[0];
                }
            }

            return unitAbility;
        }

        /// <summary>
        /// Switches the unit's identity to another character's data node, name, icons, voices and
        /// model. Abilities, conditions and stats are left as they are.
        /// </summary>
        public static void TransformTo(this UnitTB unitTB, int iUnitID)
        {
            var characterData = Game.CharacterData.GetCharacterData(iUnitID);
            if (characterData == null)
            {
                Debug.LogError("沒有角色 ID " + iUnitID + " 請查 CharacterData.txt ");
                return;
            }


         
            unitTB.characterData._NpcDataNode = characterData._NpcDataNode;
            unitTB.unitName = characterData._NpcDataNode.m_strNpcName;
            unitTB.iconName = characterData._NpcDataNode.m_strSmallImage;
            unitTB.iUnitID = characterData.iNpcID;

            // The head icon falls back through three paths: the "_2" hexhead image, the plain
            // hexhead image, then the default bighead image. If none exist the icon is null. The
            // talk icon below uses the same chain on bighead images.
            string path = "2dtexture/gameui/hexhead/" + unitTB.iconName + "_2";
            if (Game.g_HexHeadBundle.Contains(path))
            {
                unitTB.icon = (Game.g_HexHeadBundle.Load(path) as Texture2D);
            }
            else
            {
                path = "2dtexture/gameui/hexhead/" + unitTB.iconName;
                if (Game.g_HexHeadBundle.Contains(path))
                {
                    unitTB.icon = (Game.g_HexHeadBundle.Load(path) as Texture2D);
                }
                else
                {
                    path = "2dtexture/gameui/bighead/B000001";
                    if (Game.g_BigHeadBundle.Contains(path))
                    {
                        unitTB.icon = (Game.g_BigHeadBundle.Load(path) as Texture2D);
                    }
                    else
                    {
                        unitTB.icon = null;
                    }
                }
            }
            path = "2dtexture/gameui/bighead/" + characterData._NpcDataNode.m_strBigHeadImage + "_2";
            if (Game.g_BigHeadBundle.Contains(path))
            {
                unitTB.iconTalk = (Game.g_BigHeadBundle.Load(path) as Texture2D);
            }
            else
            {
                path = "2dtexture/gameui/bighead/" + characterData._NpcDataNode.m_strBigHeadImage;
                if (Game.g_BigHeadBundle.Contains(path))
                {
                    unitTB.iconTalk = (Game.g_BigHeadBundle.Load(path) as Texture2D);
                }
                else
                {
                    path = "2dtexture/gameui/bighead/B000001";
                    if (Game.g_BigHeadBundle.Contains(path))
                    {
                        unitTB.iconTalk = (Game.g_BigHeadBundle.Load(path) as Texture2D);
                    }
                    else
                    {
                        unitTB.iconTalk = null;
                    }
                }
            }

       

            UnitTBAudio component = unitTB.GetComponent<UnitTBAudio>();
            // Existing select sounds are cleared, and only the clips found in the audio bundle are
            // added back.
            UnitTBAudioPatch.ClearSelectSound(component);
            for (int i = 0; i < characterData.sVoicList.Count; i++)
            {
                if (Game.g_AudioBundle.Contains("audio/character/" + characterData.sVoicList[i]))
                {
                    component.AddSelectSound(Game.g_AudioBundle.Load("audio/character/" + characterData.sVoicList[i]) as AudioClip);
                }
            }

            Log.Info("TransformTo : " + characterData._NpcDataNode.m_str3DModel);
            // The private ChangeModel iterator is started through CoroutineUtil rather than on the
            // unit.
            CoroutineUtil.Start(unitTB.GetTraverse().Method("ChangeModel", new object[]
                {
            characterData._NpcDataNode.m_str3DModel
            
            }).GetValue<IEnumerator>()); 

        }

        public static int GetShouZhuPerTurn(this UnitTB __instance)
        {
            // Sums a base of 1, the tile value and the unit effect value, rounding the last two
            // separately. Example: tile 0.6 and effect 1.4 give 1 + 1 + 1 = 3.
            return GetUnitShouZhuPerTurn(__instance) + GetTileShouZhuPerTurn(__instance) + Mathf.RoundToInt(__instance.GetEffectPartValue((_EffectPartType)_EffectPartTypeEx.ShouZhuPerTurn, null, 0));
        }

        public static int GetUnitShouZhuPerTurn(UnitTB __instance)
        {
            // Mathf.Max(0, 1) is always 1, so every unit starts from one ShouZhu per turn.
            return Mathf.Max(0, 1);
        }

        public static int GetTileShouZhuPerTurn(UnitTB __instance)
        {
            // A unit with no tile gets no tile bonus.
            if (__instance.occupiedTile == null)
            {
                return 0;
            }
            return Mathf.RoundToInt(__instance.occupiedTile.GetEffectPartValue((_EffectPartType)_EffectPartTypeEx.ShouZhuPerTurn, __instance));
        }

        public static int GetAssitCounterPerTurn(this UnitTB __instance)
        {
            // Same sum as GetShouZhuPerTurn, using AssistCounterPerTurn values.
            return GetUnitAssitCounterPerTurn(__instance) + GetTileAssitCounterPerTurn(__instance) + Mathf.RoundToInt(__instance.GetEffectPartValue((_EffectPartType)_EffectPartTypeEx.AssistCounterPerTurn, null, 0));
        }

        public static int GetUnitAssitCounterPerTurn(UnitTB __instance)
        {
            return Mathf.Max(0, 1);
        }

        public static int GetTileAssitCounterPerTurn(UnitTB __instance)
        {
            if (__instance.occupiedTile == null)
            {
                return 0;
            }
            return Mathf.RoundToInt(__instance.occupiedTile.GetEffectPartValue((_EffectPartType)_EffectPartTypeEx.AssistCounterPerTurn, __instance));
        }



        /// <summary>
        /// 守株待兔
        /// </summary>
        public static int CheckShouZhuDaiTu(this UnitTB __instance)
        {
            // Scans the aura owners on the moving unit's tile. Each enemy alive at a positive
            // distance that passes its own ShouZhu check starts an attack. The return value is the
            // number of attacks started.
            int ambushCount = 0;
            Tile tile = __instance.occupiedTile;
            for (int i = 0; i < tile.AurasUnitList.Count; i++)
            {
                UnitTB unitTB = tile.AurasUnitList[i];


                // Owners standing on this tile are skipped, along with the unit itself, because
                // distance 0 cannot fire.
                if (tile == unitTB.occupiedTile) continue;

                //避免自身记录造成死锁
                if (__instance != null && __instance == unitTB)
                {
                    continue;
                }


                // Only units that are not friendly to the moving unit and that still have HP
                // count.
                if (unitTB != null && !__instance.CheckFriendFaction(unitTB.factionID)
                    && unitTB.HP > 0)
                {
                    int distance = GridManager.Distance(tile, unitTB.occupiedTile);
                    if (distance > 0 && CheckShouZhuDaiTu(unitTB, __instance, distance))
                    {
                        ambushCount++;
                    }
                }
            }

            // If anything fired, the unit's movement audio, animation and path are stopped so it
            // halts on this tile.
            if (ambushCount > 0)
            {
                UnitTBAudio audioTB = __instance.audioTB;
                audioTB.StopMove();
                __instance.animationTB.StopMove();
                __instance.bIsMoving = false;
                __instance.ClearMovePath();
            }
            return ambushCount;
        }

        /// <summary>
        /// 单个单位气场激活 A为敌人 B为执行守御者
        /// </summary>
        /// <param name="targetUnit">A角色 武将 释放气场/技能</param>
        /// <param name="__instance">B角色 具有 守御专属技能/心法</param>
        /// <returns></returns>
        public static bool CheckShouZhuDaiTu(this UnitTB __instance, UnitTB targetUnit, int iRange)
        {

            // The unit needs uses left, must not carry an absolute ShouZhuPerTurn debuff, and its
            // counter ability must be off cooldown, not Toggle or Absolute, and able to reach the
            // target's tile.
            if (__instance.GetShouZhuRemain() <= 0)
            {
                return false;
            }

            if (__instance.GetUnitTileAbsoluteDebuff(_EffectPartTypeEx.ShouZhuPerTurn.GetValue()))
            {
                return false;
            }


           



            // 根据角色之前的攻击技能甄选武器技能并检查（比对）攻击范围
            UnitAbility weaponSkill = __instance.GetCounterAbility();
            if ((weaponSkill.cooldown > 0 || weaponSkill.effectType == _EffectType.Toggle
                || weaponSkill.effectType == _EffectType.Absolute)
               || !(__instance.GetAbilityAttackAbleTiles(__instance.occupiedTile, weaponSkill)).Contains(targetUnit.occupiedTile))
            {
                return false;
            }

            bool ShouZhu = false;

            // Neigong conditions are tried before normal ones. Each matching ShouZhu part rolls
            // separately, and the first success starts the attack and ends the search.
            if (__instance.IsNeigongRunning(null))
            {
                for (int i = 0; i < __instance.unitNeigongConditionList.Count; i++)
                {
                    ConditionNode conditionNode = __instance.unitNeigongConditionList[i];
                    for (int j = 0; j < conditionNode.m_effectPartList.Count; j++)
                    {
                        EffectPart effectPart = conditionNode.m_effectPartList[j];

                        // 检查心法是否包含守株待兔效果并检查作用范围
                        if (_EffectPartTypeEx.ShouZhu.GetValue() == effectPart.m_effectPartType
                         && effectPart.m_iValueLimit >= iRange
                        && UnityEngine.Random.Range(0, 100) < effectPart.m_iValue1)
                        {
                            CoroutineUtil.Start(WaitToNearAttackRoutine(__instance, targetUnit, weaponSkill));
                            ShouZhu = true;
                            break;
                        }
                    }
                    if (ShouZhu)
                    {
                        break;
                    }
                }
            }

            if (ShouZhu)
            {
                return ShouZhu;
            }

            for (int i = 0; i < __instance.unitConditionList.Count; i++)
            {
                ConditionNode conditionNode = __instance.unitConditionList[i];
                for (int j = 0; j < conditionNode.m_effectPartList.Count; j++)
                {
                    EffectPart effectPart = conditionNode.m_effectPartList[j];

                    // 检查技能是否包含守株待兔效果并检查作用范围
                    if (_EffectPartTypeEx.ShouZhu.GetValue() == effectPart.m_effectPartType
                        && effectPart.m_iValueLimit >= iRange
                        && UnityEngine.Random.Range(0, 100) < effectPart.m_iValue1)
                    {
                        CoroutineUtil.Start(WaitToNearAttackRoutine(__instance, targetUnit, weaponSkill));
                        ShouZhu = true;
                        break;
                    }
                }
                if (ShouZhu)
                {
                    break;
                }
            }

            return ShouZhu;
        }

        public static IEnumerator WaitToNearAttackRoutine(UnitTB __instance, UnitTB target, UnitAbility uab)
        {

            // An absolute ShouZhuPerTurn buff makes the attack free. Otherwise one use is spent,
            // and that happens before the 0.1 second wait.
            if (!__instance.GetUnitTileAbsoluteBuff(_EffectPartTypeEx.ShouZhuPerTurn.GetValue(), uab))
            {
                __instance.SetShouZhuRemain(__instance.GetShouZhuRemain() - 1);
            }




            yield return new WaitForSeconds(0.1f);
            List<Tile> targetTiles = new List<Tile>();
            targetTiles.Add(target.occupiedTile);
            // The attack has a single tile, the target's. Its type marks it as a ShouZhu attack,
            // and counterAbility is false.
            AttackInstance attackInstance = new AttackInstance();
            attackInstance.srcUnit = __instance;
            attackInstance.type = _AttackTypeEx.Skill_ShouZhuAttack.GetValue();
            attackInstance.unitAbility = uab;
            attackInstance.counterAbility = false;


  

            __instance.AttackCostSP(attackInstance);

            CoroutineUtil.Start(__instance.AttackRoutineSkill(targetTiles, attackInstance));
            UINGUI.BattleMessage(StringUtility.Format(__instance.unitName + "发动了守株待兔"));
            new EffectOverlay(__instance.thisT.position + new Vector3(0f, 1.5f, 0f), "守株待兔", _OverlayType.ParentedUI, 0f);
        }

        /// <summary>
        /// 单个单位气场激活 A为敌人 B为执行守御者
        /// </summary>
        /// <returns></returns>
        public static int CheckAssisCounterAttack(this UnitTB assisUnit, Tile __instance, UnitTB targetUnit)
        {
            int assistCount = 0;
            for (int j = 0; j < __instance.AurasUnitList.Count; j++)
            {
                UnitTB unitTB = __instance.AurasUnitList[j];

                if (unitTB == null)
                {
                    continue;
                }
                // A unit counts as already targeted when it is the target or the protector of any
                // current per-target instance.
                bool bHasAssistAttackQueue = targetUnit.GetCurAttackInstances()
                    .Find(x => x.targetUnit == unitTB || (x.protectUnit != null && x.protectUnit == unitTB)) != null;
                bool isByCounterAttackUnit = targetUnit.IsByCounterAttackUnit(unitTB);
                //记录反击对象
                if (!bHasAssistAttackQueue && !isByCounterAttackUnit
                    && __instance != unitTB.occupiedTile
                    && assisUnit != unitTB
                    && unitTB.CheckFriendFaction(assisUnit.factionID)
                    && unitTB.HP > 0)
                {
                    int distance = GridManager.Distance(__instance, unitTB.occupiedTile);

                    if (distance > 0 && unitTB.CheckAssistCounterAttack(distance, assisUnit, targetUnit))
                    {
                        // The helper is recorded on the attacker, so the same unit cannot assist
                        // again against it until the record is cleared.
                        targetUnit.RecordByCounterAttackUnit(unitTB);
                        assistCount++;
                    }
                }
            }


            return assistCount;
        }

        /// <summary>
        /// 单个单位气场激活 A为敌人 B为执行守御者
        /// </summary>
        /// <param name="targetUnit">A角色 武将 释放气场/技能</param>
        /// <param name="__instance">B角色 具有 保护专 属技能/心法</param>
        /// <returns></returns>
        public static bool CheckAssistCounterAttack(this UnitTB __instance, int iRange, UnitTB needAssistUnit, UnitTB targetUnit)
        {

            // Same gates as the ShouZhu check, using assist counter uses, the AssistCounterPerTurn
            // debuff and the counter ability's reach to the attacker's tile.
            if (__instance.GetAssitCounterRemain() <= 0)
            {
                return false;
            }

            if (__instance.GetUnitTileAbsoluteDebuff(_EffectPartTypeEx.AssistCounterPerTurn.GetValue()))
            {
                return false;
            }





            // 根据角色之前的攻击技能甄选武器技能并检查（比对）攻击范围
            UnitAbility weaponSkill = __instance.GetCounterAbility();
            if ((weaponSkill.cooldown > 0 || weaponSkill.effectType == _EffectType.Toggle
                || weaponSkill.effectType == _EffectType.Absolute)
                || !(__instance.GetAbilityAttackAbleTiles(__instance.occupiedTile, weaponSkill)).Contains(targetUnit.occupiedTile))
            {
                return false;
            }

            bool bCounter = false;

            if (__instance.IsNeigongRunning(null))
            {
                for (int i = 0; i < __instance.unitNeigongConditionList.Count; i++)
                {
                    ConditionNode conditionNode = __instance.unitNeigongConditionList[i];
                    for (int j = 0; j < conditionNode.m_effectPartList.Count; j++)
                    {
                        EffectPart effectPart = conditionNode.m_effectPartList[j];

                        // 检查心法是否包含协助反击效果并检查作用范围
                        if (_EffectPartTypeEx.AssistCounter.GetValue() == effectPart.m_effectPartType
                         && effectPart.m_iValueLimit >= iRange
                        && UnityEngine.Random.Range(0, 100) < effectPart.m_iValue1)
                        {
                            CoroutineUtil.Start(CounterAssistAttackRoutine(__instance, targetUnit, weaponSkill));
                            bCounter = true;
                            break;
                        }
                    }
                    if (bCounter)
                    {
                        break;
                    }
                }
            }

            if (bCounter)
            {
                return bCounter;
            }

            for (int i = 0; i < __instance.unitConditionList.Count; i++)
            {
                ConditionNode conditionNode = __instance.unitConditionList[i];
                for (int j = 0; j < conditionNode.m_effectPartList.Count; j++)
                {
                    EffectPart effectPart = conditionNode.m_effectPartList[j];

                    // 检查技能是否包含协助反击效果并检查作用范围
                    if (_EffectPartTypeEx.AssistCounter.GetValue() == effectPart.m_effectPartType
                        && effectPart.m_iValueLimit >= iRange
                        && UnityEngine.Random.Range(0, 100) < effectPart.m_iValue1)
                    {
                        CoroutineUtil.Start(CounterAssistAttackRoutine(__instance, targetUnit, weaponSkill));
                        bCounter = true;
                        break;
                    }
                }
                if (bCounter)
                {
                    break;
                }
            }

            return bCounter;
        }

        private static IEnumerator CounterAssistAttackRoutine(UnitTB __instance, UnitTB target, UnitAbility uab)
        {

            // An absolute AssistCounterPerTurn buff keeps the use count unchanged. Otherwise one
            // use is spent before the attack starts.
            if (!__instance.GetUnitTileAbsoluteBuff(_EffectPartTypeEx.AssistCounterPerTurn.GetValue(), uab))
            {
                __instance.SetAssitCounterRemain(__instance.GetAssitCounterRemain() - 1);
            }

     

            yield return new WaitForSeconds(0.1f);
            List<Tile> targetTiles = new List<Tile>();
            targetTiles.Add(target.occupiedTile);
            AttackInstance attackInstance = new AttackInstance();
            attackInstance.srcUnit = __instance;
            attackInstance.type = _AttackTypeEx.Skill_AssistCounterAttack.GetValue();
            attackInstance.unitAbility = uab;
            attackInstance.counterAbility = false;




            __instance.AttackCostSP(attackInstance);

            CoroutineUtil.Start(__instance.AttackRoutineSkill(targetTiles, attackInstance));
            UINGUI.BattleMessage(StringUtility.Format(__instance.unitName + "发动了黄雀在后"));
            new EffectOverlay(__instance.thisT.position + new Vector3(0f, 1.5f, 0f), "黄雀在后", _OverlayType.ParentedUI, 0f);
        }

        /// <summary>
        /// 协助反击后
        /// </summary>
        public static  void AssistCounterAttackComplete(this UnitTB __instance)
        {
            // Lowers the action queue by one, then calls the private CheckActionQueued overload
            // that takes an AttackInstance, passing the stored lastAttackInstance.
            var traverse = __instance.GetTraverse();
            __instance.actionQueued--;


            //下面的方法内的死亡代码直接转移过来c31
            traverse.Method("CheckActionQueued", new[] { typeof(AttackInstance) }, new object[] { traverse.Field("lastAttackInstance").GetValue<AttackInstance>() }).GetValue();
        }

        /// <summary>
        /// 后发先至触发检测
        /// </summary>
        /// <returns>反击是否激活</returns>
        public static bool CheckPreemptiveAttack(this UnitTB __instance, AttackInstance attInstance)
        {


            // The normal counter check runs first. If it marks the instance as countering, the
            // counter is turned into a preemptive one: the preemptive flag is set and
            // counterAttacking is cleared.
            attInstance = __instance.CheckCounterAttack(attInstance);



            if (attInstance.counterAttacking)
            {
                // With this flag set, IsCanCounterAttack returns false for the instance, so a
                // target that struck preemptively does not counter the same attack again.
                AttackInstancePatch.SetIsPreemptive(attInstance, true);
                attInstance.counterAttacking = false;
                UINGUI.BattleMessage(StringUtility.Format(__instance.unitName + "发动了后发先至"));
                new EffectOverlay(__instance.thisT.position + new Vector3(0f, 1.5f, 0f), "后发先至", _OverlayType.ParentedUI, 0f);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 当前攻击指令还能否接收反击攻击
        /// </summary>
        public static bool IsCanCounterAttack(this UnitTB __instance, AttackInstance attInstance)
        {
            //只有从状态&技能发动的攻击可以被反击
            if (attInstance.counterattack &&
               (attInstance.type == _AttackType.Normal || attInstance.type == _AttackType.Special||
               attInstance.type == _AttackTypeEx.Skill_RandomDoubleAttack.GetValue()))
            {
                //非常规依靠技能发动的攻击无法被反击
                //技能是否可以反击？
                //技能是否作用在其他单位身上？
                //是否为自身
                //是否可以反击
  


                    if (GameControlTB.IsCounterAttackEnabled()
                        && !__instance.IsDestroyed()
                        && attInstance.unitAbility.effectType != _EffectType.Toggle

                        && attInstance.unitAbility.effectType != _EffectType.Absolute

                        && !__instance.GetCounterAttackDisabled()
                        && !attInstance.srcUnit.IsDestroyed()
                        && !__instance.bStealth
                        && __instance.unitAbilityList.Count >= 1
                        && !__instance.GetUnitTileAbsoluteDebuff(_EffectPartType.DenyCounterAssist)
                            )
                {
                    // Passing every gate still gives false for instances already flagged
                    // preemptive.
                    return !AttackInstancePatch.GetIsPreemptive(attInstance);
                }
            }
            return false;
        }

   
        /// <summary>
        /// Looks up the routine's martial type for the ability and asks the character data whether
        /// that weapon type applies.
        /// </summary>
        public static bool IsSameWeapon(this UnitTB __instance, UnitAbility unitAbility)
        {
            //武器类型攻击有无增加
            //有的话那么才进行
            int martialType = __instance.GetRoutineMartialType(unitAbility.ID);

            return __instance.characterData.CheckWeaponType((WeaponType)martialType);
        }
        public static  bool IsSameAbiltyCounter(this UnitTB __instance, AttackInstance attInstance)
        {

            // 攻击武器与守御技能相匹配
            // 之前已经检查过了
            bool sameWeapon = __instance.IsSameWeapon(attInstance.unitAbility);

            // 反击技能招式属性与守御技或（内）功相匹配
            var result = CollectionPool<List<EffectPart>, EffectPart>.Get();
            // Only CounterSoulRate parts are gathered, from the unit and its tile.
            __instance.GetAbsoluteBuffEffectPartsUnitTile(result, _EffectPartType.CounterSoulRate, null);
            bool matched = false;


            foreach (EffectPart effectPart in result)
            {
                // The single | binds tighter than &&, so the test reads part != null &&
                // (m_bPercent | sameWeapon). A matching weapon accepts any non-null part,
                // otherwise only a part with m_bPercent set counts, and with no parts the result
                // is false.
                if (effectPart != null && effectPart.m_bPercent | sameWeapon)
                {
                    matched = true;
                    break;
                }
            }

            CollectionPool<List<EffectPart>, EffectPart>.Release(result);
            return matched ;
        }

        public static void TriggerOnDamageEvent(this UnitTB __instance, float damage)
        {
            // The static onDamage delegate is found through reflection and invoked with the unit
            // and the damage. If it is missing or has no handlers, nothing happens.
            var eventField = __instance.GetType().GetField("onDamage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            var eventInfo = eventField?.GetValue(null);
            var eventRaiseMethod = eventInfo?.GetType().GetMethod("Invoke");
            if (eventInfo != null && eventRaiseMethod != null)
            {
                eventRaiseMethod.Invoke(eventInfo, new object[] { __instance, damage });
            }
        }
    }
}
