/*
 * Harmony patches on UnitTB that take over or extend several turn-based battle routines:
 * death-talent checks, turn start, flag clearing, tile-by-tile movement, resting, returning to the
 * original tile and effect triggering after a successful action. The movement coroutine counts the
 * tiles a unit walks each turn and stores that count through UnitTBExtern. The rest postfix reads
 * that count, reports it as a battle action and an effect comparison, then resets it to zero, and
 * the return-to-tile prefix also zeroes it. The EffectPartAfterSuccess replacement walks a unit's
 * condition lists and reads each EffectPart list as a small encoded program: trigger headers,
 * count ranges, condition gates and the effect parts they apply.
 */
using HarmonyLib;
using Heluo.Wulin;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Util;
using static Heluo.Wulin.Game;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    [HarmonyPatch(typeof(UnitTB), nameof(UnitTB.CheckTalentDeadth))]
    class UnitTB_CheckTalentDeadth_Patch
    {
        /// <summary>
        /// Returning false skips the original death check when iDeadCount is zero or below.
        /// Otherwise bCheckTalentDeadthNow is held true only while the after-death event runs, and
        /// then the original method still runs.
        /// </summary>
        static bool Prefix(UnitTB __instance, UnitTB unitSrc)
        {
            var refTB = __instance.GetTraverse();
            if (refTB.Field("iDeadCount").GetValue<int>() <= 0)
            {
                return false;
            }
            refTB.Field("bCheckTalentDeadthNow").SetValue(true);


            BattleEntry.DefaultBattleEventTrigger.OnAfterDeath(__instance, unitSrc);

            refTB.Field("bCheckTalentDeadthNow").SetValue(false);

            return true;
        }
    }


    [HarmonyPatch(typeof(UnitTB), nameof(UnitTB.OnNextTurn))]
    class UnitTB_OnNextTurn_Patch
    {
        /// <summary>
        /// Runs after the original OnNextTurn, so the begin-faction-turn event sees the unit state
        /// that the original has already updated.
        /// </summary>
        static  void Postfix(UnitTB __instance)
        {
            BattleEntry.DefaultBattleEventTrigger.OnBeginFactionTurn(__instance);
        }
    }

    [HarmonyPatch(typeof(UnitTB), nameof(UnitTB.ClearAllFlag))]
    class UnitTB_ClearAllFlag_Patch
    {
        /// <summary>
        /// Runs after the original ClearAllFlag so the plugin's own per-unit flags are reset
        /// together with the game's.
        /// </summary>
        static void Postfix(UnitTB __instance)
        {
            UnitTBPatch.ClearAllFlag(__instance);
        }
    }

    [HarmonyPatch(typeof(UnitTB), nameof(UnitTB.Move))]
    class UnitTB_Move_Patch
    {
        /// <summary>
        /// Replaces the original Move entirely: the prefix always returns false, and __result
        /// carries the answer. A unit that has moved and is stunned, or whose movement is disabled,
        /// is refused with __result false before any counter changes.
        /// </summary>
        static bool Prefix(UnitTB __instance, Tile newTile, ref bool __result)
        {
            if (__instance.moved && __instance.stun > 0)
            {
                __result = false;
                return false;
            }

            if (__instance.GetMovementDisabled())
            {
                __result = false;
                return false;
            }


            // One move point is spent per Move call; moved is only set once the points reach zero,
            // so a unit with 2 points can call Move twice before it counts as moved.
            __instance.moveRemain--;
            if (__instance.moveRemain <= 0)
            {
                __instance.moved = true;
            }
            // The queued action taken here is given back by MoveRoutine after the unit arrives;
            // ActionComplete only starts once the count falls back to zero.
            __instance.actionQueued++;
            if (__instance.bNightFragrance)
            {
                // In the bNightFragrance mode the turn UI is closed before the walk starts, and
                // MoveRoutine later clears the flag and calls MoveUnit again.
                UINGUI.OnEndTurn();
                UINGUI.instance.uiAbilityButtons.Hide();
                UINGUI.instance.uiHUD.HideControlUnitInfo();
            }



            __instance.StartCoroutine(MoveRoutine(__instance, __instance.occupiedTile, newTile));
            __result = true;

            return false;
        }

        /// <summary>
        /// Walks the unit along the A* path one tile at a time: turn toward the next tile, slide
        /// onto it, update occupiedTile and fog of war, then settle on the target and hand control
        /// back. Each turn and each slide is capped at 0.5 seconds, so a slow speed cannot stall
        /// the coroutine.
        /// </summary>
        private static System.Collections.IEnumerator MoveRoutine(UnitTB __instance, Tile origin, Tile target)
        {
            float flyOnGrass = __instance.GetFlyOnGrass();
            // The path is searched before waiting for the other actions, from the tile the unit
            // was on when Move was called. It holds the origin as its first entry, which the step
            // loop relies on.
            var path = AStar.SearchWalkableTile2(origin, target, __instance.factionID, flyOnGrass);

            // wait for other actions to commence.
            while (GameControlTB.ActionCommenced()==false)
            {
                yield return null;
            }
            // Private fields and methods of UnitTB are reached through this Traverse for the rest
            // of the routine.
            var traverse = Traverse.Create(__instance);

            Transform unitTrans = __instance.thisT;
            UnityEngine.Debug.LogWarning(__instance.unitName + " MoveRoutine actionInProgress = true");

            // The rotation and tile before the move are stored in the unit's own fields; the
            // bTileEventCantReMove branch below clears moveOrigTile again.
            traverse.Field("beforeMoveRot").SetValue(unitTrans.rotation);
            traverse.Field("moveOrigTile").SetValue(origin);

            // The origin is emptied before the walk, and the unit is only registered on a tile
            // again once it reaches the target.
            origin.ClearUnit();

            GridManager.Deselect();

            __instance.audioTB.PlayMove();
            __instance.animationTB.PlayMove();


            float rotateSpeed = traverse.Field("rotateSpeed").GetValue<float>();
            float moveSpeed = traverse.Field("moveSpeed").GetValue<float>();
            List<Tile> movingPathList = new List<Tile>();
            // Each pass consumes path[0], so the loop ends with only the target left. For a path
            // origin, A, B the loop runs twice and movingPathList ends with origin and A.
            while (path.Count > 1)
            {
                Quaternion wantedRot = Quaternion.LookRotation(path[1].pos - path[0].pos);
                float elapsed = 0f;
                while (true)
                {
                    elapsed += Time.deltaTime;

                    // The slerp factor is clamped so each frame turns at least 5 percent of the
                    // remaining angle. For example, a frame of 0.016 s with rotateSpeed 5 gives
                    // 0.08, and a rotateSpeed of 100 gives 1.6, which is capped at 1 and snaps in
                    // one frame.
                    float slerpFactor = Time.deltaTime * rotateSpeed;
                    slerpFactor = Mathf.Clamp(slerpFactor, 0.05f, 1f);
                    unitTrans.rotation = Quaternion.Slerp(unitTrans.rotation, wantedRot, slerpFactor);
                    if (Quaternion.Angle(unitTrans.rotation, wantedRot) < 2f || elapsed > 0.5f)
                    {
                        break;
                    }
                    yield return null;
                }
                // Snapping to the exact rotation removes the error left by the 2 degree or 0.5
                // second exit.
                unitTrans.rotation = wantedRot;

                movingPathList.Add(path[0]);
                path[0].SetState(_TileState.Move);

                // After removal path[0] is the tile being entered. A unit standing there plays its
                // dodge animation because the mover passes through its tile.
                path.RemoveAt(0);
                if (path[0].unit != null)
                {
                    path[0].unit.animationTB.PlayDodge();
                }
                elapsed = 0f;
                while (true)
                {
                    elapsed += Time.deltaTime;

                    float distance = Vector3.Distance(unitTrans.position, path[0].pos);
                    // The step stops when the next frame's step would overshoot. For example, at
                    // moveSpeed 6 and a 0.02 s frame the step is 0.12, so a remaining distance of
                    // 0.1 ends the slide and the position is snapped below.
                    if (distance < Time.deltaTime * moveSpeed || distance < 0.1f || elapsed > 0.5f)
                    {
                        break;
                    }
                    Vector3 direction = path[0].pos - unitTrans.position;
                    direction.Normalize();
                    direction *= Time.deltaTime * moveSpeed;
                    unitTrans.position += direction;
                    yield return null;
                }
                unitTrans.position = path[0].pos;
                // occupiedTile follows each intermediate tile so that the fog-of-war checks below
                // use the unit's current position.
                __instance.occupiedTile = path[0];
                //如果开启战争迷雾
                if (GameControlTB.EnableFogOfWar())
                {
                    if (__instance.factionID == GameControlTB.GetPlayerFactionID())
                    {
                        // The static event is read by reflection and its delegate is called
                        // through Invoke. A static event with no subscribers holds null, and in
                        // that case only the error is logged and nothing is raised.
                        var eventInfo = __instance.GetType().GetField("onNewPositionE", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetValue(null);
                        var eventRaiseMethod = eventInfo?.GetType().GetMethod("Invoke");
                        if (eventRaiseMethod == null)
                        {
                            UnityEngine.Debug.LogError("eventRaiseMethod is null");
                        }
                        eventRaiseMethod?.Invoke(eventInfo, new object[] { __instance });
                    }
                    else
                    {                        
                        // Units outside the player faction run the private AIUnitCheckFogOfWar
                        // instead of raising the position event.
                        traverse.Method("AIUnitCheckFogOfWar").GetValue();
                        UnityEngine.Debug.LogError("AIUnitCheckFogOfWar");
                    }
                }                
            }

            // The step count equals the number of tiles left behind, so a path origin, A, B
            // records 2. The rest postfix later reads this count and resets it.
            UnitTBExtern.SetMoveTileCount(__instance, movingPathList.Count);
            Log.Info(__instance.name + " 移动格数 : " + movingPathList.Count);
            traverse.Field("movingPathList").SetValue(movingPathList);

            // The target tile is assigned directly rather than taken from the last path entry, and
            // the unit is registered on it only here.
            __instance.occupiedTile = target;
            __instance.occupiedTile.SetUnit(__instance);
            // Only the yaw is kept, so no pitch left over from sloped steps remains after arrival.
            Vector3 eulerAngles = unitTrans.rotation.eulerAngles;
            unitTrans.rotation = Quaternion.Euler(0f, eulerAngles.y, 0f);
            yield return new WaitForSeconds(0.25f);
            // Gives back the action queued in the Move prefix.
            __instance.actionQueued--;
            // Extra actions from CheckShouZhuDaiTu are added to the queue, and the routine waits
            // every frame until other code brings actionQueued back to its value before the
            // addition. For example, with 0 queued and 2 extra it waits until the count is 0
            // again.
            int extraActions = UnitTBExtern.CheckShouZhuDaiTu(__instance);
            if (extraActions > 0)
            {
                int oriActionQueued = __instance.actionQueued;
                __instance.actionQueued += extraActions;
                while (__instance.actionQueued > oriActionQueued)
                {
                    Log.Info("__instance.actionQueued:" + __instance.actionQueued);
                    yield return null;
                }
            }
            // ActionComplete is a private coroutine of UnitTB and is started only when nothing is
            // queued. The count is clamped so a negative value does not carry over.
            if (__instance.actionQueued <= 0)
            {
                __instance.actionQueued = 0;

                System.Collections.IEnumerator ActionCompleteEnumerator = traverse.Method("ActionComplete", new object[] { 0.05f }).GetValue<System.Collections.IEnumerator>();

                __instance.StartCoroutine(ActionCompleteEnumerator);
            }
            // When a tile event forbids moving back, the move state, path and moveOrigTile are
            // cleared and the flag is consumed. Otherwise bIsMoving stays true, and the
            // BackToOrigTile prefix uses it to zero the step count.
            if (__instance.bTileEventCantReMove)
            {
                __instance.audioTB.StopMove();
                __instance.animationTB.StopMove();
                __instance.bIsMoving = false;
                __instance.ClearMovePath();
                traverse.Field("moveOrigTile").SetValue(null);
                traverse.Field("bTileEventCantReMove").SetValue(false);
            }
            else
            {
                __instance.bIsMoving = true;
            }
            if (__instance.bNightFragrance)
            {
                __instance.bNightFragrance = false;
                UnitControl.MoveUnit(__instance);
            }
            else
            {
                UINGUI.instance.DelayBattleControlState(BattleControlState.SetMove);
            }
        }


    }


    [HarmonyPatch(typeof(UnitTB), nameof(UnitTB.RestAndRecoveHPMP))]
    class UnitTB_RestAndRecoveHPMP_Patch
    {
        /// <summary>
        /// Runs after the original rest handling. It reports the tiles walked this turn as
        /// NumberOfMove, compares them through UpdateEffectCompare, fires OnNoMove for a unit that
        /// did not move, and then zeroes the count so the next turn starts fresh.
        /// </summary>
        static void Postfix(UnitTB __instance)
        {
            var currentMoveTileCount = UnitTBExtern.GetMoveTileCount(__instance);
            UnitTBExtern.AddBattleActions(__instance, BattleActions.NumberOfMove, currentMoveTileCount);
            var traverse = __instance.GetTraverse();



            // The arguments are the extended MoveTileCount effect type, the current count and 1;
            // the method is private and is called through Traverse.
            traverse.Method("UpdateEffectCompare", new object[] { _EffectPartTypeEx.MoveTileCount.GetValue(), currentMoveTileCount,  1} ).GetValue();

            if (currentMoveTileCount == 0)
            {
                BattleEventTrigger.Instance.OnNoMove(__instance);
            }
            UnitTBExtern.SetMoveTileCount(__instance, 0);
        }
    }

    [HarmonyPatch(typeof(UnitTB), nameof(UnitTB.RecoveHPMP))]
    class UnitTB_RecoveHPMP_Patch
    {
        /// <summary>
        /// Replaces the original RecoveHPMP: HP gets 10 percent divided by (iDiv + iBeStealCount)
        /// and MP gets 40 percent divided by iDiv, each scaled by 1 plus the matching talent bonus
        /// and rounded. For example, iDiv 1, iBeStealCount 1 and an HP bonus of 0.2 give 1.2 × 5 =
        /// 6 percent. A later iDiv of 2 with no MP bonus gives 20 percent MP.
        /// </summary>
        static bool Prefix(UnitTB __instance, int iDiv)
        {
            // An iDiv of zero or below is treated as 1, so the MP division is never by zero or a
            // negative number.
            if (iDiv <= 0)
            {
                iDiv = 1;
            }
            // A single percent-based, integer EffectPart is filled and passed twice: first as HP,
            // then retyped as MP.
            EffectPart effectPart = new EffectPart();
            effectPart.m_effectAccumulateType = _EffectAccumulateType.Integer;
            effectPart.m_bPercent = true;
            float recoverPercent = 0f;
            // The two talent lookups differ only in their last argument, and each result is added
            // to a base scale of 1.
            float talentScale = 1f + __instance.CheckTalentSelfAndTeamPlus(TalentEffect.RestPlusOwnHPBase, true, false);
            effectPart.m_effectPartType = _EffectPartType.HP;
            recoverPercent = 10f;   //HP恢复的比例
            recoverPercent /= (float)(iDiv + __instance.iBeStealCount);
            effectPart.m_iValueSum = Mathf.RoundToInt(talentScale * recoverPercent);
            __instance.DirectEffectPart("休息", effectPart, _ConditionType.Self, 10);
            talentScale = 1f + __instance.CheckTalentSelfAndTeamPlus(TalentEffect.RestPlusOwnMPBase, true, true);
            effectPart.m_effectPartType = _EffectPartType.MP;
            recoverPercent = 40f;
            recoverPercent /= (float)iDiv;
            effectPart.m_iValueSum = Mathf.RoundToInt(talentScale * recoverPercent);
            __instance.DirectEffectPart("休息", effectPart, _ConditionType.Self, 10);
            // After both recoveries the private CheckTalentStealth runs. The unit is then marked
            // as having attacked and moved, so resting uses up its turn.
            __instance.GetTraverse().Method("CheckTalentStealth").GetValue();
            effectPart = null;
            __instance.attacked = true;
            __instance.moved = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(UnitTB), nameof(UnitTB.BackToOrigTile))]
    class UnitTB_BackToOrigTile_Patch
    {
        /// <summary>
        /// Only the walked-tile count is reset; returning true lets the original BackToOrigTile
        /// run. The count is zeroed only while bIsMoving is set, which MoveRoutine leaves set after
        /// a move that may be undone.
        /// </summary>
        static bool Prefix(UnitTB __instance)
        {
            if (__instance.bIsMoving)
            {
                UnitTBExtern.SetMoveTileCount(__instance, 0);
            }
            return true;
        }
    }


    [HarmonyPatch(typeof(UnitTB), nameof(UnitTB.EffectPartAfterSuccess))]
    class UnitTB_EffectPartAfterSuccess_Patch
    {
        /// <summary>
        /// Replaces the original: __result is the replacement's answer and the original never runs.
        /// </summary>
        static bool Prefix(UnitTB __instance, _EffectPartType typePart, UnitAbility currentAbility, UnitTB targetUnit, ref bool __result)
        {
            __result = EffectPartAfterSuccess(__instance, typePart, currentAbility, targetUnit);
            return false;
        }

        /// <summary>
        /// Checks three groups for effect parts of typePart. The neigong conditions are checked
        /// only when the neigong is running for this ability, then the unit's own condition list,
        /// then the chained ability IDs together with the equipment condition IDs. Every group is
        /// checked even after a hit, and the result is true if any check applied something.
        /// </summary>
        static bool EffectPartAfterSuccess(UnitTB __instance, _EffectPartType typePart, UnitAbility currentAbility, UnitTB targetUnit)
        {
            bool updateTalentEffectDescription = false;
            if(UnitTBExtern.IsNeigongRunning(__instance, currentAbility)){
                for (int i = 0; i < __instance.unitNeigongConditionList.Count; i++)
                {
                    if (CheckConditionEffectPartList(__instance.unitNeigongConditionList[i], typePart, __instance, targetUnit))
                    {
                        updateTalentEffectDescription = true;
                    }
                }                
            }
            for (int i = 0; i < __instance.unitConditionList.Count; i++)
            {
                if (CheckConditionEffectPartList(__instance.unitConditionList[i], typePart, __instance, targetUnit))
                {
                    updateTalentEffectDescription = true;
                }
            }

            // A pooled list gathers the chained and equipment IDs and is returned to the pool
            // below. An ID of 0 is skipped, and an ID with no condition node is logged and
            // ignored.
            List<int> chainedAbilityIDList_s = CollectionPool<List<int>, int>.Get();
            if (currentAbility != null && currentAbility.chainedAbilityIDList.Count > 0)
            {
                chainedAbilityIDList_s.AddRange(currentAbility.chainedAbilityIDList);
            }
            chainedAbilityIDList_s.AddRange(__instance.GetEquipCondition());
            for (int i = 0; i < chainedAbilityIDList_s.Count; i++)
            {
                var id = chainedAbilityIDList_s[i];
                if (id != 0)
                {
                    ConditionNode conditionNode = g_BattleControl.m_battleAbility.GetConditionNode(id);
                    if (conditionNode == null)
                    {
                        UnityEngine.Debug.LogError(id.ToString() + " 狀態找不到");
                    }
                    else
                    {
                        if (CheckConditionEffectPartList(conditionNode, typePart, __instance, targetUnit))
                        {
                            updateTalentEffectDescription = true;
                        }
                    }
                }
            }
            CollectionPool<List<int>, int>.Release(chainedAbilityIDList_s);

            return updateTalentEffectDescription;
        }

        /// <summary>
        /// Read from an EffectPart's m_iValueLimit by cast, so 0 means Friendly, 1 means Enemy and
        /// 2 means All.
        /// </summary>
        public enum TargetType
        {
            Friendly,
            Enemy,
            All
        }
        /// <summary>
        /// Passes the node's effect part list and name to CheckEffectPartList and returns what it
        /// reports.
        /// </summary>
        public static bool CheckConditionEffectPartList(ConditionNode conditionNode, _EffectPartType typePart, UnitTB __instance, UnitTB targetUnit)
        {
            bool updateTalentEffectDescription = false;
            bool effected = false;
            if (CheckEffectPartList(conditionNode.m_effectPartList, typePart, __instance, targetUnit, conditionNode.m_strName))
            {
                updateTalentEffectDescription = true;
                effected = true;
            }
            return effected;
        }

        /// <summary>
        /// Reads the list as encoded entries starting at startIndex. A range-trigger header is
        /// followed by a count range at +1, a repeat range at +2 and effect parts from +3. A range
        /// trigger is taken only when the entry at +3 is of typePart. A ConditionTrigger header is
        /// followed by Condition entries. With any other header, each entry from startIndex that
        /// has typePart and CurrentAndLimit accumulation is applied.
        /// </summary>
        static bool CheckEffectPartList(List<EffectPart> m_effectPartList, _EffectPartType typePart, UnitTB __instance, UnitTB targetUnit, string conditionName, int startIndex = 0)
        {

            bool updateTalentEffectDescription = false;
            // An empty list, or a start past the end, reports nothing applied.
            if (m_effectPartList.IsNullOrEmpty() || startIndex >= m_effectPartList.Count) return updateTalentEffectDescription;
            if (m_effectPartList[startIndex].m_effectPartType == _EffectPartTypeEx.RangeTrigger_FixRangeRandomTarget.GetValue() && m_effectPartList[startIndex + 3].m_effectPartType == typePart)
            {
                return CheckEffectPartList_RangeTrigger_FixRangeRandomTarget(m_effectPartList, typePart, __instance, targetUnit, conditionName, startIndex);
            }

            else if (m_effectPartList[startIndex].m_effectPartType == _EffectPartTypeEx.RangeTrigger_DiffRangeDiffEffect_Cover.GetValue() && m_effectPartList[startIndex + 3].m_effectPartType == typePart)
            {
                return CheckEffectPartList_RangeTrigger_DiffRangeDiffEffect_Cover(m_effectPartList, typePart, __instance, targetUnit, conditionName, startIndex);
            }

            else if (m_effectPartList[startIndex].m_effectPartType == _EffectPartTypeEx.RangeTrigger_DiffRangeDiffEffect_Add.GetValue() && m_effectPartList[startIndex + 3].m_effectPartType == typePart)
            {
                return CheckEffectPartList_RangeTrigger_DiffRangeDiffEffect_Add(m_effectPartList, typePart, __instance, targetUnit, conditionName, startIndex);
            }
            else if (m_effectPartList[startIndex].m_effectPartType == _EffectPartTypeEx.ConditionTrigger.GetValue())
            {
                return CheckEffectPartList_ConditionTrigger(m_effectPartList, typePart, __instance, targetUnit, conditionName, startIndex);
            }
            for (int i = startIndex; i < m_effectPartList.Count; i++)
            {
                EffectPart effectPart = m_effectPartList[i];
                if (effectPart.m_effectPartType == typePart && effectPart.m_effectAccumulateType == _EffectAccumulateType.CurrentAndLimit)
                {
                    if (ApplyEffectPart(effectPart, __instance, targetUnit, conditionName))
                    {
                        updateTalentEffectDescription = true;
                    }
                }
            }
            return updateTalentEffectDescription;
        }

        /// <summary>
        /// Picks targets around one unit and applies effect parts to each. The trigger unit is the
        /// target when m_bPercent is set and the source otherwise. m_iValue1 is the radius and
        /// m_iValueLimit the TargetType. A radius of 0 picks the trigger unit alone, and -1 picks
        /// the target or the source with even odds.
        /// </summary>
        static bool CheckEffectPartList_RangeTrigger_FixRangeRandomTarget(List<EffectPart> m_effectPartList, _EffectPartType typePart, UnitTB __instance, UnitTB targetUnit, string conditionName, int startIndex = 0)
        {
            bool updateTalentEffectDescription = false;
            EffectPart effectPart_RangeTrigger_FixRangeRandomTarget = m_effectPartList[startIndex];
            int rangeSize = effectPart_RangeTrigger_FixRangeRandomTarget.m_iValue1;
            int targetLimt = effectPart_RangeTrigger_FixRangeRandomTarget.m_iValue2;
            UnitTB triggerTarget = effectPart_RangeTrigger_FixRangeRandomTarget.m_bPercent ? targetUnit : __instance;
            EffectPart effectPart_MultiEffectPartRange = m_effectPartList[startIndex + 1];

            // UnityEngine.Random.Range with ints excludes the maximum, so values 1 and 3 give 1 or
            // 2, and equal values always give that value.
            int effectCount = UnityEngine.Random.Range(effectPart_MultiEffectPartRange.m_iValue1, effectPart_MultiEffectPartRange.m_iValue2);
            EffectPart effectPart_MultiEffectPartCountRange = m_effectPartList[startIndex + 2];
            int effectTimes = UnityEngine.Random.Range(effectPart_MultiEffectPartCountRange.m_iValue1, effectPart_MultiEffectPartCountRange.m_iValue2);

            var targetUnitList = CollectionPool<List<UnitTB>, UnitTB>.Get();
            if (rangeSize == 0)
            {
                targetUnitList.Add(triggerTarget);
            }
            else if (rangeSize == -1)
            {
                targetUnitList.Add(Utility.random.Next(0, 100) < 50 ? targetUnit : __instance);
            }
            else
            {
                List<Tile> tileList = GridManager.GetTilesWithinRange(triggerTarget.occupiedTile, rangeSize);
                TargetType targetType = (TargetType)effectPart_RangeTrigger_FixRangeRandomTarget.m_iValueLimit;
                foreach (Tile item in tileList)
                {
                    if (item.unit == null) continue;
                    bool midFindOK = false;
                    if (targetType == TargetType.All)
                    {
                        midFindOK = true;
                    }
                    else if (targetType == TargetType.Friendly)
                    {
                        midFindOK = triggerTarget.CheckFriendFaction(item.unit.factionID);
                    }
                    else if (targetType == TargetType.Enemy)
                    {
                        midFindOK = !triggerTarget.CheckFriendFaction(item.unit.factionID);
                    }
                    if (midFindOK)
                    {
                        targetUnitList.Add(item.unit);
                    }
                }
                // When more units qualify than effectCount, a random subset of exactly effectCount
                // units is kept. Otherwise every qualifying unit is kept.
                if (targetUnitList.Count > effectCount)
                {
                    var tmpTargetUnitList = CollectionPool<List<UnitTB>, UnitTB>.Get();
                    Utility.GetRandomElements(targetUnitList, ref tmpTargetUnitList, effectCount);
                    targetUnitList = tmpTargetUnitList;
                }
            }

            foreach (var item in targetUnitList)
            {
                for (int i2 = 0; i2 < effectTimes; i2++)
                {
                    // For each chosen unit, effectTimes applications are made, and each draws its
                    // effect part anew through GetRandomElement(startIndex + 3).
                    if (ApplyEffectPart_Source_Target_Limit(m_effectPartList.GetRandomElement(startIndex + 3), __instance, item, conditionName))
                    {
                        updateTalentEffectDescription = true;
                    }
                }
            }
            CollectionPool<List<UnitTB>, UnitTB>.Release(targetUnitList);
            return updateTalentEffectDescription;
        }

        /// <summary>
        /// Two radii from the header (m_iValue1, m_iValue2) give two effects. Units found within
        /// the first radius get the part at +3, and when the radii differ, units found by
        /// GetUnitsWithinRange for the second radius get the part at +4. Each application repeats
        /// effectTimes times.
        /// </summary>
        static bool CheckEffectPartList_RangeTrigger_DiffRangeDiffEffect_Add(List<EffectPart> m_effectPartList, _EffectPartType typePart, UnitTB __instance, UnitTB targetUnit, string conditionName, int startIndex = 0)
        {
            bool updateTalentEffectDescription = false;
            EffectPart effectPart_RangeTrigger_DiffRangeDiffEffect_Add = m_effectPartList[startIndex];

            int rangeSize1 = effectPart_RangeTrigger_DiffRangeDiffEffect_Add.m_iValue1;

            int rangeSize2 = effectPart_RangeTrigger_DiffRangeDiffEffect_Add.m_iValue2;
            UnitTB triggerTarget = effectPart_RangeTrigger_DiffRangeDiffEffect_Add.m_bPercent ? targetUnit : __instance;
            EffectPart effectPart_MultiEffectPartRange = m_effectPartList[startIndex + 1];

            int effectCount = UnityEngine.Random.Range(effectPart_MultiEffectPartRange.m_iValue1, effectPart_MultiEffectPartRange.m_iValue2);
            EffectPart effectPart_MultiEffectPartCountRange = m_effectPartList[startIndex + 2];
            int effectTimes = UnityEngine.Random.Range(effectPart_MultiEffectPartCountRange.m_iValue1, effectPart_MultiEffectPartCountRange.m_iValue2);
            var targetUnitList = CollectionPool<List<UnitTB>, UnitTB>.Get();
            // found stays true only for the single-unit cases (radius 0 or -1), which are applied
            // with the part at +3 in the block after the range search.
            bool found = true;
            if (rangeSize1 == 0)
            {
                targetUnitList.Add(triggerTarget);
            }
            else if (rangeSize1 == -1)
            {
                targetUnitList.Add(Utility.random.Next(0, 100) < 50 ? targetUnit : __instance);
            }
            else
            {
                found = false;
                TargetType targetType = (TargetType)effectPart_RangeTrigger_DiffRangeDiffEffect_Add.m_iValueLimit;
                GridManagerExtend.GetUnitsWithinRange(triggerTarget.occupiedTile, rangeSize1, targetUnitList, targetType);
                foreach (var item in targetUnitList)
                {
                    for (int i2 = 0; i2 < effectTimes; i2++)
                    {
                        if (ApplyEffectPart_Source_Target_Limit(m_effectPartList[startIndex + 3], __instance, item, conditionName))
                        {
                            updateTalentEffectDescription = true;
                        }
                    }
                }
                if (rangeSize1 != rangeSize2)
                {
                    // The list is cleared and refilled for the second radius with the same
                    // TargetType filter.
                    targetUnitList.Clear();
                    GridManagerExtend.GetUnitsWithinRange(triggerTarget.occupiedTile, rangeSize2, targetUnitList, targetType);
                    foreach (var item in targetUnitList)
                    {
                        for (int i2 = 0; i2 < effectTimes; i2++)
                        {
                            if (ApplyEffectPart_Source_Target_Limit(m_effectPartList[startIndex + 4], __instance, item, conditionName))
                            {
                                updateTalentEffectDescription = true;
                            }
                        }
                    }
                }

            }
            if (found)
            {
                foreach (var item in targetUnitList)
                {
                    for (int i2 = 0; i2 < effectTimes; i2++)
                    {
                        if (ApplyEffectPart_Source_Target_Limit(m_effectPartList[startIndex + 3], __instance, item, conditionName))
                        {
                            updateTalentEffectDescription = true;
                        }
                    }
                }
            }
            CollectionPool<List<UnitTB>, UnitTB>.Release(targetUnitList);
            return updateTalentEffectDescription;
        }

        /// <summary>
        /// Follows the same layout and flow as the Add variant. The second search passes both radii
        /// to GetUnitsWithinRange, so the units getting the part at +4 are those returned by that
        /// two-radius overload.
        /// </summary>
        static bool CheckEffectPartList_RangeTrigger_DiffRangeDiffEffect_Cover(List<EffectPart> m_effectPartList, _EffectPartType typePart, UnitTB __instance, UnitTB targetUnit, string conditionName, int startIndex = 0)
        {
            bool updateTalentEffectDescription = false;
            EffectPart effectPart_RangeTrigger_DiffRangeDiffEffect_Cover = m_effectPartList[startIndex];

            int rangeSize1 = effectPart_RangeTrigger_DiffRangeDiffEffect_Cover.m_iValue1;

            int rangeSize2 = effectPart_RangeTrigger_DiffRangeDiffEffect_Cover.m_iValue2;
            UnitTB triggerTarget = effectPart_RangeTrigger_DiffRangeDiffEffect_Cover.m_bPercent ? targetUnit : __instance;
            EffectPart effectPart_MultiEffectPartRange = m_effectPartList[startIndex + 1];

            int effectCount = UnityEngine.Random.Range(effectPart_MultiEffectPartRange.m_iValue1, effectPart_MultiEffectPartRange.m_iValue2);
            EffectPart effectPart_MultiEffectPartCountRange = m_effectPartList[startIndex + 2];
            int effectTimes = UnityEngine.Random.Range(effectPart_MultiEffectPartCountRange.m_iValue1, effectPart_MultiEffectPartCountRange.m_iValue2);
            var targetUnitList = CollectionPool<List<UnitTB>, UnitTB>.Get();
            bool found = true;
            if (rangeSize1 == 0)
            {
                targetUnitList.Add(triggerTarget);
            }
            else if (rangeSize1 == -1)
            {
                targetUnitList.Add(Utility.random.Next(0, 100) < 50 ? targetUnit : __instance);
            }
            else
            {
                found = false;
                TargetType targetType = (TargetType) effectPart_RangeTrigger_DiffRangeDiffEffect_Cover.m_iValueLimit;
                GridManagerExtend.GetUnitsWithinRange(triggerTarget.occupiedTile, rangeSize1, targetUnitList, targetType);
                foreach (var item in targetUnitList)
                {
                    for (int i2 = 0; i2 < effectTimes; i2++)
                    {
                        if (ApplyEffectPart_Source_Target_Limit(m_effectPartList[startIndex + 3], __instance, item, conditionName))
                        {
                            updateTalentEffectDescription = true;
                        }
                    }
                }
                if (rangeSize1 != rangeSize2)
                {
                    targetUnitList.Clear();
                    // Unlike the Add variant, this call gives both rangeSize1 and rangeSize2.
                    GridManagerExtend.GetUnitsWithinRange(triggerTarget.occupiedTile, rangeSize1, rangeSize2, targetUnitList, targetType);
                    foreach (var item in targetUnitList)
                    {
                        for (int i2 = 0; i2 < effectTimes; i2++)
                        {
                            if (ApplyEffectPart_Source_Target_Limit(m_effectPartList[startIndex + 4], __instance, item, conditionName))
                            {
                                updateTalentEffectDescription = true;
                            }
                        }
                    }
                }

            }
            if (found)
            {
                foreach (var item in targetUnitList)
                {
                    for (int i2 = 0; i2 < effectTimes; i2++)
                    {
                        if (ApplyEffectPart_Source_Target_Limit(m_effectPartList[startIndex + 3], __instance, item, conditionName))
                        {
                            updateTalentEffectDescription = true;
                        }
                    }
                }
            }
            CollectionPool<List<UnitTB>, UnitTB>.Release(targetUnitList);
            return updateTalentEffectDescription;
        }

        /// <summary>
        /// Gates the rest of the list behind the Condition entries that follow the header. If the
        /// list holds no typePart entry from startIndex on, it returns false before any condition
        /// is evaluated.
        /// </summary>
        static bool CheckEffectPartList_ConditionTrigger(List<EffectPart> m_effectPartList, _EffectPartType typePart, UnitTB __instance, UnitTB targetUnit, string conditionName, int startIndex = 0)
        {
            int loop = m_effectPartList.FindIndex(startIndex, x => x.m_effectPartType == typePart);
            if (loop == -1)
            {
                //不包含目标值，无需循环，节约这部分开销
                return false;
            }

            EffectPart effectPart_ConditionTrigger = m_effectPartList[startIndex];

            var conditions = CollectionPool<List<EffectPart>, EffectPart>.Get();

            // index ends at the first entry that is not a Condition, and the recursive call below
            // starts there. For header, Condition, Condition, HP part at startIndex 0, index is 3.
            int index = startIndex + 1;
            for (; index < m_effectPartList.Count; index++)
            {
                if (m_effectPartList[index].m_effectPartType != _EffectPartTypeEx.Condition.GetValue())
                {
                    break;
                }
                conditions.Add(m_effectPartList[index]);
            }
            // With m_bPercent set, every condition must pass and the first failure stops the
            // check. Without it one passing condition is enough and the first pass stops the
            // check. No conditions at all pass either way.
            bool conditionCheckPass = effectPart_ConditionTrigger.m_bPercent || conditions.Count == 0;
            for (int i = 0; i < conditions.Count; i++)
            {
                // Each condition is evaluated against the source unit only, never the target.
                if (TriggerConditionHelper.CheckTriggerCondition(conditions[i], __instance))
                {
                    if (effectPart_ConditionTrigger.m_bPercent)
                    {
                        continue;
                    }
                    else
                    {
                        conditionCheckPass = true;
                        break;
                    }
                }
                else
                {
                    if (effectPart_ConditionTrigger.m_bPercent)
                    {
                        conditionCheckPass = false;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            // The pooled list is released before the recursion, which needs only index and the
            // original list.
            CollectionPool<List<EffectPart>, EffectPart>.Release(conditions);
            return conditionCheckPass &&
                        CheckEffectPartList(m_effectPartList, typePart, __instance, targetUnit, conditionName, index);
        }

        /// <summary>
        /// Chooses how a matched effect part is applied from where its type falls in the extended
        /// enum ranges. Area parts after death hit filtered units around the source and always
        /// report true. Trigger-range parts go through the limited apply and report whether a
        /// condition ID was set. All other types apply the condition IDs to the source and target
        /// and always report true.
        /// </summary>
        static bool ApplyEffectPart(EffectPart effectPart, UnitTB __instance, UnitTB targetUnit, string conditionName)
        {
            var effectPartType = effectPart.m_effectPartType;
            // The range relies on the enum order, with All lowest and Enemy highest. A value
            // between them that is neither Friendly nor Enemy is treated as All.
            if((int)effectPartType >= (int)_EffectPartTypeEx.AfterDeath_Range_All && (int)effectPartType <= (int)_EffectPartTypeEx.AfterDeath_Range_Enemy)
            {
                TargetType targetType = TargetType.All;
                if((int)effectPartType == (int)_EffectPartTypeEx.AfterDeath_Range_Friendly)
                {
                    targetType = TargetType.Friendly;
                }
                else if((int)effectPartType == (int)_EffectPartTypeEx.AfterDeath_Range_Enemy)
                {
                    targetType = TargetType.Enemy;
                }
                ApplyEffectPart_SourceRange(effectPart, __instance, targetType, conditionName);
                return true;
            }
            if((int)effectPartType >= (int)_EffectPartTypeEx.BeforeAttackFromBack && (int)effectPartType <= (int)_EffectPartTypeEx.TriggerEnd)
            {
                return ApplyEffectPart_Source_Target_Limit(effectPart, __instance, targetUnit, conditionName);
            }
            else
            {
                ApplyEffectPart_Source_Target(effectPart, __instance, targetUnit, conditionName);
                return true;
            }
        }

        /// <summary>
        /// m_iValue1 is the condition ID and m_iValue2 a radius, and the unit is the target when
        /// m_bPercent is set and the source otherwise. A zero ID applies nothing and returns false.
        /// A nonzero radius applies the condition to friendly units on tiles within it, and a
        /// radius of 0 applies it to the chosen unit alone with the last argument true.
        /// </summary>
        static bool ApplyEffectPart_Source_Target_Limit(EffectPart effectPart, UnitTB __instance, UnitTB targetUnit, string conditionName)
        {
            UnitTB triggerTarget = effectPart.m_bPercent ? targetUnit : __instance;
            if (effectPart.m_iValue1 != 0)
            {
                int range = effectPart.m_iValue2;
                if (range != 0)
                {
                    var aroundTileList = GridManager.GetTilesWithinRange(triggerTarget.occupiedTile, effectPart.m_iValue2);
                    foreach (var item in aroundTileList)
                    {
                        if (item.unit != null && triggerTarget.CheckFriendFaction(item.unit.factionID))
                        {
                            item.unit.ApplyConditionID(effectPart.m_iValue1, conditionName, false);
                        }
                    }
                }
                else
                {
                    triggerTarget.ApplyConditionID(effectPart.m_iValue1, conditionName, true);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// m_iValue1 is applied to the source and m_iValue2 to the target, and either is skipped
        /// when it is 0. The target is also skipped when it is null.
        /// </summary>
        static void ApplyEffectPart_Source_Target(EffectPart effectPart, UnitTB __instance, UnitTB targetUnit, string conditionName)
        {
            if (effectPart.m_iValue1 != 0)
            {
                __instance.ApplyConditionID(effectPart.m_iValue1, conditionName, true);
            }
            if (effectPart.m_iValue2 != 0 && targetUnit != null)
            {
                targetUnit.ApplyConditionID(effectPart.m_iValue2, conditionName, true);
            }
        }

        /// <summary>
        /// Applies condition m_iValue1 to units within radius m_iValue2 of the source, filtered by
        /// faction relation to the source. Empty tiles are skipped, and the call passes false as
        /// the last argument, as the radius case of the limited apply does.
        /// </summary>
        static void ApplyEffectPart_SourceRange(EffectPart effectPart, UnitTB __instance,  TargetType targetType, string conditionName)
        {
            var aroundTileList = GridManager.GetTilesWithinRange(__instance.occupiedTile, effectPart.m_iValue2);
            foreach (var item in aroundTileList)
            {
                if (item.unit == null) continue;

                bool midFindOK = false;
                if (targetType == TargetType.All)
                {
                    midFindOK = true;
                }
                else if (targetType == TargetType.Friendly)
                {
                    midFindOK = __instance.CheckFriendFaction(item.unit.factionID);
                }
                else if (targetType == TargetType.Enemy)
                {
                    midFindOK = !__instance.CheckFriendFaction(item.unit.factionID);
                }
                if (midFindOK)
                {
                    item.unit.ApplyConditionID(effectPart.m_iValue1, conditionName, false);
                }
            }
        }
    }

}
