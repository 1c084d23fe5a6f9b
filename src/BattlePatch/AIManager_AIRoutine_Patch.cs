/*
 * Replaces the game's AI turn routine for a faction with a coroutine that scores candidate actions
 * and carries out the best one, repeating until the faction's units are done. On each pass, every
 * unit still to move is analysed: one move-only plan per walkable tile, plus item and ability
 * plans from that tile, some of them scored on thread-pool workers. Workers add plans to the
 * shared static nodeList under a lock, and a shared counter tells the coroutine when they have
 * finished. The list is then sorted by score and the top plan is executed by _MoveUnit. The same
 * unit is planned again while it survives without having attacked, and the turn ends when no unit
 * is left to move, no hostile or own unit remains, or no plan exists.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection.Emit;
using System.Threading;
using UnityEngine;
using HarmonyLib;
using Heluo.Wulin;
using FileHelpers;
using BepInEx;
using BepInEx.Logging;

using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.BattlePatch;

namespace Z_XiakePre_Pllugin.BattlePatch
{
    /// <summary>
    /// The Harmony patch targets AIManager.AIRoutine, and its Prefix takes over the whole routine.
    /// </summary>
    [HarmonyPatch(typeof(AIManager), "AIRoutine")]
    class AIManager_AIRoutine_Patch
    {
        /// <summary>
        /// This wraps AIManager.instance. It is created when each turn coroutine starts, and
        /// AnalyseUnit and _MoveUnit use it to call the private WalkableTiles and NoActionForUnit
        /// methods. Those two methods therefore need _NewAIRoutineGroup to have run first.
        /// </summary>
        static Traverse traverse = null;
        static float timeTest = 0;
        static bool isInited = false;
        static bool isBeginThread = false;

        /// <summary>
        /// One candidate plan: which unit acts, the tile it moves to, and optionally an item or
        /// ability aimed at targetTileList. iAbilityValue is the score used for sorting.
        /// iAbilityTargetCount above zero marks a plan that attacks or casts after moving. A plan
        /// with only idn set is a self-use item, and a plan with neither is a plain move.
        /// </summary>
        class AINode
        {
            public UnitTB unitAI;
            public Tile tileMove;
            public ItemDataNode idn;
            public UnitAbility uAb;

            /// <summary>
            /// This counts targets that the estimated damage would kill. It is filled in, but the
            /// sort does not use it.
            /// </summary>
            public int iDeadCount;
            public int iAbilityTargetCount;
            public int iAbilityValue;

            public List<Tile> targetTileList = new List<Tile>();
        }

        /// <summary>
        /// This list is shared by the coroutine and the worker threads. Workers add to it only
        /// under lock(nodeList), and the coroutine clears and sorts it only after AnalyseUnit's
        /// wait loop has seen the counter reach zero.
        /// </summary>
        static List<AINode> nodeList = new List<AINode>();

        /// <summary>
        /// When false, every item and ability analysis runs inline on the coroutine's frame instead
        /// of on the thread pool.
        /// </summary>
        public static bool IsUseThread = true;
        /// <summary>
        /// Returning false makes Harmony skip the original AIRoutine. The replacement coroutine is
        /// hosted on the AIManager instance, so it runs on Unity's main thread.
        /// </summary>
        static bool Prefix(int factionID)
        {
            Init();

            ThreadPool.GetMaxThreads(out var workerThreads, out var completionPortThreads);

            AIManager.instance.StartCoroutine(_NewAIRoutineGroup(factionID));
            return false;
        }

        /// <summary>
        /// This is a one-shot guard. After the first call, isBeginThread is never reset again here.
        /// </summary>
        static void Init()
        {
            if (isInited)
            {
                return;
            }

            isInited = true;

            isBeginThread = false;
            
        }

        /// <summary>
        /// The loop continues while units remain in unitYetToMove, or while the last acting unit is
        /// flagged to act again through bSameUnit. Each pass waits for ongoing actions and battle
        /// dialogue before it plans anything.
        /// </summary>
        static IEnumerator _NewAIRoutineGroup(int factionID)
        {
            traverse = Traverse.Create(AIManager.instance);
            while (GameControlTB.IsActionInProgress())
                yield return null;
            while (GameGlobal.m_bBattleTalk)
                yield return null;
            yield return new WaitForSeconds(1f);
            Faction faction = UnitControl.GetFactionInTurn(factionID);

            
            bool bSameUnit = false;
            UnitTB unit = null;
            while (faction.unitYetToMove.Count > 0 || bSameUnit)
            {
                while (GameGlobal.m_bBattleTalk)
                    yield return null;
                while (GameControlTB.IsActionInProgress())
                    yield return null;
                
                // If no hostile unit is left for this faction, the turn ends after a half-second
                // pause. The same happens when the faction has no units.
                if (UnitControl.GetAllHostile(faction.factionID).Count <= 0)
                {
                    yield return new WaitForSeconds(0.5f);
                    AIManager.instance.EndTurn();
                    yield break;
                }

                if (faction.allUnitList.Count <= 0)
                {
                    yield return new WaitForSeconds(0.5f);
                    AIManager.instance.EndTurn();
                    yield break;
                }

                // Plans from the previous pass are discarded, so every choice is made against the
                // board as it stands now.
                nodeList.Clear();
                timeTest = Time.realtimeSinceStartup;
                // This continuation pass analyses only the unit that just acted, so it can choose
                // another action after moving.
                if (bSameUnit && unit != null && !unit.IsDestroyed())
                {
                    yield return AIManager.instance.StartCoroutine(AnalyseUnit(unit));
                }
                else
                {
                    // Before each analysis, the loop writes that unit's id into currentTurnID.
                    // After the loop, currentTurnID holds the last unit analysed.
                    for (int i = 0; i < faction.unitYetToMove.Count; i++)
                    {
                        faction.currentTurnID = faction.unitYetToMove[i];
                        UnitTB unitAI = faction.allUnitList[faction.currentTurnID];
                        yield return AIManager.instance.StartCoroutine(AnalyseUnit(unitAI));
                    }
                }

                // The flag is cleared before execution and is set again below only if the unit may
                // still act.
                bSameUnit = false;

                // With no plan at all, for example when no unit has a walkable tile, the turn
                // ends.
                if (nodeList.Count <= 0)
                {
                    yield return new WaitForSeconds(0.5f);
                    AIManager.instance.EndTurn();
                    yield break;
                }

                if (nodeList.Count > 0)
                {
                    // CompareFunc sorts in descending order, so nodeList[0] is the highest score
                    // across all analysed units. List.Sort is not stable, so the order among equal
                    // scores is not fixed.
                    nodeList.Sort(CompareFunc);
                }
                
                
                // The unit is remembered so the loop can wait on it and decide whether it acts
                // again.
                unit = nodeList[0].unitAI;
               
                // Set before the plan starts. _MoveUnit clears it on every path it ends through,
                // and the wait below depends on that.
                AIManager.instance.unitInAction = true;
                // This logs the real time spent on analysis, measured from timeTest.
                Debug.Log("计算AI行为用时 ：  " + (Time.realtimeSinceStartup - timeTest));
                // The plan runs as a separate coroutine, and this loop polls until the unit, the
                // game and unitInAction all report idle.
                AIManager.instance.StartCoroutine(_MoveUnit(nodeList[0]));


                
                
                while (unit.InAction() || GameControlTB.IsActionInProgress() || AIManager.instance.unitInAction)
                    yield return null;
                // A surviving unit that has not attacked, or that has bNightFragrance set, is
                // planned again on the next pass. Otherwise the loop pauses for delayBetweenUnit
                // before the next unit.
                if (unit != null && !unit.IsDestroyed() && (!unit.attacked || unit.bNightFragrance))
                {
                    bSameUnit = true;
                }
                else
                {
                    yield return new WaitForSeconds(AIManager.instance.delayBetweenUnit);
                }
                // Checking battleEnded after every action stops the coroutine without calling
                // EndTurn.
                if (GameControlTB.battleEnded)
                    yield break;
            }
            // This is reached only when unitYetToMove is empty and no continuation is pending.
            faction.allUnitMoved = true;
            yield return new WaitForSeconds(0.5f);
            AIManager.instance.EndTurn();
        }

        /// <summary>
        /// Executes one plan. It highlights the unit and pauses half a second if the unit moves or
        /// acts, moves the unit, then takes one of three branches: cast or attack, use an item on
        /// itself, or finish the unit's move. A stunned unit does nothing and is passed to the
        /// private NoActionForUnit.
        /// </summary>
        static IEnumerator _MoveUnit(AINode node)
        {
            while (GameControlTB.IsActionInProgress())
                yield return null;
            while (GameGlobal.m_bBattleTalk)
                yield return null;

            // A unit destroyed or removed from the board since analysis releases unitInAction and
            // does nothing.
            if (node.unitAI == null || node.unitAI.IsDestroyed() || node.unitAI.occupiedTile == null)
            {
                AIManager.instance.unitInAction = false;
                yield break;
            }

            if (node.tileMove != node.unitAI.occupiedTile || node.iAbilityTargetCount > 0)
            {
                GridManager.AISelect(node.unitAI.occupiedTile);
                yield return new WaitForSeconds(0.5f);
            }

            bool isMove = false;

            if (!node.unitAI.IsStunned())
            {
                // isMove records whether the unit changed tile. It later selects recovery level 2
                // rather than 1, matching the GetRecoveHPMPValue(2) or (1) used to score the tile
                // in AnalyseUnit.
                if (node.tileMove != node.unitAI.occupiedTile)
                {
                    node.unitAI.Move(node.tileMove);
                    while (node.unitAI.InAction() || GameControlTB.IsActionInProgress())
                        yield return null;
                    isMove = true;
                }


                // A skill plan moves first and then attacks from the new tile. An item that
                // carries a skill is consumed and then cast through a clone flagged bItemSkill,
                // which is the flag the hit condition patch checks.
                if (node.iAbilityTargetCount > 0)
                {
                    if (node.idn == null)
                    {
                        // For a plain skill, AbilityActivated is called with the original ability
                        // before the attack.
                        node.unitAI.AbilityActivated(node.uAb, false);
                    }
                    else
                    {
                        
                        node.unitAI.AI_ItemActivated(node.idn);

                        // The clone keeps the shared ability object free of the bItemSkill flag.
                        node.uAb = node.uAb.Clone();
                        node.uAb.bItemSkill = true;
                        
                    }

                    // The attack covers every tile in the plan's shape, as collected in
                    // AnalyseAddAINode.
                    node.unitAI.Attack(node.targetTileList, node.uAb);
                    
                    while (node.unitAI.InAction() || GameControlTB.IsActionInProgress())
                        yield return null;
                    AIManager.instance.unitInAction = false;
                    yield return null;
                    yield break;
                }

                // This branch is a self-use item plan from AnalyseItemFromTile, with no skill and
                // iAbilityTargetCount of zero. It returns without calling UnitControl.MoveUnit.
                if (node.idn != null)
                {
                    node.unitAI.AI_ItemActivated(node.idn);
                    node.unitAI.AI_ActivateUseItemSelf(node.idn);

                    while (node.unitAI.InAction() || GameControlTB.IsActionInProgress())
                        yield return null;
                    AIManager.instance.unitInAction = false;
                    yield return null;
                    yield break;
                }

                // The flag is cleared before the move is finished, so the check in
                // _NewAIRoutineGroup allows another pass only if the unit has not attacked.
                if (node.unitAI.bNightFragrance)
                {
                    node.unitAI.bNightFragrance = false;
                }

                // This is the move-only path. If the unit never attacked this turn, it regains HP
                // and MP: level 2 after moving, level 1 when it stayed put.
                UnitControl.MoveUnit(node.unitAI);
                if (!node.unitAI.attacked)
                {
                    if (isMove)
                    {
                        node.unitAI.RecoveHPMP(2);
                    }
                    else
                    {
                        node.unitAI.RecoveHPMP(1);
                    }
                }

                AIManager.instance.unitInAction = false;
            }
            else
            {

                traverse.Method("NoActionForUnit", new object[] { node.unitAI }).GetValue();
            }

            
        }

        /// <summary>
        /// Sorts plans by score, highest first. Scores 30 and 50 return 1, so 50 comes before 30.
        /// Equal scores return 0.
        /// </summary>
        static int CompareFunc(AINode node_a, AINode node_b)
        {
            if (node_a.iAbilityValue > node_b.iAbilityValue)
            {
                return -1;
            }
            else if (node_a.iAbilityValue < node_b.iAbilityValue)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds plans for one unit from every walkable tile. Each tile gets a move-only node.
        /// Unless the unit has the BindTarget debuff, the tile also gets an item analysis for every
        /// usable item and an ability analysis for every available ability, each either queued to
        /// the pool or run inline. The iterator finishes only once every queued analysis has
        /// decremented the counter.
        /// </summary>
        public static IEnumerator AnalyseUnit(UnitTB unit)
        {
            
            List<Tile> walkableTiles = traverse.Method("WalkableTiles", new object[] { unit }).GetValue<List<Tile>>();
            unit.CheckAI();

            int counter = 0;

            // Every queued work item calls this in its finally block. The counter cannot stay
            // above zero because of an exception, so the wait loop at the end always exits.
            Action action = () => { Interlocked.Decrement(ref counter); };

            foreach (Tile tile in walkableTiles)
            {
                if (tile == null)
                    continue;
                float AITileValue = unit.GetAITileValue(tile);
                float AITileRate = unit.GetAITileRate(tile);
                // The unit's general threat value, taken with a null target, is added to the tile
                // rate. That sum weights the recovery the unit would get by resting on or moving
                // to this tile.
                float unitThreat = unit.GetThreatUnitValue(null);
                AITileRate += unitThreat;
                if (tile == unit.occupiedTile)
                {
                    AITileValue += AITileRate * unit.GetRecoveHPMPValue(1);
                }
                else
                {
                    AITileValue += AITileRate * unit.GetRecoveHPMPValue(2);
                }

                AINode moveNode = new AINode();
                moveNode.unitAI = unit;
                moveNode.tileMove = tile;
                // Example: a tile value of 12.4 with a rate of 0.5 and a recovery value of 20
                // gives 22.4, which is stored as 22.
                moveNode.iAbilityValue = (int)Math.Round(AITileValue);
                lock (nodeList)
                {
                    nodeList.Add(moveNode);
                }
                
                if (unit.GetEffectPartAbsoluteDebuff(_EffectPartType.BindTarget, null))
                {
                    continue;
                }
                // Items are considered only when the item cooldown is zero, the unit has not
                // attacked, and neither the SummonTrapCount nor the AIBindAttackType debuff is
                // absolute. Only items whose m_iUseTime is 2 are analysed.
                if (unit.useItemCD == 0 && !unit.attacked && !unit.GetEffectPartAbsoluteDebuff(_EffectPartType.SummonTrapCount, null) 
                    && !unit.GetEffectPartAbsoluteDebuff(_EffectPartType.AIBindAttackType, null))
                {
                    for (int i = 0; i < unit.characterData.Itemlist.Count; i++)
                    {
                        int itemid = unit.characterData.Itemlist[i].m_iItemID;
                        ItemDataNode idn = Game.ItemData.GetItemDataNode(itemid);
                        if (idn != null && idn.m_iUseTime == 2)
                        {
                            if (IsUseThread)
                            {
                                // The increment happens before queuing, so the counter cannot
                                // reach zero while this item is still pending.
                                Interlocked.Increment(ref counter);

                                // The state object passes this iteration's unit, tile and item to
                                // the worker, rather than the lambda capturing the loop variables.
                                object userThreadData = new AnalyseItemNode(unit, tile, idn, action);
                                ThreadPool.QueueUserWorkItem((state) => 
                                { 
                                    var s = state as AnalyseItemNode;
                                    try
                                    {
                                        AnalyseItemFromTile(s.unit, s.tile, s.itemData);
                                    }
                                    finally
                                    {
                                        s.action();
                                    }

                                }, userThreadData);
                            }
                            else
                            {
                                AnalyseItemFromTile(unit, tile, idn);
                            }
                            
                        }
                    }
                }

                for (int j = 0; j < unit.unitAbilityList.Count; j++)
                {
                    // IsAbilityAvailable returning 0 is the condition for an ability to be
                    // analysed.
                    if (unit.unitAbilityList[j] != null && unit.IsAbilityAvailable(j) == 0)
                    {
                        AnalyseAbilityNode analyNode = new AnalyseAbilityNode(unit, tile, unit.unitAbilityList[j], action);

                        if (IsUseThread)
                        {
                            Interlocked.Increment(ref counter);
                            ThreadPool.QueueUserWorkItem((state) => 
                            {
                                var ss = state as AnalyseAbilityNode;
                                try
                                {
                                    AnalyseAbilityFromTile(ss.unit, ss.tile, ss.unitAbility);
                                }
                                finally
                                {
                                    ss.action();
                                }

                            }, analyNode);
                        }
                        else
                        {
                            AnalyseAbilityFromTile(unit, tile, unit.unitAbilityList[j]);
                        }
                    }
                }
            }

            // This polls once per frame, logging a line each time, until every worker has
            // finished.
            while(counter > 0)
            {
                Common.Log.Info("等待分析AI行为完成");
                yield return null;
            }
            
        }

        /// <summary>
        /// Carries one unit, tile and ability, plus the completion callback, into a thread-pool
        /// work item.
        /// </summary>
        class AnalyseAbilityNode
        {
            public UnitTB unit;
            public Tile tile;
            public UnitAbility unitAbility;
            public Action action;

            public AnalyseAbilityNode(UnitTB unit, Tile tile, UnitAbility unitAbility, Action action)
            {
                this.unit = unit;
                this.tile = tile;
                this.unitAbility = unitAbility;
                this.action = action;
            }
        }

        /// <summary>
        /// Would log and swallow an analysis exception and always signal completion. The lambdas
        /// that are actually queued signal completion in a finally too, so a throwing work item
        /// never leaves the counter above zero.
        /// </summary>
        static void AnalyseAbilityFormTileThread(object state)
        {
            Console.WriteLine("AnalyseAbilityFormTileThread : " + Thread.CurrentThread.ManagedThreadId);
            AnalyseAbilityNode ss = state as AnalyseAbilityNode;
            try
            {
                
                AnalyseAbilityFromTile(ss.unit, ss.tile, ss.unitAbility);
            }
            catch(Exception ex)
            {
                Console.WriteLine("AnalyseAbilityFormTileThread exception : " + ex.Message);
            }
            finally
            {
                Console.WriteLine("AnalyseAbilityFormTileThread after: " + Thread.CurrentThread.ManagedThreadId);
                ss.action();
            }
        }

        /// <summary>
        /// Carries one unit, tile and item, plus the completion callback, into a thread-pool work
        /// item.
        /// </summary>
        class AnalyseItemNode
        {
            public UnitTB unit;
            public Tile tile;
            public ItemDataNode itemData;
            public Action action;

            public AnalyseItemNode(UnitTB unit, Tile tile, ItemDataNode itemData, Action action)
            {
                this.unit = unit;
                this.itemData = itemData;
                this.tile = tile;
                this.action = action;
            }
        }

        /// <summary>
        /// Turns one item at one origin tile into plans. An item with no skill becomes a self-use
        /// plan scored by AIUseItemSelfScore. An item whose skill id has no ability adds nothing.
        /// Otherwise it builds target shapes as AnalyseAbilityFromTile does, but without the
        /// BindFriend filter.
        /// </summary>
        static void AnalyseItemFromTile(UnitTB unit, Tile tile, ItemDataNode idn)
        {
            List<Tile> tileList = new List<Tile>();
            int skillID = idn.GetSkillID();
            if (skillID == 0)
            {
                AINode node = new AINode();
                node.unitAI = unit;
                node.tileMove = tile;
                node.idn = idn;
                node.uAb = null;
                node.targetTileList.Add(tile);
                node.iAbilityValue = unit.AIUseItemSelfScore(idn);
                lock (nodeList)
                {
                    nodeList.Add(node);
                }
                return;
            }
            
            UnitAbility uAb = AbilityManagerTB.GetUnitAbility(skillID);
            if (uAb == null)
            {
                return;
            }
            if (uAb.targetArea == _TargetArea.Self)
            {
                // With target selection, each candidate centre is the origin or a tile within
                // range, and each centre plus its aoe radius is scored as its own plan.
                if (uAb.requireTargetSelection)
                {
                    List<Tile> validList = new List<Tile>();
                    validList.Add(tile);
                    validList.AddRange(GridManager.GetTilesWithinRange(tile, uAb.range));


                    foreach (Tile tile2 in validList)
                    {
                        // tileList is reused for every shape. This works because AnalyseAddAINode
                        // copies it into the node before the next Clear.
                        tileList.Clear();
                        tileList.Add(tile2);
                        if (uAb.aoeRange != 0)
                        {
                            tileList.AddRange(GridManager.GetTilesWithinRange(tile2, uAb.aoeRange));
                        }

                        AnalyseAddAINode(unit, tile, tileList, uAb, idn);
                    }
                    return;
                }
                tileList.Add(tile);

                if (uAb.aoeRange != 0)
                {
                    tileList.AddRange(GridManager.GetTilesWithinRange(tile, uAb.aoeRange));
                }

                AnalyseAddAINode(unit, tile, tileList, uAb, idn);
                return;
            }

            // Directional shapes get one plan for each neighbour direction. A target area other
            // than Line, Cone or Fan leaves the list empty, and AnalyseAddAINode then returns
            // without adding anything.
            foreach (Tile tile2 in tile.neighbours)
            {
                tileList.Clear();
                if (uAb.targetArea == _TargetArea.Line)
                {
                    tileList.AddRange(GridManager.GetTileInLine(tile, tile2, uAb.range));
                }
                else if (uAb.targetArea == _TargetArea.Cone)
                {
                    tileList.AddRange(GridManager.GetTileInCone60(tile, tile2, uAb.range));
                }
                else if (uAb.targetArea == _TargetArea.Fan)
                {
                    tileList.AddRange(GridManager.GetTileInFan1(tile, tile2, uAb.range));
                }
                AnalyseAddAINode(unit, tile, tileList, uAb, idn);
            }
        }

        /// <summary>
        /// Turns one ability at one origin tile into plans, one for each target shape: a single
        /// self-centred area, one area for each selectable centre, or one Line, Cone or Fan for
        /// each neighbour direction. Each shape is scored and kept by AnalyseAddAINode.
        /// </summary>
        static void AnalyseAbilityFromTile(UnitTB unit, Tile tile, UnitAbility uab)
        {
            List<Tile> tileList = new List<Tile>();

            bool needGroup = false;
            Tile groupTarget = null;

            // Under the BindFriend debuff, only shapes that include the bound friend's tile are
            // kept. If that friend cannot be found, no filter applies.
            if (unit.GetEffectPartAbsoluteDebuff(_EffectPartType.BindFriend, null))
            {
                UnitTB friend = UnitControl.instance.FindUnit(unit.FindConditionEffectPartID(_EffectPartType.BindFriend));
                if (friend != null)
                {
                    needGroup = true;
                    groupTarget = friend.occupiedTile;
                }
            }

            if (uab.targetArea == _TargetArea.Self)
            {
                if (uab.requireTargetSelection)
                {
                    List<Tile> validList = new List<Tile>();
                    validList.Add(tile);
                    validList.AddRange(GridManager.GetTilesWithinRange(tile, uab.range));


                    foreach (Tile tile2 in validList)
                    {
                        tileList.Clear();
                        tileList.Add(tile2);
                        if (uab.aoeRange != 0)
                        {
                            tileList.AddRange(GridManager.GetTilesWithinRange(tile2, uab.aoeRange));
                        }

                        if (!needGroup || tileList.Contains(groupTarget))
                        {
                            AnalyseAddAINode(unit, tile, tileList, uab, null);
                        }
                    }

                    return;
                }
                tileList.Add(tile);

                if (uab.aoeRange != 0)
                {
                    tileList.AddRange(GridManager.GetTilesWithinRange(tile, uab.aoeRange));
                }

                if (!needGroup || tileList.Contains(groupTarget))
                {
                    AnalyseAddAINode(unit, tile, tileList, uab, null);
                }

            }
            else
            {
                foreach (Tile tile2 in tile.neighbours)
                {
                    tileList.Clear();
                    if (uab.targetArea == _TargetArea.Line)
                    {
                        // The range is cast to int for the grid shape helpers.
                        tileList.AddRange(GridManager.GetTileInLine(tile, tile2, (int)uab.range));
                    }
                    else if (uab.targetArea == _TargetArea.Cone)
                    {
                        tileList.AddRange(GridManager.GetTileInCone60(tile, tile2, (int)uab.range));
                    }
                    else if (uab.targetArea == _TargetArea.Fan)
                    {
                        tileList.AddRange(GridManager.GetTileInFan1(tile, tile2, (int)uab.range));
                    }
                    if (!needGroup || tileList.Contains(groupTarget))
                    {
                        AnalyseAddAINode(unit, tile, tileList, uab, null);
                    }
                }
            }
        }

        /// <summary>
        /// Scores one shape cast from origTile. The score starts as the rounded tile value. Each
        /// hostile target in the shape then adds damage weighted by critical rate, threat and kill
        /// chance, and each friendly target adds healing, SP and debuff-removal value. The plan is
        /// kept only if it has at least one counted target and a positive total score.
        /// </summary>
        static void AnalyseAddAINode(UnitTB unit, Tile origTile, List<Tile> tileList, UnitAbility uab, ItemDataNode idn)
        {
            if (tileList == null || tileList.Count <= 0)
            {
                return;
            }

            List<UnitTB> validUnitList = new List<UnitTB>();

            AINode aiNode = new AINode();

            float threatRate = unit.GetAITileRate(origTile);
            float AITileValue = unit.GetAITileValue(origTile);

            aiNode.unitAI = unit;
            aiNode.tileMove = origTile;
            aiNode.idn = idn;
            aiNode.uAb = uab;
            aiNode.iAbilityValue = (int)Math.Round(AITileValue);
            // The tiles are copied because callers clear and refill their list for the next shape.
            aiNode.targetTileList.AddRange(tileList.ToArray());

            foreach (Tile itile in tileList)
            {
                if (itile == null || itile.unit == null)
                    continue;
                // Both is handled only in this hostile branch, because the friendly branch is an
                // else-if. A Both ability therefore scores enemies only.
                if (uab.effectType == _EffectType.Hostile || uab.effectType == _EffectType.Both)
                {
                    if (!unit.CheckFriendFaction(itile.unit.factionID))
                    {
                        UnitTB targetUnit = itile.unit;
                        UnitTB outUnit;
                        // A target shielded by BlockAttackNum is replaced by its protector, but
                        // only if that protector has not been counted yet and stands outside the
                        // shape.
                        if (itile.GetEffectPartAbsoluteBuff(_EffectPartType.BlockAttackNum, itile.unit))
                        {
                            outUnit = itile.GetEffectPartUnit(_EffectPartType.BlockAttackNum);
                            if (outUnit != null && !validUnitList.Contains(outUnit) && !tileList.Contains(outUnit.occupiedTile))
                            {
                                targetUnit = outUnit;
                                validUnitList.Add(outUnit);
                            }
                        }

                        // A target with an absolute IndKillable buff and zero remaining on-hit
                        // count is skipped entirely: it adds no score and no target count.
                        if (targetUnit.GetEffectPartAbsoluteBuff(_EffectPartType.IndKillable) && targetUnit.GetEffectPartAbsoluteBuffOnHitCount(_EffectPartType.IndKillable) == 0)
                            continue;

                        // A stealthed target still adds damage score, but it does not count as a
                        // target. A shape that hits only stealthed units is therefore dropped.
                        if (!itile.unit.bStealth)
                        {
                            aiNode.iAbilityTargetCount++;
                        }

                        // Talent checks run on a clone, so position-based adjustments do not
                        // change the shared ability.
                        UnitAbility uabClone = uab.Clone();

                        unit.CheckTalentPosition(targetUnit, uabClone, origTile, false);

                        int iDamage = unit.GetAbilityToTargetDamage(targetUnit, uabClone, origTile);
                        //算法
                        //1,命中 100%
                        float damage_Accuracy = 1;

                        //2,暴击 150%
                        float damage_CriticalHit = unit.GetAbilityToTargetCriticalRate(targetUnit, uabClone, origTile) * 0.5f + 1;

                        // In BACKSTAP mode with an aiTarget set, threat is measured from that
                        // target's point of view. Otherwise it is measured from the acting unit's.
                        float damageEnmity = unit.aiMode != _AIMode.BACKSTAP || unit.aiTarget == null ? unit.GetThreatUnitValue(itile.unit) : unit.aiTarget.GetThreatUnitValue(itile.unit);

                        // Example: a base damage of 100 with a critical rate of 0.2 gives a factor
                        // of 1.1 and 110 expected damage.
                        iDamage = (int)Math.Round(damage_Accuracy * damage_CriticalHit * iDamage);


                        //4,斩杀 100%, 额外增加50% 权值
                        float killFactor;
                        // Continuing the example: a target with under 110 HP counts as a kill and
                        // gets a factor of 1.5. With threat 0.5 and threatRate 0.5, the weighting
                        // is 1.0, so 1 × 1.1 × 110 × 1.0 × 1.5 = 181.5, which rounds to 182.
                        if (targetUnit.GetUnitHP() < iDamage)
                        {
                            aiNode.iDeadCount++;
                            killFactor = 1.5f;
                        }
                        else
                        {
                            killFactor = 1;
                        }

                        damageEnmity = damageEnmity + threatRate;
                        iDamage = (int)Math.Round(damage_Accuracy * damage_CriticalHit * iDamage * damageEnmity * killFactor);

                        aiNode.iAbilityValue += iDamage;
                    }
                }
                else if (uab.effectType == _EffectType.Friendly || uab.effectType == _EffectType.Heal)
                {
                    if (unit.CheckFriendFaction(itile.unit.factionID))
                    {
                        UnitAbility uabClone = uab.Clone();

                        unit.CheckTalentPosition(itile.unit, uabClone, origTile, false);

                        float uabFactor = 0;
                        int distance = GridManager.Distance(origTile, itile.unit.occupiedTile);
                        int damageNumber = unit.GetAbilityToTargetDamage(itile.unit, uabClone, origTile);
                        // The SP recovery estimate is the fixed RecoverySkill value plus a
                        // percentage of the target's full SP.
                        float uabFactorFix = unit.GetUnitAbilityValue(_EffectPartType.RecoverySkill, uabClone, distance, false);
                        float uabFactorPer = uabFactorFix;
                        uabFactorPer = 0.01f * itile.unit.fullSP * unit.GetUnitAbilityValuePercent(_EffectPartType.RecoverySkill, uabClone, distance, false);
                        int spValueRecover = (int)Math.Round(uabFactorFix + uabFactorPer);
                        int hpValueLost = itile.unit.fullHP - itile.unit.HP;
                        int spValueLost = itile.unit.fullSP - itile.unit.SP;
                        int debuffCount = itile.unit.GetDebuffCount();
                        int buffCleanUpNum = 0;
                        if (!unit.GetUnitAbilityAbsoluteBuff(_EffectPartType.RemoveDebuff, uabClone))
                        {
                            buffCleanUpNum = (int)Math.Round(unit.GetUnitAbilityValue(_EffectPartType.RemoveDebuff, uabClone, distance, true));
                        }
                        else
                        {
                            // An absolute RemoveDebuff buff is treated as clearing 99 debuffs, so
                            // in practice all of the target's debuffs count.
                            buffCleanUpNum = 99;
                        }

                        float HPR = itile.unit.HP;
                        float SPR = itile.unit.SP;
                        HPR = HPR / itile.unit.fullHP;
                        SPR = SPR / itile.unit.fullSP;
                        float accuracyFactor = 1 + threatRate;
                        float criticalFactor = unit.GetAbilityCriticalRate(uabClone, distance, unit.occupiedTile) * 0.5f + 1;

                        // HP and SP count only when the target is below half. Example: HP 30 of
                        // 100 gives HPR 0.3, with 70 HP lost and a heal of 50. With critical
                        // factor 1 and threatRate 0, this adds 0.7 × 50 = 35.
                        if (HPR < 0.5f)
                        {
                            uabFactor += criticalFactor * (1 - HPR) * Math.Min(hpValueLost, damageNumber) * accuracyFactor;
                        }
                        if (SPR < 0.5f)
                        {
                            uabFactor += (1 - SPR) * Math.Min(spValueLost, spValueRecover) * accuracyFactor;
                        }
                        // Each debuff that can be removed adds 150, scaled by the accuracy factor.
                        // Two debuffs with unlimited cleanup add 300.
                        uabFactor += 150 * Math.Min(debuffCount, buffCleanUpNum) * accuracyFactor;
                        int uabFactorCombine = (int)Math.Round(uabFactor);
                        aiNode.iAbilityValue += uabFactorCombine;
                        aiNode.iAbilityTargetCount++;
                    }
                }
            }
            // A plan with no counted target, or a total of zero or less, is discarded. The
            // move-only node for the tile already covers standing there.
            if (aiNode.iAbilityTargetCount > 0 && aiNode.iAbilityValue > 0)
            {
                lock (nodeList)
                {
                    nodeList.Add(aiNode);
                }
            }
        }
    }
}
