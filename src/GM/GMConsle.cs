/*
 * Draws an in-game IMGUI console that edits live game state, plus a performance readout that is
 * always shown. OnGUI runs on every GUI pass. A toggle opens one window whose id picks its body:
 * id 1 draws BattleGM while GameGlobal.m_bBattle is set, and id 0 draws NormalGM otherwise. Init
 * fills the effect-name lookup tables once, and only on the battle path, because only BattleGM's
 * DrawEffectParts reads them. Update counts frames and recomputes m_fps on a real-time interval,
 * and OnGUI prints that value. Buttons that read text fields parse them with TryParse at click
 * time, so text that does not parse skips the game call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Heluo.Wulin;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Data;
using HarmonyLib;
using Z_XiakePre_Pllugin.BattlePatch;
using Heluo;
using Z_XiakePre_Pllugin.UI;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.GM
{
    /// <summary>
    /// Unity calls Awake, Start, Update and OnGUI on this component, so every field persists across
    /// frames for as long as the component exists.
    /// </summary>
    class GMConsle : UnityEngine.MonoBehaviour
    {

        /// <summary>
        /// GUI.Window returns the moved rectangle and OnGUI stores it back here, so dragging the
        /// window persists. Both the normal window and the battle window use this one rectangle, so
        /// they open at the same place.
        /// </summary>
        UnityEngine.Rect windowRect = new UnityEngine.Rect(0, 30, 600, 900);

        UnityEngine.Rect battlePropRect = new UnityEngine.Rect(0, 0, 600, 200);

        /// <summary>
        /// State of the "GM窗口" toggle drawn at the top-left by OnGUI; when false, no window is
        /// drawn.
        /// </summary>
        private bool bOpenGm;
        private bool bOpenGameState;
        /// <summary>
        /// These text fields start with prompt text that int.TryParse rejects, so the buttons bound
        /// to them do nothing until the user types a number. timeScale starts at "1", which does
        /// parse.
        /// </summary>
        private string titleId = "输入称号id";
        private string itemId = "输入道具id,数量";
        private string npcId = "输入侠客id";
        private string talentId = "输入天赋id";
        private string routineId = "输入招式id";
        private string neigongId = "输入内功id";
        private string routineExp = "输入套路经验";
        private string timeScale = "1";

        private string[] skins = { "经典原皮", "少年盟主", "边城浪子" };
        private string[] skinToModelName = { "Player", "Player_young", "Player_langzi" };

        /// <summary>
        /// Receive the TryParse results. On failure the out value is set to 0 but is not used,
        /// because each call sits inside an if.
        /// </summary>
        private int iTitleid;
        private int iItemid;
        private int iItemNum;
        private int iRoutineId;
        private int iNeigongId;
        private int iTalentId;
        private int iRoutineExp;
        private int iNpcId;
        private float fTimeScale;

        private int skinIdx;
        /// <summary>
        /// Rebuilt from allUnits on every BattleGM pass; 20 is only the initial capacity.
        /// </summary>
        private List<string> unitsName = new List<string>(20);
        private UnityEngine.Vector2 unitsScrollPos;
        /// <summary>
        /// Selected index into both allUnits and unitsName, which share an order. BattleGM resets
        /// it to 0 when the unit list shrinks below it.
        /// </summary>
        private int unitIdx;
        private UnityEngine.Vector2 neigongEffectsScrollPos;
        private UnityEngine.Vector2 allEffectsScrollPos;
        /// <summary>
        /// Filled once by Init. The name lookups fall back to the enum's ToString for any key that
        /// is not present.
        /// </summary>
        private Dictionary<_EffectPartType, string> effectNameMap = new Dictionary<_EffectPartType, string>();
        private Dictionary<_EffectAccumulateType, string> effectAccumulateTypeMap = new Dictionary<_EffectAccumulateType, string>();
        /// <summary>
        /// Guards Init, because calling Dictionary.Add again with the same keys would throw.
        /// </summary>
        private bool isInit;

        /// <summary>
        /// Bound to two text fields in BattleGM, one inside the conditions scroll view and one
        /// below it, so typing in either changes both.
        /// </summary>
        string sAddConditionID = "";
        int iAddConditionID;

        /// <summary>
        /// Fed into a BattleTriggerClip as trigger values 1 to 3 when the "添加单位" button is pressed.
        /// </summary>
        int addUnitID;
        int addUnitFaction;
        int addUnitTileID;

        int iEndID;
        /// <summary>
        /// Battle id that NormalGM's "进入战斗" button passes to StartBattle; it is editable through an
        /// IntField.
        /// </summary>
        private int iBattleID = 105002;

        private bool bShowNeigongConditions = true;
        private bool bShowConditions = true;

        private UnityEngine.GUIStyle customStyle;

        public bool m_showtexture = false;

        /// <summary>
        /// Seconds of real time between FPS recomputations. m_frames counts frames since
        /// m_lastTime, and m_fps holds the last result.
        /// </summary>
        public float m_intervalTime = 0.5f;
        private float m_lastTime;
        private float m_frames;
        private float m_fps;

        /// <summary>
        /// Configures the stats label style. The style field initializer runs before Awake, so
        /// style is already non-null here.
        /// </summary>
        private void Awake()
        {
            this.style.alignment = UnityEngine.TextAnchor.UpperRight;
            this.style.fontSize = 14;
            this.style.normal.textColor = UnityEngine.Color.white;
        }


        /// <summary>
        /// Builds a button-based style once and caches it. It must run inside OnGUI, because Unity
        /// only allows GUI.skin to be accessed there. Grey backgrounds go on the off states and
        /// green on the on states, so a Toggle drawn with this style shows green with white text
        /// while it is checked.
        /// </summary>
        private void InitCustomStyle()
        {
            if (customStyle == null)
            {
                customStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.button);
                customStyle.alignment = UnityEngine.TextAnchor.MiddleCenter;
                customStyle.fontSize = 14;
                customStyle.margin = new UnityEngine.RectOffset(4, 4, 4, 4);

                // A 1x1 texture is stretched as a flat colour background. Apply uploads the pixel,
                // without which the SetPixel change would not show.
                var normalTexture = new UnityEngine.Texture2D(1, 1);
                normalTexture.SetPixel(0, 0, new UnityEngine.Color(0.85f, 0.85f, 0.85f));
                normalTexture.Apply();

                var enableTexture = new UnityEngine.Texture2D(1, 1);
                enableTexture.SetPixel(0, 0, new UnityEngine.Color(0.2f, 0.6f, 0.2f));
                enableTexture.Apply();

                customStyle.normal.background = normalTexture;
                customStyle.hover.background = normalTexture;

                customStyle.onNormal.background = enableTexture;
                customStyle.onHover.background = enableTexture;

                var black = UnityEngine.Color.black;
                var white = UnityEngine.Color.white;
                customStyle.normal.textColor = black;
                customStyle.hover.textColor = black;
                customStyle.active.textColor = black;

                customStyle.onNormal.textColor = white;
                customStyle.onHover.textColor = white;
                customStyle.onActive.textColor = white;
                customStyle.onFocused.textColor = white;
            }
        }

        /// <summary>
        /// Sets the baseline for the first FPS interval.
        /// </summary>
        void Start()
        {
            m_lastTime = UnityEngine.Time.realtimeSinceStartup;
            m_frames = 0;
        }

        /// <summary>
        /// Counts frames and, once more than m_intervalTime has passed, divides the count by the
        /// elapsed time. For example, 31 frames over 0.51 s gives about 60.8. realtimeSinceStartup
        /// ignores Time.timeScale, so the FPS stays correct while the GM pause button has time
        /// frozen.
        /// </summary>
        void Update()
        {
            ++m_frames;
            float timeNow = UnityEngine.Time.realtimeSinceStartup;
            if (timeNow - m_lastTime > m_intervalTime)
            {
                m_fps = m_frames / (timeNow - m_lastTime);
                m_frames = 0;
                m_lastTime = UnityEngine.Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Unity may call this several times per frame for layout and repaint events. Each call
        /// redraws the toggle, the selected window and the stats area.
        /// </summary>
        private void OnGUI()
        {
            bOpenGm = UnityEngine.GUILayout.Toggle(bOpenGm, "GM窗口");
            if (bOpenGm)
            {
                // Init runs only on the battle path, because the maps are read only by
                // DrawEffectParts under BattleGM. After the first call it returns at once.
                if (GameGlobal.m_bBattle)
                {
                    Init();
                    windowRect = UnityEngine.GUI.Window(1, windowRect, WindowFunction, "战斗GM窗口");
                }
                else
                {
                    windowRect = UnityEngine.GUI.Window(0, windowRect, WindowFunction, "GM窗口");
                }
            }
            // Places the stats area near the top-right corner. On a 1920-pixel-wide screen it
            // starts at x = 1720 and is 190 wide and 100 tall.
            int width = UnityEngine.Screen.width;
            UnityEngine.GUILayout.BeginArea(new UnityEngine.Rect(width - 200, 10, 190, 100));

            // The profiler reports bytes, and dividing twice by 1024 gives MB. For example,
            // 52,428,800 bytes gives 50.0 MB.
            float monoUsed = UnityEngine.Profiler.GetMonoUsedSize() / 1024f / 1024f;
            float totalAllocated = UnityEngine.Profiler.GetTotalAllocatedMemory() / 1024f / 1024f;
            float totalReserved = UnityEngine.Profiler.GetTotalReservedMemory() / 1024f / 1024f;
            float unusedReserved = UnityEngine.Profiler.GetTotalUnusedReservedMemory() / 1024f / 1024f;
            // sb is shared with BattleGM, so it is emptied before it is formatted here and again
            // afterward.
            sb.Remove(0, sb.Length);
            // The format "0." prints FPS with no decimals, so 59.6 shows as 60. The memory values
            // keep one decimal place.
            UnityEngine.GUILayout.Label(sb.AppendFormat("FPS: {0:0.} \n" +
                                                        "Mono Used: {1:0.0} MB\n" +
                                                        "Total Alloc: {2:0.0} MB\n" +
                                                        "Total Reserved: {3:0.0} MB\n" +
                                                        "Unused Reserved: {4:0.0} MB",
                                            m_fps, monoUsed, totalAllocated, totalReserved, unusedReserved).ToString(), style);
            sb.Remove(0, sb.Length);

            UnityEngine.GUILayout.EndArea();
        }

        /// <summary>
        /// Divides in float so fractions survive; for example, 1,572,864 bytes gives 1.5.
        /// </summary>
        private float ByteToMB(long byteCount)
        {
            return byteCount / 1024f / 1024f;
        }
        /// <summary>
        /// Maps _EffectPartType and _EffectAccumulateType values to display labels. Values with no
        /// entry here, such as 2, 19 and 35, show their enum names through the fallback in the
        /// lookup methods. Every key must be distinct, including the RandomDblAttack extension
        /// value, or Add throws on first entry into a battle.
        /// </summary>
        private void Init()
        {
            if (isInit)
            {
                return;
            }
            isInit = true;

            effectNameMap.Add((_EffectPartType)0, "气血");
            effectNameMap.Add((_EffectPartType)1, "内力");
            effectNameMap.Add((_EffectPartType)3, "伤害");
            effectNameMap.Add((_EffectPartType)4, "防御");
            effectNameMap.Add((_EffectPartType)5, "反击率");
            effectNameMap.Add((_EffectPartType)6, "闪避率");
            effectNameMap.Add((_EffectPartType)7, "暴击率");
            effectNameMap.Add((_EffectPartType)8, "命中率");
            effectNameMap.Add((_EffectPartType)9, "移动距离");
            effectNameMap.Add((_EffectPartType)10, "内功");
            effectNameMap.Add((_EffectPartType)11, "移动次数");
            effectNameMap.Add((_EffectPartType)12, "攻击次数");
            effectNameMap.Add((_EffectPartType)13, "被暴击率翻倍");
            effectNameMap.Add((_EffectPartType)14, "左右互搏机率");
            effectNameMap.Add((_EffectPartType)15, "反伤");
            effectNameMap.Add((_EffectPartType)16, "内力抵御伤害");
            effectNameMap.Add((_EffectPartType)17, "吸血");
            effectNameMap.Add((_EffectPartType)18, "吸蓝");
            effectNameMap.Add((_EffectPartType)20, "清除状态");
            effectNameMap.Add((_EffectPartType)21, "ZOC");
            effectNameMap.Add((_EffectPartType)22, "行动等级");
            effectNameMap.Add((_EffectPartType)23, "连斩");
            effectNameMap.Add((_EffectPartType)24, "抗暴");
            effectNameMap.Add((_EffectPartType)25, "抗反");
            effectNameMap.Add((_EffectPartType)26, "保护");
            effectNameMap.Add((_EffectPartType)27, "击退");
            effectNameMap.Add((_EffectPartType)28, "拉近");
            effectNameMap.Add((_EffectPartType)29, "反击次数");
            effectNameMap.Add((_EffectPartType)30, "模拟反击");
            effectNameMap.Add((_EffectPartType)31, "中毒");
            effectNameMap.Add((_EffectPartType)32, "减伤");
            effectNameMap.Add((_EffectPartType)33, "晕眩");
            effectNameMap.Add((_EffectPartType)34, "晕眩");
            effectNameMap.Add((_EffectPartType)36, "冲锋到身前");
            effectNameMap.Add((_EffectPartType)37, "冲锋到身后");
            effectNameMap.Add((_EffectPartType)38, "逃窜");
            effectNameMap.Add((_EffectPartType)39, "捕捉");
            effectNameMap.Add(_EffectPartTypeEx.RandomDblAttack.GetValue(), "随机招式二次攻击");


            // All accumulate types from 0 to 10 are registered. Insertion order does not matter
            // for dictionary lookups, so 7 coming after 9 has no effect.
            effectAccumulateTypeMap.Add((_EffectAccumulateType)0, "固定数值");
            effectAccumulateTypeMap.Add((_EffectAccumulateType)1, "累计数值");
            effectAccumulateTypeMap.Add((_EffectAccumulateType)2, "累减数值");
            effectAccumulateTypeMap.Add((_EffectAccumulateType)3, "累乘数值");
            effectAccumulateTypeMap.Add((_EffectAccumulateType)4, "绝对效果");
            effectAccumulateTypeMap.Add((_EffectAccumulateType)5, "光环-友方");
            effectAccumulateTypeMap.Add((_EffectAccumulateType)6, "光环-所有");
            effectAccumulateTypeMap.Add((_EffectAccumulateType)8, "光环-自己");
            effectAccumulateTypeMap.Add((_EffectAccumulateType)9, "光环-敌方");
            effectAccumulateTypeMap.Add((_EffectAccumulateType)7, "行为触发");
            effectAccumulateTypeMap.Add((_EffectAccumulateType)10, "比较触发");
        }

        /// <summary>
        /// The id is the one OnGUI passed to GUI.Window. 0 selects the normal page and any other id
        /// selects the battle page.
        /// </summary>
        private void WindowFunction(int windowID)
        {
            if (windowID == 0)
            {
                NormalGM();
            }
            else
            {
                BattleGM();
            }
        }

        /// <summary>
        /// Each horizontal row pairs text fields with buttons that call into TeamStatus or NPC
        /// singletons with the parsed ids. All four npcId fields are bound to the same string, so
        /// editing one row's id changes every row.
        /// </summary>
        private void NormalGM()
        {
            UnityEngine.GUILayout.BeginVertical();
            UnityEngine.GUILayout.BeginHorizontal();
            npcId = UnityEngine.GUILayout.TextField(npcId, UnityEngine.GUILayout.Width(100));
            if (UnityEngine.GUILayout.Button("侠客入队"))
            {
                if (int.TryParse(npcId, out iNpcId))
                {
                    TeamStatus.m_Instance.AddTeamMember(iNpcId);
                }
            }

            if (UnityEngine.GUILayout.Button("侠客离队"))
            {
                if (int.TryParse(npcId, out iNpcId))
                {
                    TeamStatus.m_Instance.LessTeamMember(iNpcId);
                }
            }
            UnityEngine.GUILayout.EndHorizontal();
            UnityEngine.GUILayout.BeginHorizontal();
            npcId = UnityEngine.GUILayout.TextField(npcId, UnityEngine.GUILayout.Width(100));
            talentId = UnityEngine.GUILayout.TextField(talentId, UnityEngine.GUILayout.Width(100));
            if (UnityEngine.GUILayout.Button("添加天赋"))
            {
                if (int.TryParse(npcId, out iNpcId) && int.TryParse(talentId, out iTalentId))
                {
                    NPC.m_instance.AddTalent(iNpcId, iTalentId);
                }
            }

            if (UnityEngine.GUILayout.Button("删除天赋"))
            {
                if (int.TryParse(npcId, out iNpcId) && int.TryParse(talentId, out iTalentId))
                {
                    NPC.m_instance.RemoveTalent(iNpcId, iTalentId);
                }
            }
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.BeginHorizontal();
            npcId = UnityEngine.GUILayout.TextField(npcId, UnityEngine.GUILayout.Width(100));
            routineId = UnityEngine.GUILayout.TextField(routineId, UnityEngine.GUILayout.Width(100));
            if (UnityEngine.GUILayout.Button("添加招式"))
            {
                if (int.TryParse(npcId, out iNpcId) && int.TryParse(routineId, out iRoutineId))
                {
                    // The add-routine and add-neigong buttons pass a fixed 10 as the third
                    // argument; the remove buttons pass only the two ids.
                    NPC.m_instance.AddRoutine(iNpcId, iRoutineId, 10);
                }
            }

            if (UnityEngine.GUILayout.Button("删除招式"))
            {
                if (int.TryParse(npcId, out iNpcId) && int.TryParse(routineId, out iRoutineId))
                {
                    NPC.m_instance.RemoveRoutine(iNpcId, iRoutineId);
                }
            }
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.BeginHorizontal();
            npcId = UnityEngine.GUILayout.TextField(npcId, UnityEngine.GUILayout.Width(100));
            neigongId = UnityEngine.GUILayout.TextField(neigongId, UnityEngine.GUILayout.Width(100));
            if (UnityEngine.GUILayout.Button("添加内功"))
            {
                if (int.TryParse(npcId, out iNpcId) && int.TryParse(neigongId, out iNeigongId))
                {
                    Z_XiakePre_Pllugin.Common.Log.Info("添加内功");
                    NPC.m_instance.AddNeigong(iNpcId, iNeigongId, 10);
                }
            }

            if (UnityEngine.GUILayout.Button("删除内功"))
            {
                if (int.TryParse(npcId, out iNpcId) && int.TryParse(neigongId, out iNeigongId))
                {
                    Z_XiakePre_Pllugin.Common.Log.Info("删除内功");
                    NPC.m_instance.RemoveNeigong(iNpcId, iNeigongId);
                }
            }
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.BeginHorizontal();
            // Sets Unity's global time scale to the parsed float. For example, 2 doubles the speed
            // of scaled time and 0 freezes it.
            timeScale = UnityEngine.GUILayout.TextField(timeScale, UnityEngine.GUILayout.Width(50));
            if (UnityEngine.GUILayout.Button("时间缩放"))
            {
                if (float.TryParse(timeScale, out fTimeScale))
                {
                    UnityEngine.Time.timeScale = fTimeScale;
                }
            }
            UnityEngine.GUILayout.EndHorizontal();
            UnityEngine.GUILayout.BeginHorizontal();
            // IntField returns the edited value on every pass, so iBattleID tracks the field
            // directly.
            iBattleID = GUIHelper.IntField("战斗ID", iBattleID);
            if (UnityEngine.GUILayout.Button("进入战斗"))
            {
                Heluo.Wulin.Game.g_BattleControl.StartBattle(iBattleID);
            }
            UnityEngine.GUILayout.EndHorizontal();

            // Static, so code outside this component can read it. Both pages draw this toggle.
            EnablePrintCell = UnityEngine.GUILayout.Toggle(EnablePrintCell, "打印格子");
            UnityEngine.GUILayout.EndVertical();
        }


        /// <summary>
        /// Draws nothing when there is no UnitControl or no units, so the window stays empty until
        /// a battle has units. Otherwise it shows a unit picker, an add-unit row and the selected
        /// unit's editable stats. It then shows the neigong and condition lists with remove
        /// buttons, followed by group condition tools, battle-end buttons and miscellaneous
        /// toggles.
        /// </summary>
        private void BattleGM()
        {
            if (UnitControl.instance == null)
            {
                return;
            }
            List<UnitTB> allUnits = UnitControl.instance.allUnits;
            if (allUnits == null || allUnits.Count == 0)
            {
                return;
            }
            UnityEngine.GUILayout.BeginVertical();

            unitsScrollPos = UnityEngine.GUILayout.BeginScrollView(this.unitsScrollPos, UnityEngine.GUILayout.Height(80));

            // Rebuilt on every pass, so the grid matches units that were added or removed. Each
            // label reads "name(id)".
            unitsName.Clear();
            foreach (UnitTB battleUnit in allUnits)
            {
                unitsName.Add(StringUtility.Format("{0}({1})", battleUnit.unitName, battleUnit.iUnitID));
            }
            string[] unitsNameArray = unitsName.ToArray();
            UnityEngine.GUILayout.BeginHorizontal();
            // The grid has 5 columns. The returned index maps into allUnits because both lists
            // follow the same order.
            unitIdx = UnityEngine.GUILayout.SelectionGrid(unitIdx, unitsNameArray, 5);
            UnityEngine.GUILayout.EndHorizontal();
            UnityEngine.GUILayout.EndScrollView();

            UnityEngine.GUILayout.BeginHorizontal();
            {
                addUnitID = GUIHelper.IntField("单位ID", addUnitID);
                addUnitFaction = GUIHelper.IntField("阵营ID", addUnitFaction);
                addUnitTileID = GUIHelper.IntField("格子ID", addUnitTileID);
                if (UnityEngine.GUILayout.Button("添加单位"))
                {
                    // HarmonyLib's Traverse calls the battle control's _AddBackupUnit with a
                    // trigger clip built here that carries the unit id, faction and tile id. The
                    // returned IEnumerator does nothing until it is started, so StartCoroutine
                    // runs it on this component.
                    Traverse traverse = Traverse.Create(Heluo.Wulin.Game.g_BattleControl);

                    BattleTriggerClip clip = new BattleTriggerClip();
                    clip.m_iTriggerValue1 = addUnitID;
                    clip.m_iTriggerValue2 = addUnitFaction;
                    clip.m_iTriggerValue3 = addUnitTileID;
                    clip.m_iNextID = 0;

                    var addUnitCoroutine = traverse.Method("_AddBackupUnit", clip).GetValue<IEnumerator>();
                    StartCoroutine(addUnitCoroutine);
                }
            }
            UnityEngine.GUILayout.EndHorizontal();

            // Adding units can leave a stale index out of range, so it is reset to 0 here.
            // allUnits is known to be non-empty at this point, so index 0 is valid.
            if (unitIdx >= allUnits.Count)
            {
                unitIdx = 0;
            }


            UnitTB unit = allUnits[unitIdx];
            sb.Remove(0, sb.Length);
            // Builds a comma-separated list of weapon type names from string-table ids at 110120
            // plus the type value; for example, type 2 reads id 110122. A comma is added only
            // between items.
            for (int i = 0, length = unit.characterData.WeaponTypeList.Count; i < length; i++)
            {
                sb.Append(Heluo.Wulin.Game.StringTable.GetString(110120 + (int)unit.characterData.WeaponTypeList[i]));
                if (i < length - 1)
                {
                    sb.Append(",");
                }
            }
            UnityEngine.GUILayout.Box(StringUtility.Concat(unitsNameArray[unitIdx], sb));

            sb.Remove(0, sb.Length);

            UnityEngine.GUILayout.Box("战斗属性");
            UnityEngine.GUILayout.BeginHorizontal();
            // Each IntField writes its value back on every pass, so the fields edit the unit
            // directly. No clamping is applied, so HP can be set above fullHP.
            unit.fullHP = GUIHelper.IntField("气血上限", unit.fullHP);
            unit.HP = GUIHelper.IntField("气血", unit.HP);
            unit.fullSP = GUIHelper.IntField("内力上限", unit.fullSP);
            unit.SP = GUIHelper.IntField("内力", unit.SP);
            unit.movementRange = GUIHelper.IntField("基础移动距离", unit.movementRange);
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.BeginHorizontal();
            // Rates are stored as fractions but edited as percentages. For example, 0.85 displays
            // as 85, and typing 90 stores 0.9. The round trip happens on every pass.
            float rate = unit.fHitRate * 100;
            rate = GUIHelper.FloatField("基础命中", rate);
            unit.fHitRate = rate / 100;

            rate = unit.fDodgeRate * 100;
            rate = GUIHelper.FloatField("基础闪避", rate);
            unit.fDodgeRate = rate / 100;

            rate = unit.fCriticalRate * 100;
            rate = GUIHelper.FloatField("基础暴击", rate);
            unit.fCriticalRate = rate / 100;
            UnityEngine.GUILayout.EndHorizontal();
            UnityEngine.GUILayout.BeginHorizontal();
            rate = unit.fCounterRate * 100;
            rate = GUIHelper.FloatField("基础反击", rate);
            unit.fCounterRate = rate / 100;

            rate = unit.fDefCriticalRate * 100;
            rate = GUIHelper.FloatField("基础抗暴", rate);
            unit.fDefCriticalRate = rate / 100;

            rate = unit.fDefCounterRate * 100;
            rate = GUIHelper.FloatField("基础抗反", rate);
            unit.fDefCounterRate = rate / 100;
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.BeginHorizontal();
            // Damage reduction is shown as a label only and cannot be edited here.
            GUIHelper.LabelField("减伤", unit.GetEffectPartValuePercent(_EffectPartType.DAMREDUCE).ToString());

            // Attack is read from the total property table and written back on every pass, even
            // when it is unchanged.
            int attackRate = unit.characterData._TotalProperty.Get(CharacterData.PropertyType.ATTACK_RATE);
            attackRate = GUIHelper.IntField("攻击力", attackRate);
            unit.characterData._TotalProperty.Set(CharacterData.PropertyType.ATTACK_RATE, attackRate);
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.BeginHorizontal();
            if (UnityEngine.GUILayout.Button("再次行动"))
            {
                unit.ActionAgain();
            }
            UnityEngine.GUILayout.EndHorizontal();
            // This section appears only when the unit has a neigong.
            if (unit.unitNeigong != null)
            {
                UnityEngine.GUILayout.BeginHorizontal();
                UnityEngine.GUILayout.Box($"内功：{unit.unitNeigong.m_strNeigongName}({unit.unitNeigong.m_iNeigongID})");

                bShowNeigongConditions = UnityEngine.GUILayout.Toggle(bShowNeigongConditions, "显示内功效果");
                UnityEngine.GUILayout.EndHorizontal();
                if (bShowNeigongConditions)
                {
                    neigongEffectsScrollPos = UnityEngine.GUILayout.BeginScrollView(neigongEffectsScrollPos);
                    // Count is re-read on each iteration, so the loop follows the shrinking list.
                    // After a removal, i-- keeps the next entry, which has shifted into slot i,
                    // from being skipped.
                    for (int i = 0; i < unit.unitNeigongConditionList.Count; i++)
                    {
                        ConditionNode conditionNode = unit.unitNeigongConditionList[i];
                        UnityEngine.GUILayout.BeginHorizontal();
                        UnityEngine.GUILayout.Box($"状态{i + 1}: {conditionNode.m_strName}({conditionNode.m_iConditionID})", UnityEngine.GUILayout.Width(300));
                        if (UnityEngine.GUILayout.Button("移除"))
                        {
                            unit.unitNeigongConditionList.Remove(conditionNode);
                            i--;
                        }
                        UnityEngine.GUILayout.EndHorizontal();
                        DrawEffectParts(conditionNode.m_effectPartList);
                    }
                    UnityEngine.GUILayout.EndScrollView();
                }

            }

            UnityEngine.GUILayout.BeginHorizontal();
            UnityEngine.GUILayout.Box("战斗状态");
            bShowConditions = UnityEngine.GUILayout.Toggle(bShowConditions, "显示状态效果");
            UnityEngine.GUILayout.EndHorizontal();
            if (bShowConditions)
            {
                allEffectsScrollPos = UnityEngine.GUILayout.BeginScrollView(allEffectsScrollPos);
                // The i-- after RemoveCondition assumes that the call removes exactly this entry
                // from unitConditionList.
                for (int i = 0; i < unit.unitConditionList.Count; i++)
                {
                    var condition = unit.unitConditionList[i];
                    UnityEngine.GUILayout.BeginHorizontal();
                    UnityEngine.GUILayout.Box($"状态{i + 1}: {condition.m_strName}({condition.m_iConditionID})", UnityEngine.GUILayout.Width(300));
                    if (UnityEngine.GUILayout.Button("移除"))
                    {
                        unit.RemoveCondition(condition);
                        i--;
                    }
                    UnityEngine.GUILayout.EndHorizontal();
                    DrawEffectParts(condition.m_effectPartList);
                }
                UnityEngine.GUILayout.BeginHorizontal();
                // Applies the condition to the selected unit only, with true as the last argument.
                // The group buttons below pass false.
                sAddConditionID = UnityEngine.GUILayout.TextField(sAddConditionID, UnityEngine.GUILayout.Width(200));
                if (UnityEngine.GUILayout.Button("添加状态"))
                {
                    if (int.TryParse(sAddConditionID, out iAddConditionID))
                    {
                        unit.ApplyConditionID(iAddConditionID, "GM", true);
                    }
                }
                UnityEngine.GUILayout.EndHorizontal();
                UnityEngine.GUILayout.EndScrollView();
            }
            UnityEngine.GUILayout.BeginHorizontal();
            sAddConditionID = UnityEngine.GUILayout.TextField(sAddConditionID, UnityEngine.GUILayout.Width(200));

            if (UnityEngine.GUILayout.Button("全体敌方添加状态"))
            {
                if (int.TryParse(sAddConditionID, out iAddConditionID))
                {
                    foreach (UnitTB battleUnit in allUnits)
                    {
                        // The "enemy" button targets every unit whose factionID is not 0, and the
                        // "ally" button targets units in faction 0.
                        if (battleUnit.factionID != 0)
                        {
                            battleUnit.ApplyConditionID(iAddConditionID, "GM", false);
                        }
                    }
                }
            }
            if (UnityEngine.GUILayout.Button("全体友方添加状态"))
            {
                if (int.TryParse(sAddConditionID, out iAddConditionID))
                {
                    foreach (UnitTB battleUnit in allUnits)
                    {
                        if (battleUnit.factionID == 0)
                        {
                            battleUnit.ApplyConditionID(iAddConditionID, "GM", false);
                        }
                    }
                }
            }
            if (UnityEngine.GUILayout.Button("全体单位添加状态"))
            {
                if (int.TryParse(sAddConditionID, out iAddConditionID))
                {
                    foreach (UnitTB battleUnit in allUnits)
                    {
                        battleUnit.ApplyConditionID(iAddConditionID, "GM", false);
                    }
                }
            }
            UnityEngine.GUILayout.EndHorizontal();
            UnityEngine.GUILayout.BeginHorizontal();
            if (UnityEngine.GUILayout.Button("胜利结束战斗"))
            {
                // The victory button passes 0 to BattleEnded, and the defeat button passes 1.
                GameControlTB.BattleEnded(0);
            }
            if (UnityEngine.GUILayout.Button("失败结束战斗"))
            {
                GameControlTB.BattleEnded(1);
            }
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.BeginHorizontal();
            // Compares the old and new values so the refresh call runs only on the pass where the
            // toggle changes, not on every pass.
            bool oldShowRefresh = UILevelUpSelect.ShowRefresh;
            UILevelUpSelect.ShowRefresh = UnityEngine.GUILayout.Toggle(UILevelUpSelect.ShowRefresh, "显示刷新按钮");
            if (oldShowRefresh != UILevelUpSelect.ShowRefresh)
            {
                UINGUIGameOverMenuPatch.UINGUIGameOverMenuDecorator.UILevelUpSelect.RefreshBtnReRandom();
            }
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.BeginHorizontal();
            timeScale = UnityEngine.GUILayout.TextField(timeScale, UnityEngine.GUILayout.Width(50));
            if (UnityEngine.GUILayout.Button("时间缩放"))
            {
                if (float.TryParse(timeScale, out fTimeScale))
                {
                    UnityEngine.Time.timeScale = fTimeScale;
                }
            }
            // Freezes scaled time. To resume, enter a value and press "时间缩放"; the FPS counter
            // keeps running because it uses real time.
            if (UnityEngine.GUILayout.Button("时间暂停"))
            {

                UnityEngine.Time.timeScale = 0;
            }
            UnityEngine.GUILayout.EndHorizontal();
            // Flips a static flag on the patch class directly, so the change takes effect for
            // whatever code reads it next.
            Z_XiakePre_Pllugin.BattlePatch.AIManager_AIRoutine_Patch.IsUseThread = UnityEngine.GUILayout.Toggle(Z_XiakePre_Pllugin.BattlePatch.AIManager_AIRoutine_Patch.IsUseThread, "AI是否使用线程");

            EnablePrintCell = UnityEngine.GUILayout.Toggle(EnablePrintCell, "打印格子");
            UnityEngine.GUILayout.EndVertical();
        }

        public static bool EnablePrintCell = false;

        /// <summary>
        /// Shows each effect part's type and accumulate mode through the lookup maps, then its
        /// numeric values. The IntField results are not assigned back, so these values are shown
        /// but never written to the effect part.
        /// </summary>
        private void DrawEffectParts(List<EffectPart> effectParts)
        {
            // length is read once at loop start; this loop does not change the list.
            for (int eidx = 0, length = effectParts.Count; eidx < length; eidx++)
            {
                UnityEngine.GUILayout.Box($"效果{eidx + 1}", UnityEngine.GUILayout.Width(80));
                EffectPart effectPart = effectParts[eidx];
                UnityEngine.GUILayout.BeginHorizontal();
                GUIHelper.LabelField("效果类型：", GetEffectPartTypeName(effectPart.m_effectPartType), UnityEngine.GUILayout.Width(150));
                GUIHelper.LabelField("作用方式：", GetEffectAccumulateTypeName(effectPart.m_effectAccumulateType), UnityEngine.GUILayout.Width(150));
                GUIHelper.LabelField("是否百分比：", effectPart.m_bPercent ? "是" : "否");
                UnityEngine.GUILayout.EndHorizontal();
                UnityEngine.GUILayout.BeginHorizontal();
                GUIHelper.IntField("值1:", effectPart.m_iValue1);
                GUIHelper.IntField("值2:", effectPart.m_iValue2);
                GUIHelper.IntField("值上限：", effectPart.m_iValueLimit);
                GUIHelper.IntField("当前值：", effectPart.m_iValueSum);
                GUIHelper.IntField("参照值：", effectPart.m_iValueBase);
                UnityEngine.GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Returns the mapped label or, failing that, the enum's own name. For example, type 2 has
        /// no entry, so its ToString result is shown. The initial "" is always overwritten, because
        /// TryGetValue sets the out value.
        /// </summary>
        private string GetEffectPartTypeName(_EffectPartType effectAttrType)
        {
            string value = "";
            if (!effectNameMap.TryGetValue(effectAttrType, out value))
            {
                value = effectAttrType.ToString();
            }
            return value;
        }
        /// <summary>
        /// Follows the same lookup-with-fallback pattern over effectAccumulateTypeMap.
        /// </summary>
        private string GetEffectAccumulateTypeName(_EffectAccumulateType effectAccumulateType)
        {
            string value = "";
            if (!effectAccumulateTypeMap.TryGetValue(effectAccumulateType, out value))
            {
                value = effectAccumulateType.ToString();
            }
            return value;
        }


        /// <summary>
        /// Style for the stats label; Awake sets it to right-aligned, 14-point white text.
        /// </summary>
        UnityEngine.GUIStyle style = new UnityEngine.GUIStyle();

        /// <summary>
        /// Scratch buffer shared by OnGUI and BattleGM. Each use clears it first, and 1024 is only
        /// its initial capacity.
        /// </summary>
        private StringBuilder sb = new StringBuilder(1024);
    }
}
