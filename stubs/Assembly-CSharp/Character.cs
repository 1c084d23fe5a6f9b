// Stand-in for the game (Assembly-CSharp.dll): characters, their arts and the character tables.
// Plain data holders; the rules the plug-in replaces live in the plug-in.
using System.Collections.Generic;
using System.Linq;
using Heluo.Wulin;

public class MartialProperty
{
    private readonly Dictionary<CharacterData.PropertyType, int> m_Values = new Dictionary<CharacterData.PropertyType, int>();

    public int Get(CharacterData.PropertyType type) => m_Values.TryGetValue(type, out int value) ? value : 0;

    public bool Set(CharacterData.PropertyType type, int value)
    {
        m_Values[type] = value;
        return true;
    }

    /// <summary>Adds experience to the property; the levels gained (0 here).</summary>
    public int PlusExp(CharacterData.PropertyType type, int exp)
    {
        Set(type, Get(type) + exp);
        return 0;
    }

    public MartialProperty Clone()
    {
        var clone = new MartialProperty();
        foreach (var pair in m_Values) clone.m_Values[pair.Key] = pair.Value;
        return clone;
    }
}

public partial class EquipProperty : MartialProperty
{
    public MartialProperty _MartialArts = new MartialProperty();
    public MartialProperty _MartialDef = new MartialProperty();

    public void Reset()
    {
        _MartialArts = new MartialProperty();
        _MartialDef = new MartialProperty();
    }
}

public partial class NeigongNewDataNode
{
    public int m_iNeigongID;
    public string m_strNeigongName;
    public string m_strNeigongTip;
    public List<LevelUp> m_LevelUP = new List<LevelUp>();
    public List<LevelUp> m_MaxLevelUP = new List<LevelUp>();

    public void CheckConditionEffectOpen()
    {
    }
}

public partial class NpcNeigong
{
    public int iSkillID;
    public int iLevel = 1;
    public bool bUse;
    public NeigongNewDataNode m_Neigong;

    /// <summary>Looks the art up in the game's inner-art table; false when it has no row.</summary>
    public bool SetNeigongData(int npcId)
    {
        m_Neigong = Game.NeigongData.GetNeigongData(iSkillID);
        return m_Neigong != null;
    }

    public void SetLv(int lv) => iLevel = lv;

    public void SetExp(int exp) => iExp = exp;

    public int iExp;
}

public partial class NpcRoutine
{
    public int iSkillID;
    public int iLevel = 1;
    public bool bUse;
    public RoutineNewDataNode m_Routine;

    /// <summary>Looks the routine up in the game's routine table; false when it has no row.</summary>
    public bool SetRoutine()
    {
        m_Routine = Game.RoutineNewData.GetRoutineNewData(iSkillID);
        return m_Routine != null;
    }

    public void SetLv(int lv) => iLevel = lv;

    public void SetExp(int exp) => iExp = exp;

    public int iExp;
}

public partial class CharacterDataBase
{
    public int iNpcID;
    public int iMaxHp;
    public int iMaxSp;
    public int iMoveStep;
    public int iCri;
    public int iCounter;
    public int iDodge;
    public int iCombo;
    public int iDefendCri;
    public int iDefendCounter;
    public int iDefendDodge;
    public int iEquipWeaponID;
    public int iEquipArrorID;
    public int iEquipNecklaceID;
    public int iAttack;
    public int iPrice;
    public int iJoin;
    public int iHonor;
    public int iSmuggleSuccess;
    public int iSmuggleSurvive;
    public int iChangeNPCID;
    public bool bCaptive;
    public List<string> sVoicList = new List<string>();
    public List<WeaponType> WeaponTypeList = new List<WeaponType>();
    public MartialProperty _MartialDef = new MartialProperty();
    public MartialProperty _MartialArts = new MartialProperty();
    public List<int> TalentList = new List<int>();
    public List<NpcRoutine> RoutineList = new List<NpcRoutine>();
    public List<NpcNeigong> NeigongList = new List<NpcNeigong>();

    /// <summary>A copy whose lists and properties can change without touching this one.</summary>
    public CharacterData Clone()
    {
        var clone = new CharacterData();
        foreach (var field in typeof(CharacterDataBase).GetFields())
        {
            field.SetValue(clone, field.GetValue(this));
        }
        clone._MartialDef = _MartialDef.Clone();
        clone._MartialArts = _MartialArts.Clone();
        clone.TalentList = new List<int>(TalentList);
        clone.RoutineList = RoutineList.Select(r => new NpcRoutine { iSkillID = r.iSkillID, iLevel = r.iLevel, bUse = r.bUse }).ToList();
        clone.NeigongList = NeigongList.Select(n => new NpcNeigong { iSkillID = n.iSkillID, iLevel = n.iLevel, bUse = n.bUse }).ToList();
        return clone;
    }
}

public partial class CharacterData : CharacterDataBase
{
    public int NowPractice;
    public bool binit;
    public int iResistPoint;
    public int iSkillPoint;
    public int iNowPracticeExp;
    public int iNowPracticeNextExp;
    public eNPCType NpcType;
    public NpcDataNode _NpcDataNode;
    public EquipProperty _EquipWeapon;
    public EquipProperty _EquipArror;
    public EquipProperty _EquipNecklace;
    public List<int> passiveNodeList = new List<int>();

    /// <summary>The plug-in replaces the passive-node rules of the expansion mode.</summary>
    public void DLC_AddPassiveNode(int passiveNodeID)
    {
    }

    public int DLC_NowLevelExp() => 0;

    public int DLC_NowLevelUpExp() => 0;

    private void DLC_Property(int type, int value) => _MartialArts.Set((PropertyType)type, _MartialArts.Get((PropertyType)type) + value);

    private void DLC_AddRoutine(int routineId, int level)
    {
        if (!RoutineList.Exists(r => r.iSkillID == routineId))
        {
            var routine = new NpcRoutine { iSkillID = routineId, iLevel = level };
            routine.SetRoutine();
            RoutineList.Add(routine);
        }
    }

    private void DLC_AddTalent(int talentId)
    {
        if (!TalentList.Contains(talentId)) TalentList.Add(talentId);
    }

    public void DLC_ResetNeigongConditionPassive()
    {
    }

    public EquipProperty SetNeigongProperty() => new EquipProperty();

    public EquipProperty SetRoutineProperty() => new EquipProperty();

    /// <summary>The item's own property values.</summary>
    public EquipProperty SetEquipProperty(int _EquipItemID)
    {
        var result = new EquipProperty();
        var node = Game.ItemData.GetItemDataNode(_EquipItemID);
        if (node != null)
        {
            result.Set(PropertyType.AmsArmor, node.m_Property.Get(PropertyType.AmsArmor));
        }
        return result;
    }

    public int GetNowPracticeCurExp() => iNowPracticeExp;

    public int GetNowPracticeNextExp() => iNowPracticeNextExp;

    public void SetNowPracticeExp(int exp) => iNowPracticeExp = exp;

    public bool CheckWeaponType(WeaponType type) => WeaponTypeList.Contains(type);

    public float GetNpcTalentPercentValue(TalentEffect effect) => 0f;

    public int GetTalentValue(TalentEffect effect) => 0;

    public void SetEquip(ItemDataNode.ItemType type, int itemId, object arg3 = null, object arg4 = null)
    {
        switch (type)
        {
            case ItemDataNode.ItemType.Weapon: iEquipWeaponID = itemId; break;
            case ItemDataNode.ItemType.Cloth: iEquipArrorID = itemId; break;
            case ItemDataNode.ItemType.Necklace: iEquipNecklaceID = itemId; break;
        }
    }

    public void setTotalProperty()
    {
    }

    public NpcNeigong GetNowUseNeigong() => NeigongList.FirstOrDefault(n => n.bUse);

    public NpcNeigong GetNeigongData(int neigongId) => NeigongList.FirstOrDefault(n => n.iSkillID == neigongId);
}

public partial class NPC
{
    public static NPC m_instance = new NPC();

    public List<CharacterData> NpcList = new List<CharacterData>();

    public CharacterData GetCharacterData(int npcId) => NpcList.Find(x => x.iNpcID == npcId);

    public int GetNeigongLv(int npcId, int neigongId) => GetCharacterData(npcId)?.GetNeigongData(neigongId)?.iLevel ?? 0;

    /// <summary>The plug-in sets up the expansion mode's list; LoadList holds the characters of a save.</summary>
    public void setNpcList(List<CharacterData> LoadList = null)
    {
    }

    public void SetAffterNPCData()
    {
    }

    public void AddTalent(int npcId, int talentId)
    {
        var character = GetCharacterData(npcId);
        if (character != null && !character.TalentList.Contains(talentId)) character.TalentList.Add(talentId);
    }

    public void AddRoutine(int npcId, int routineId, int level)
    {
        var character = GetCharacterData(npcId);
        if (character != null && character.RoutineList.Find(r => r.iSkillID == routineId) == null)
        {
            var routine = new NpcRoutine { iSkillID = routineId, iLevel = level };
            routine.SetRoutine();
            character.RoutineList.Add(routine);
        }
    }

    public void AddNeigong(int npcId, int neigongId, int level)
    {
        var character = GetCharacterData(npcId);
        if (character != null && character.GetNeigongData(neigongId) == null)
        {
            var neigong = new NpcNeigong { iSkillID = neigongId, iLevel = level };
            neigong.SetNeigongData(npcId);
            character.NeigongList.Add(neigong);
        }
    }
}

public enum eNPCType
{
    Normal,
    ALLY,
}

public partial class NpcDataNode
{
    public int iNpcID;
}

public partial class CharacterDataManager
{
    public static CharacterDataManager Singleton = new CharacterDataManager();

    private List<CharacterDataBase> NPCList = new List<CharacterDataBase>();

    /// <summary>The game reads its character table here; the host fills NPCList beforehand.</summary>
    public void LoadFile(string filePath)
    {
    }
}

public enum TalentEffect
{
    None,
    AddItemDamage = 1,
    HaterBoss = 2,
    HaterHundreds = 3,
    RestPlusOwnHPBase = 4,
    RestPlusOwnMPBase = 5,
    INCREASING_FIGHT_EXP = 6,
    AmsWeapon = 60,
}
