// Stand-in for the game (Assembly-CSharp.dll): the battle screens (HUD, unit info, ability bar,
// placement, game-over menu) that the plug-in patches. Each builds, when it wakes, the child
// objects and fields the plug-in reaches by name; the handlers show and hide what they are given.
using System.Collections.Generic;
using UnityEngine;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using Object = UnityEngine.Object;

/// <summary>The battle UI's root: the screens other screens reach through it.</summary>
public partial class UINGUI : MonoBehaviour
{
    public static UINGUI instance;
    public static List<string> battleMessages = new List<string>();
    public UINGUIGameOverMenu uiGameOverMenu;
    public UIItem uiItem;
    public UINGUIAbilityButtons uiAbilityButtons;
    public UINGUIHUD uiHUD;
    public BattleControlState battleControlState;

    private void Awake()
    {
        instance = this;
        uiItem = Game.UI.Get<UIItem>();
        uiAbilityButtons = new GameObject("AbilityButtons").AddComponent<UINGUIAbilityButtons>();
        uiHUD = new GameObject("HUD").AddComponent<UINGUIHUD>();
        uiAbilityButtons.transform.parent = transform;
        uiHUD.transform.parent = transform;
    }

    public static void BattleMessage(string msg) => battleMessages.Add(msg);

    public static void OnEndTurn()
    {
    }

    public void DelayBattleControlState(BattleControlState state) => battleControlState = state;

    public static UINGUI Ensure()
    {
        if (instance == null)
        {
            new GameObject("UINGUI").AddComponent<UINGUI>();
        }
        return instance;
    }
}

/// <summary>An icon of a battle screen: its object, its sprite and its label.</summary>
public class UIItemObj
{
    public GameObject rootObj;
    public UISprite spIcon;
    public UILabel label;

    /// <summary>A copy beside this one, offset by offset; its icon is the child iconName.</summary>
    public UIItemObj CloneItem(string iconName, Vector3 offset)
    {
        GameObject clone = Object.Instantiate(rootObj, rootObj.transform.parent);
        clone.transform.localPosition = rootObj.transform.localPosition + offset;
        Transform icon = clone.transform.Find(iconName);
        return new UIItemObj
        {
            rootObj = clone,
            spIcon = icon != null ? icon.GetComponent<UISprite>() : null,
            label = StandInUI.FindInChildren<UILabel>(clone.transform),
        };
    }

    internal static UIItemObj Make(Transform parent, string name, UIEventListener.BoolDelegate onHover)
    {
        UISprite root = StandInUI.Button(parent, name);
        UIEventListener.Get(root.gameObject).onHover = onHover;
        return new UIItemObj { rootObj = root.gameObject, spIcon = StandInUI.Add<UISprite>(root.transform, "Icon"), label = StandInUI.Label(root.transform, "Label") };
    }
}

/// <summary>What an armor row of the unit info shows when hovered.</summary>
public class Hover : MonoBehaviour
{
    public _EffectPartType epType;
}

public class UINGUIGameOverMenu : MonoBehaviour
{
    public GameObject backgroundObj;
    public GameObject backgroundObj2;
    public GameObject winObj;
    public GameObject loseObj;
    public GameObject endObj;
    public GameObject scoreObj;
    public UITeamMember[] tmGroup;
    private int iVictoryFactionID;

    private void Awake()
    {
        UINGUI.Ensure().uiGameOverMenu = this;
        Transform anchor = StandInUI.Child(transform, "Anchor").transform;
        backgroundObj = StandInUI.Button(anchor, "Background").gameObject;
        UISprite background2 = StandInUI.Button(anchor, "Background2");
        background2.spriteName = "gameover_bg";
        background2.width = 1920;
        background2.height = 1080;
        StandInUI.Label(background2.transform, "labelParactice");
        backgroundObj2 = background2.gameObject;
        winObj = StandInUI.Child(anchor, "Win");
        loseObj = StandInUI.Child(anchor, "Lose");
        endObj = StandInUI.Child(anchor, "End");
        scoreObj = StandInUI.Child(anchor, "Score");
        Transform team = StandInUI.Child(anchor, "TeamGroup").transform;
        tmGroup = new UITeamMember[4];
        for (int i = 0; i < tmGroup.Length; i++)
        {
            tmGroup[i] = StandInUI.Add<UITeamMember>(team, "TeamMember" + i);
        }
    }

    private void Start()
    {
    }

    /// <summary>The expansion mode's result lines; the game fills tmGroup here.</summary>
    public void DLCMenuButton()
    {
    }

    public void OnBillingButton()
    {
        Game.g_BattleControl.EndBattle(iVictoryFactionID);
    }
}

public partial class UINGUIAbilityButtons : MonoBehaviour
{
    public List<UIItemObj> buttonList = new List<UIItemObj>();
    public GameObject buttonItem;
    public GameObject InfoBoxObj;
    public UILabel lbAbilityName;
    public UILabel lbAbilityDamage;
    public UILabel lbAbilityStatus;
    public UILabel lbAbilityDesp;
    public UILabel lbAbilityCost;
    private UnitTB selectedUnit;

    private void Awake()
    {
        buttonItem = StandInUI.Child(transform, "ButtonItem");
        for (int i = 0; i < 6; i++)
        {
            UIItemObj button = UIItemObj.Make(buttonItem.transform, "Button" + i, OnHoverAbilityButton);
            button.rootObj.transform.localPosition = new Vector3(i * 260, 0, 0);
            buttonList.Add(button);
        }
        InfoBoxObj = StandInUI.Child(transform, "InfoBox", false);
        Transform box = InfoBoxObj.transform;
        lbAbilityName = StandInUI.Label(box, "lbAbilityName");
        lbAbilityDamage = StandInUI.Label(box, "lbAbilityDamage");
        lbAbilityStatus = StandInUI.Label(box, "lbAbilityStatus");
        lbAbilityDesp = StandInUI.Label(box, "lbAbilityDesp");
        lbAbilityCost = StandInUI.Label(box, "lbAbilityCost");
    }

    private int GetButtonID(GameObject butObj)
    {
        return buttonList.FindIndex(b => b.rootObj == butObj);
    }

    private void OnHoverAbilityButton(GameObject butObj, bool state)
    {
        InfoBoxObj.SetActive(state);
    }
}

/// <summary>The unit's overhead bar with its condition icons.</summary>
public class UINGUIHUDUnit : MonoBehaviour
{
    public List<UIItemObj> conditionItems = new List<UIItemObj>();
    public GameObject m_tooltipObj;
    public UILabel m_lbTooltip;
    private UnitTB m_currentUnit;

    private void Awake()
    {
        for (int i = 0; i < 5; i++)
        {
            conditionItems.Add(UIItemObj.Make(transform, "Condition" + i, OnHoverEffectItem));
        }
        m_tooltipObj = StandInUI.Child(transform, "Tooltip", false);
        m_lbTooltip = StandInUI.Label(m_tooltipObj.transform, "lbTooltip");
    }

    private void OnHoverEffectItem(GameObject butObj, bool state)
    {
        m_tooltipObj.SetActive(state);
    }
}

public partial class UINGUIHUD : MonoBehaviour
{
    public GameObject battleMessageObj;

    private void Awake()
    {
        battleMessageObj = StandInUI.Child(transform, "BattleMessage");
        battleMessageObj.AddComponent<UITextList>().textLabel = StandInUI.Label(battleMessageObj.transform, "TextLabel");
    }

    private void Start()
    {
    }
}

/// <summary>The panel of the unit picked in battle: armor rows, conditions, abilities.</summary>
public class UINGUIUnitInfo : MonoBehaviour
{
    public UILabel lbArmorVal7;
    public UILabel lbArmorVal8;
    public GameObject tooltipObj;
    public UILabel lbTooltip;
    public UILabel lbTooltipDesc;
    public List<UIItemObj> effectItems = new List<UIItemObj>();
    public List<UIItemObj> abilityItems = new List<UIItemObj>();
    public GameObject InfoBoxObj;
    public UILabel lbAbilityName;
    public UILabel lbAbilityDamage;
    public UILabel lbAbilityStatus;
    public UILabel lbAbilityDesp;
    public UILabel lbAbilityCost;
    private UnitTB currentUnit;
    private List<GameObject> stateItemGameObjectList = new List<GameObject>();

    private void Awake()
    {
        Transform armor = StandInUI.Child(transform, "Armor").transform;
        for (int i = 1; i <= 8; i++)
        {
            UILabel title = StandInUI.Label(armor, "ArmorTitle" + i);
            title.transform.localPosition = new Vector3(0, -30 * i, 0);
            UILabel value = StandInUI.Label(title.transform, "ArmorVal" + i);
            value.gameObject.AddComponent<Hover>();
            UIEventListener.Get(value.gameObject).onHover = OnHoverStateItem;
            stateItemGameObjectList.Add(title.gameObject);
            lbArmorVal7 = i == 7 ? value : lbArmorVal7;
            lbArmorVal8 = i == 8 ? value : lbArmorVal8;
        }
        for (int i = 0; i < 5; i++)
        {
            effectItems.Add(UIItemObj.Make(transform, "Effect" + i, OnHoverEffectItem));
        }
        for (int i = 0; i < 6; i++)
        {
            abilityItems.Add(UIItemObj.Make(transform, "Ability" + i, OnHoverAbilityButton));
        }
        tooltipObj = StandInUI.Child(transform, "Tooltip", false);
        lbTooltip = StandInUI.Label(tooltipObj.transform, "lbTooltip");
        lbTooltipDesc = StandInUI.Label(tooltipObj.transform, "lbTooltipDesc");
        InfoBoxObj = StandInUI.Child(transform, "InfoBox", false);
        Transform box = InfoBoxObj.transform;
        lbAbilityName = StandInUI.Label(box, "lbAbilityName");
        lbAbilityDamage = StandInUI.Label(box, "lbAbilityDamage");
        lbAbilityStatus = StandInUI.Label(box, "lbAbilityStatus");
        lbAbilityDesp = StandInUI.Label(box, "lbAbilityDesp");
        lbAbilityCost = StandInUI.Label(box, "lbAbilityCost");
    }

    private void Start()
    {
    }

    public void Show(UnitTB unit)
    {
        currentUnit = unit;
        gameObject.SetActive(true);
    }

    private string GetColorString(_EffectPartType type)
    {
        return "[FFFFFF]";
    }

    public void OnHoverStateItem(GameObject go, bool state)
    {
        tooltipObj.SetActive(state);
        if (state)
        {
            lbTooltip.text = go.GetComponent<Hover>().epType.ToString();
        }
    }

    private void OnHoverEffectItem(GameObject butObj, bool state)
    {
        tooltipObj.SetActive(state);
    }

    private void OnHoverAbilityButton(GameObject butObj, bool state)
    {
        InfoBoxObj.SetActive(state);
    }
}

/// <summary>The screen where the player places the units before a battle.</summary>
public class UINGUIUnitPlacement : MonoBehaviour
{
    public UIButton buttonStart;
    public GameObject controlObj;
    public UITexture texUnitIcon;
    public UILabel lbUnitName;
    public UILabel lbUnitRemain;
    public UILabel lbHP;
    public UILabel lbHPVal;
    public UILabel lbSP;
    public UILabel lbSPVal;
    public UILabel lbNeigong;
    public UILabel lbNeigongStr;
    public List<UILabel> abilityList = new List<UILabel>();

    private void Awake()
    {
        controlObj = StandInUI.Child(StandInUI.Child(transform, "AnchorBottom").transform, "ControlBox");
        StandInUI.Button(controlObj.transform, "Auto").transform.localPosition = new Vector3(-200, 0, 0);
        buttonStart = StandInUI.Add<UIButton>(controlObj.transform, "Start");
        buttonStart.gameObject.AddComponent<BoxCollider>();
        Transform info = StandInUI.Child(transform, "UnitInfo").transform;
        texUnitIcon = StandInUI.Add<UITexture>(info, "texUnitIcon");
        lbUnitName = StandInUI.Label(info, "lbUnitName");
        lbUnitRemain = StandInUI.Label(info, "lbUnitRemain");
        lbHP = StandInUI.Label(info, "lbHP");
        lbHPVal = StandInUI.Label(info, "lbHPVal");
        lbSP = StandInUI.Label(info, "lbSP");
        lbSPVal = StandInUI.Label(info, "lbSPVal");
        lbNeigong = StandInUI.Label(info, "lbNeigong");
        lbNeigongStr = StandInUI.Label(info, "lbNeigongStr");
        for (int i = 0; i < 6; i++)
        {
            abilityList.Add(StandInUI.Label(info, "Ability" + i));
        }
    }

    private void Start()
    {
    }

    public void UpdateUnitInfo()
    {
    }
}
