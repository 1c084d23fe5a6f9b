// Stand-in for the game (Assembly-CSharp.dll): the game's screens and their widgets that the
// plug-in patches or reaches. Each screen builds, when it wakes, the child objects, widgets and
// private fields the plug-in looks up by name; the methods store and show what they are given.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Heluo.Wulin.UI
{
    /// <summary>The main character screen; the expansion screen clones parts of it.</summary>
    public class UICharacter : UILayer
    {
        private Control m_GridAtk;
        private UIEventListener[] m_ChangeMemberList = new UIEventListener[2];

        private void Awake()
        {
            Register();
            Transform group = StandInUI.Child(transform, "Group").transform;
            UISprite top = StandInUI.Add<UISprite>(group, "Background_Top");
            top.width = 600;
            StandInUI.Add<UISprite>(top.transform, "TalentTitleIcon");
            StandInUI.Add<UISprite>(top.transform, "NeigongTitleIcon");
            StandInUI.Label(top.transform, "LblTitle");

            Transform gridAtk = StandInUI.Add<UIGrid>(group, "GridAtk").transform;
            for (int i = 0; i < 3; i++)
            {
                Transform atk = StandInUI.Add<WgCharaAtkType>(gridAtk, "AtkType" + i).transform;
                StandInUI.Label(atk, "LblAtkType");
                StandInUI.Label(atk, "LblAtkValue");
            }
            m_GridAtk = gridAtk;

            Transform nowPractice = StandInUI.Add<WgNowPractice>(group, "NowPractice").transform;
            StandInUI.Label(nowPractice, "LblPracticeTitle");
            StandInUI.Label(nowPractice, "LblNowPractice");
            StandInUI.Button(nowPractice, "IconPracticeOpen").spriteName = "cdata_040";

            GameObject form = StandInUI.Child(group, "PracticeTwoForm", false);
            Transform f = form.transform;
            StandInUI.Label(f, "LblChangePractice");
            StandInUI.Button(f, "IconCloseTwoForm");
            StandInUI.Add<UISprite>(f, "PracticeScrollBar");
            Transform view = StandInUI.Add<UIWidget>(f, "PracticeScrollView").transform;
            UIGrid grid = StandInUI.Add<UIGrid>(view, "GridPractice");
            grid.arrangement = UIGrid.Arrangement.Vertical;
            grid.cellHeight = 60f;
            GameObject node = StandInUI.Child(f, "PracticeNode", false);
            node.AddComponent<UISprite>();
            node.AddComponent<BoxCollider>();
            node.AddComponent<WgPracticeNode>();
            StandInUI.Label(node.transform, "LblPracticeName");
            StandInUI.Label(node.transform, "LblPracticeLevel");
            StandInUI.Add<UISprite>(node.transform, "SpriteUsing");
            form.AddComponent<WgPracticeTwoForm>().m_PracticeNode = node;

            m_ChangeMemberList[0] = UIEventListener.Get(StandInUI.Button(group, "BtnLeft").gameObject);
            m_ChangeMemberList[1] = UIEventListener.Get(StandInUI.Button(group, "BtnRight").gameObject);
        }
    }

    /// <summary>The expansion mode's character screen.</summary>
    public class UIDLCCharacter : UILayer
    {
        public enum UIType
        {
            Normal,
            Preview,
        }

        public CtrlDLCCharacter m_CtrlCharacter;
        public GameObject m_WgGroupSkill;
        private Control m_GridTalentl;
        private WgDLCNeigong m_Neigong;
        private WgSkillInfoForm m_SkillInfoForm;

        private void Awake()
        {
            Register();
            m_CtrlCharacter = new CtrlDLCCharacter { m_UICharacter = this };
            Transform group = StandInUI.Child(transform, "Group").transform;
            StandInUI.Label(StandInUI.Child(group, "Status").transform, "LabelTalent");
            m_GridTalentl = StandInUI.Add<UIGrid>(group, "GridTalentl").transform;

            m_WgGroupSkill = StandInUI.Child(group, "GroupSkill", false);
            m_WgGroupSkill.AddComponent<UISprite>();
            m_WgGroupSkill.AddComponent<BoxCollider>();
            m_WgGroupSkill.AddComponent<WgGroupSkill>();
            StandInUI.Label(m_WgGroupSkill.transform, "LblSkillName");
            StandInUI.Label(m_WgGroupSkill.transform, "LblSkillLv");
            StandInUI.Add<UISprite>(m_WgGroupSkill.transform, "SpriteUsing");

            m_Neigong = StandInUI.Add<WgDLCNeigong>(group, "Neigong");
            Transform n = m_Neigong.transform;
            StandInUI.Label(n, "LblNeigongName");
            StandInUI.Label(n, "LblNeigongLv");
            Transform practice = StandInUI.Button(n, "BtnPractice").transform;
            StandInUI.Label(practice, "Label");
            StandInUI.Add<UISprite>(practice, "Icon");
            StandInUI.Add<UISprite>(n, "NewKnight");

            m_SkillInfoForm = StandInUI.Add<WgSkillInfoForm>(group, "SkillInfoForm");
            m_SkillInfoForm.gameObject.SetActive(false);
            m_Neigong.InitWidget(this);
        }

        public void Start()
        {
            ResetTwoForm();
        }

        public void SetNeigong(int idx, NpcNeigong neigong, UIType type, int iNeigongLV)
        {
        }

        public void SetNeigongUse(int idx, bool buse)
        {
        }

        public void ReSetGroupSkill()
        {
        }

        /// <summary>Hides the detail forms.</summary>
        public void ResetTwoForm()
        {
            m_SkillInfoForm.Obj.SetActive(false);
        }

        public void UpdateSkillTowForm(NpcNeigong neigong, int iInt)
        {
            if (neigong != null)
            {
                m_SkillInfoForm.UpdateNeigongTwoFormData(neigong);
            }
        }

        public void IconCloseTwoFormOnClick(GameObject go)
        {
            ResetTwoForm();
        }

        public void IconCloseTwoFormOnHover(GameObject go, bool bHover)
        {
        }
    }

    /// <summary>The controller of UIDLCCharacter: the character shown and the slot handlers.</summary>
    public class CtrlDLCCharacter
    {
        public CharacterData m_CurCaraData;
        public UIDLCCharacter m_UICharacter;
        public UIDLCCharacter.UIType type;
        public int m_iOnceSkillMax = 6;
        public GameObject m_Current;
        public PracticeDataNode m_ClickedSkill;

        /// <summary>One inner-art slot per art of the character.</summary>
        public void CharaNeigong()
        {
            for (int i = 0; i < m_CurCaraData.NeigongList.Count && i < m_iOnceSkillMax; i++)
            {
                m_UICharacter.SetNeigong(i, m_CurCaraData.NeigongList[i], type, m_CurCaraData.NeigongList[i].iLevel);
            }
        }

        public void OnNeigonHover(GameObject go, bool bhover)
        {
            m_UICharacter.ResetTwoForm();
        }

        public void UpdateCaracterData()
        {
            m_UICharacter.ReSetGroupSkill();
            CharaNeigong();
        }

        public void GroupSkillOnClick(PracticeDataNode node)
        {
            m_ClickedSkill = node;
        }

        public void GroupSkillOnHover(GameObject go, bool bHover)
        {
        }

        public void SetCurrent(GameObject go)
        {
            m_Current = go;
        }
    }

    /// <summary>The inner art being practised, with its practise button.</summary>
    public class WgDLCNeigong : Widget
    {
        private CtrlDLCCharacter m_CtrlCharacter;
        private Control m_LblName;
        private Control m_LblLv;
        private Control m_BtnPractice;
        private Control m_NewKnight;
        public NpcNeigong m_NpcNeigong;

        public override void InitWidget(UILayer layer)
        {
            base.InitWidget(layer);
            m_CtrlCharacter = ((UIDLCCharacter)layer).m_CtrlCharacter;
            ((Control)transform).OnHover += m_CtrlCharacter.OnNeigonHover;
        }

        protected override void AssignControl(Transform sender)
        {
            switch (sender.name)
            {
                case "LblNeigongName": m_LblName = sender; break;
                case "LblNeigongLv": m_LblLv = sender; break;
                case "BtnPractice": m_BtnPractice = sender; break;
                case "NewKnight": m_NewKnight = sender; break;
            }
        }

        public void SetNeigong(NpcNeigong neigong, UIDLCCharacter.UIType type, int iLv)
        {
            m_NpcNeigong = neigong;
            m_LblName.Text = neigong?.m_Neigong?.m_strNeigongName ?? string.Empty;
            m_LblLv.Text = iLv.ToString();
        }
    }

    /// <summary>One inner-art slot of the expansion screen.</summary>
    public class WgGroupSkill : Widget
    {
        public Action<PracticeDataNode> GroupSkillOnClick;
        public Action<GameObject, bool> GroupSkillOnHover;
        public Action<GameObject> SetCurrent;
        private Control m_LblName;
        private Control m_LblLv;
        private Control m_Using;
        private NpcNeigong m_NpcNeigong;

        public override void InitWidget(UILayer layer)
        {
            base.InitWidget(layer);
            Control control = transform;
            control.OnClick += OnClick;
            control.OnHover += OnHover;
        }

        protected override void AssignControl(Transform sender)
        {
            switch (sender.name)
            {
                case "LblSkillName": m_LblName = sender; break;
                case "LblSkillLv": m_LblLv = sender; break;
                case "SpriteUsing": m_Using = sender; break;
            }
        }

        public void SetGroupSkillText(NpcNeigong neigong)
        {
            m_NpcNeigong = neigong;
            m_LblName.Text = neigong?.m_Neigong?.m_strNeigongName ?? string.Empty;
            m_LblLv.Text = neigong != null ? neigong.iLevel.ToString() : string.Empty;
        }

        public void SetUsing(bool buse)
        {
            m_Using.GameObject.SetActive(buse);
        }

        public void ReSetGroupSkill()
        {
            SetGroupSkillText(null);
            SetUsing(false);
        }

        private void OnClick(GameObject go)
        {
            if (m_NpcNeigong != null && GroupSkillOnClick != null)
            {
                GroupSkillOnClick(new PracticeDataNode { m_iSkillID = m_NpcNeigong.iSkillID, m_SkillType = NpcSkill.SkillType.INNER });
            }
        }

        private void OnHover(GameObject go, bool bHover)
        {
            GroupSkillOnHover?.Invoke(go, bHover);
            if (bHover)
            {
                SetCurrent?.Invoke(go);
            }
        }
    }

    /// <summary>One attack-type row: the type's name and value.</summary>
    public class WgCharaAtkType : Widget
    {
        private Control m_LblAtkType;
        private Control m_LblAtkValue;

        protected override void AssignControl(Transform sender)
        {
            switch (sender.name)
            {
                case "LblAtkType": m_LblAtkType = sender; break;
                case "LblAtkValue": m_LblAtkValue = sender; break;
            }
        }

        public void SetAtkTypeText(CharacterData.PropertyType type, int val)
        {
            m_LblAtkType.Text = Game.StringTable.GetString(110100 + (int)type);
            m_LblAtkValue.Text = val.ToString();
        }
    }

    public class WgNowPractice : Widget
    {
    }

    public class WgPracticeTwoForm : Widget
    {
        public GameObject m_PracticeNode;
    }

    public class WgPracticeNode : Widget
    {
    }

    /// <summary>The detail form of a routine, an inner art or a talent-tree node.</summary>
    public class WgSkillInfoForm : Widget
    {
        private Control m_SkillInfoTitle;
        private Control m_SkillInfoExplain;
        private Control m_LblDamage;
        private Control m_LblRequestSP;
        private Control m_LblRange;
        private Control m_LblNeigonLink;
        private Control m_LblCD;
        private Control m_LblAdditon;
        private List<Control> m_MartialEffectList = new List<Control>();
        private List<Control> m_LblMartialEffectNameList = new List<Control>();
        private List<Control> m_LblMartailEffectList = new List<Control>();
        private List<Control> m_LblNeigongEffectNameList = new List<Control>();
        private List<Control> m_LblNeigongEffectList = new List<Control>();

        private void Awake()
        {
            Transform t = transform;
            m_SkillInfoTitle = StandInUI.Label(t, "SkillInfoTitle").transform;
            m_SkillInfoExplain = StandInUI.Label(t, "SkillInfoExplain").transform;
            m_LblDamage = StandInUI.Label(t, "LblDamage").transform;
            m_LblRequestSP = StandInUI.Label(t, "LblRequestSP").transform;
            m_LblRange = StandInUI.Label(t, "LblRange").transform;
            m_LblNeigonLink = StandInUI.Label(t, "LblNeigonLink").transform;
            m_LblCD = StandInUI.Label(t, "LblCD").transform;
            m_LblAdditon = StandInUI.Label(t, "LblAdditon").transform;
            Transform martial = StandInUI.Child(t, "MartialEffects").transform;
            Transform neigong = StandInUI.Child(t, "NeigongEffects").transform;
            for (int i = 0; i < 3; i++)
            {
                Transform bar = StandInUI.Add<UISprite>(martial, "MartialEffect" + i).transform;
                m_MartialEffectList.Add(bar);
                m_LblMartialEffectNameList.Add(StandInUI.Label(bar, "LblMartialEffectName").transform);
                m_LblMartailEffectList.Add(StandInUI.Label(bar, "LblMartialEffect").transform);
                Transform row = StandInUI.Child(neigong, "NeigongEffect" + i).transform;
                m_LblNeigongEffectNameList.Add(StandInUI.Label(row, "LblNeigongEffectName").transform);
                m_LblNeigongEffectList.Add(StandInUI.Label(row, "LblNeigongEffect").transform);
            }
        }

        private void Reset()
        {
            m_SkillInfoTitle.Text = string.Empty;
            m_SkillInfoExplain.Text = string.Empty;
            m_SkillInfoExplain.GameObject.SetActive(true);
            foreach (Control bar in m_MartialEffectList)
            {
                bar.GameObject.SetActive(false);
            }
        }

        public void SetMartialData(NpcRoutine data, int maxSp)
        {
            m_SkillInfoTitle.Text = data.m_Routine.m_strRoutineName;
            m_SkillInfoExplain.Text = data.m_Routine.m_strRoutineTip;
        }

        public void SetNeigongData(NpcNeigong data)
        {
            m_SkillInfoTitle.Text = data.m_Neigong.m_strNeigongName;
            m_SkillInfoExplain.Text = data.m_Neigong.m_strNeigongTip;
        }

        public void UpdateSkillTowFormDLC(int skillTreeID)
        {
            Reset();
            Obj.SetActive(true);
        }

        public void UpdateMartialTwoFormData(NpcRoutine data, int maxSp)
        {
            Reset();
            Obj.SetActive(true);
            SetMartialData(data, maxSp);
        }

        public void UpdateNeigongTwoFormData(NpcNeigong data)
        {
            Reset();
            Obj.SetActive(true);
            SetNeigongData(data);
        }
    }

    /// <summary>The talent tree popup: nodes, and the form to learn one.</summary>
    public class WgTalentTwoForm : Widget
    {
        public Action<int> OnLearnSkill;
        private CharacterData data;
        private Control m_TalentPointText;
        private Transform m_Talent;
        private Control m_UpgradeTalent;
        private Control m_LblSkill;
        private GameObject m_NodePrefab;
        private UIEventListener m_BtnOK;

        private void Awake()
        {
            Transform point = StandInUI.Child(transform, "TalentPoint").transform;
            StandInUI.Label(point, "TalentPointTitle");
            m_TalentPointText = StandInUI.Label(point, "TalentPointText").transform;
            m_Talent = StandInUI.Child(transform, "Talent").transform;
            m_NodePrefab = StandInUI.Child(transform, "TalentNode", false);
            m_NodePrefab.AddComponent<UISprite>();
            m_NodePrefab.AddComponent<BoxCollider>();
            Transform upgrade = StandInUI.Child(transform, "UpgradeTalent", false).transform;
            m_UpgradeTalent = upgrade;
            m_LblSkill = StandInUI.Label(upgrade, "LblSkill").transform;
            m_BtnOK = UIEventListener.Get(StandInUI.Button(upgrade, "BtnOK").gameObject);
            m_BtnOK.onClick = OnOKLearnClick;
            OnLearnSkill = LearnSkill;
        }

        private void LearnSkill(int id)
        {
            data.DLC_AddPassiveNode(id);
        }

        public void SetTalent(UpgradeNode upgrade, CharacterData data)
        {
            Obj.SetActive(true);
            this.data = data;
            m_TalentPointText.Text = data.iSkillPoint.ToString();
        }

        /// <summary>A new node under the tree; a click on it calls OnNodeClick.</summary>
        private GameObject GetNode()
        {
            GameObject node = Object.Instantiate(m_NodePrefab, m_Talent);
            node.SetActive(true);
            UIEventListener.Get(node).onClick = OnNodeClick;
            return node;
        }

        private void OnNodeClick(GameObject obj)
        {
        }

        private void OnOKLearnClick(GameObject obj)
        {
            m_UpgradeTalent.GameObject.SetActive(false);
            OnLearnSkill?.Invoke((int)obj.GetComponent<UIEventListener>().parameter);
        }

        public void ShowUpgradeTalent(int iD, LevelUpPassiveNode node)
        {
            m_UpgradeTalent.GameObject.SetActive(true);
            m_LblSkill.Text = node.strName;
            m_BtnOK.parameter = iD;
        }
    }

    public class UIMapMessage : UILayer
    {
        private Control m_LblMsg;

        private void Awake()
        {
            Register();
            m_LblMsg = StandInUI.Label(transform, "LblMsg").transform;
        }

        public void SetMsg(string msg)
        {
            m_LblMsg.Text = msg;
        }
    }

    /// <summary>The rumour screen; its message row is the template of the level-up cards.</summary>
    public class UIRumor : UILayer
    {
        private Control m_StrMsgSprite;

        private void Awake()
        {
            Register();
            UISprite card = StandInUI.Add<UISprite>(transform, "StrMsgSprite");
            card.width = 824;
            card.height = 119;
            card.pivot = UIWidget.Pivot.TopLeft;
            card.gameObject.AddComponent<TweenPosition>().enabled = false;
            StandInUI.Add<UITexture>(card.transform, "CharacterTexture");
            StandInUI.Label(StandInUI.Add<UISprite>(card.transform, "NameSprite").transform, "Name");
            StandInUI.Label(card.transform, "StrMsg");
            m_StrMsgSprite = card.transform;
        }
    }

    /// <summary>The item screen; its explain area is the template of the level-up tip.</summary>
    public class UIItem : UILayer
    {
        public Transform m_ExplainArea;

        private void Awake()
        {
            Register();
            UISprite area = StandInUI.Add<UISprite>(transform, "ExplainArea");
            Transform t = area.transform;
            StandInUI.Label(t, "ItemName");
            StandInUI.Label(t, "ItemExplain");
            StandInUI.Add<UITexture>(t, "ItemTexture");
            StandInUI.Label(t, "ItemLimit");
            StandInUI.Label(t, "ItemAppend");
            StandInUI.Add<UIGrid>(t, "GridItemEffect");
            m_ExplainArea = t;
        }
    }

    public class UIBackpack : UILayer
    {
        private List<Control> m_MemberList = new List<Control>();

        private void Awake()
        {
            Register();
            UIGrid grid = StandInUI.Add<UIGrid>(StandInUI.Child(transform, "Group").transform, "GridMember");
            grid.arrangement = UIGrid.Arrangement.Vertical;
            grid.cellHeight = 180f;
            for (int i = 0; i < 5; i++)
            {
                StandInUI.Label(StandInUI.Add<UISprite>(grid.transform, "Member").transform, "LblName");
            }
            grid.Reposition();
        }

        private void Start()
        {
            Traversal(transform);
        }

        /// <summary>Takes every "Member" object of the tree as a party slot.</summary>
        private void Traversal(Transform t)
        {
            if (t.name == "Member")
            {
                m_MemberList.Add(t);
            }
            foreach (Transform child in t)
            {
                Traversal(child);
            }
        }
    }

    /// <summary>The camp menu's entries.</summary>
    public class WgCombatMenu : Widget
    {
        private Control m_OptionGroup;
        private Control m_Treasury;
        private Control m_Trade;

        private void Awake()
        {
            UIGrid grid = StandInUI.Add<UIGrid>(transform, "OptionGroup");
            grid.arrangement = UIGrid.Arrangement.Vertical;
            grid.cellHeight = 80f;
            m_OptionGroup = grid.transform;
            m_Treasury = StandInUI.Button(grid.transform, "Treasury").transform;
            m_Trade = StandInUI.Button(grid.transform, "Trade").transform;
            StandInUI.Button(grid.transform, "Info");
            grid.Reposition();
        }

        /// <summary>The expansion mode has no treasury or trade entries.</summary>
        public void ResetShopAndInfo()
        {
            m_Treasury.GameObject.SetActive(!GameGlobal.m_bDLCMode);
            m_Trade.GameObject.SetActive(!GameGlobal.m_bDLCMode);
            m_OptionGroup.GetComponent<UIGrid>().Reposition();
        }
    }

    /// <summary>One party member's line of the game-over screen.</summary>
    public class UITeamMember : MonoBehaviour
    {
        public CharacterData m_CharacterData;
        public int m_iValue;
        private UILabel m_LblName;
        private UILabel m_LblValue;

        private void Awake()
        {
            m_LblName = StandInUI.Label(transform, "LblName");
            m_LblValue = StandInUI.Label(transform, "LblValue");
        }

        public void SetCharacterData(CharacterData charData, int iValue)
        {
            m_CharacterData = charData;
            m_iValue = iValue;
            m_LblName.text = charData._NpcDataNode != null ? charData._NpcDataNode.m_strNpcName : string.Empty;
            m_LblValue.text = iValue.ToString();
        }

        public void SetCharacterDataDLC(CharacterData charData, int iValue)
        {
            SetCharacterData(charData, iValue);
        }
    }
}
