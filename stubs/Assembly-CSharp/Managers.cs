// Stand-in for the game (Assembly-CSharp.dll): the game's text tables, their managers and the
// global state the plug-in reads. The host (example, tests) fills the tables.
using System.Collections.Generic;
using System.IO;

public static partial class GameGlobal
{
    public static bool m_bDLCMode;
    public static bool m_bBattle;
    public static bool m_bAffterMode;
    public static string m_strVersion = "1.0";
}

namespace Heluo.Wulin
{
    public partial class ItemDataNode
    {
        public enum ItemType
        {
            Weapon = 1,
            Cloth = 2,
            armor = 2,
            Necklace = 3,
            necklace = 3,
        }

        public int m_iItemID;
        public int m_iItemType;
        public WeaponType m_AmsType;
        public EquipProperty m_Property = new EquipProperty();
    }

    /// <summary>
    /// The plug-in's files name some values two or three ways (written against different game
    /// versions); each name below shares its value with its twins.
    /// </summary>
    public enum PassiveNodeType
    {
        None,
        BasicValue,
        Property = BasicValue,
        AllAbilityAdd = BasicValue,
        POOL_ID_OF_ATTRIBUTE = BasicValue,
        Routine,
        附属技能 = Routine,
        POOL_ID_OF_TALENT = Routine,
        Talent,
        POOL_ID_OF_TALENT_NODE = Talent,
        ResistPoint,
        SkillPoint,
        SkillAbilityAdd = SkillPoint,
        上毒招 = 6,
        POOL_ID_OF_MANUALITEM = 7,
        Neigong = 8,
        附属特技 = Neigong,
        POOL_ID_OF_NEIGONG = Neigong,
        POOL_ID_OF_TEAM = 9,
    }

    public partial class PassiveNode
    {
        public PassiveNodeType pNodeType;
        public int iValue1;
        public int iValue2;
    }

    public partial class LevelUpPassiveNode
    {
        public int iID;
        public string strName;
        public string strDesc;
        public List<PassiveNode> m_PassiveNodeList = new List<PassiveNode>();
    }

    public partial class MissionLevelNode
    {
        public int iID;
        public int iExp;
    }

    /// <summary>One id-keyed game table; the host fills it.</summary>
    public class GameTable<T>
    {
        public Dictionary<int, T> m_Rows = new Dictionary<int, T>();

        protected T Find(int id) => m_Rows.TryGetValue(id, out T row) ? row : default(T);
    }

    public partial class LevelUpPassiveManager : GameTable<LevelUpPassiveNode>
    {
        public LevelUpPassiveNode GetLevelUpPassiveNode(int id) => Find(id);
    }

    public partial class MissionLevelManager : GameTable<MissionLevelNode>
    {
        public MissionLevelNode GetMissionLevelNode(int id) => Find(id);
    }

    public partial class ItemDataManager : GameTable<ItemDataNode>
    {
        public ItemDataNode GetItemDataNode(int id) => Find(id);
    }

    public partial class NpcDataManager : GameTable<NpcDataNode>
    {
        public NpcDataNode GetNpcData(int id) => Find(id);
    }

    public partial class LevelUp
    {
        public CharacterData.PropertyType m_Type;
        public int m_iValue;

        /// <summary>Reads "type*value;type*value" pairs into the list.</summary>
        public static void GreatData(List<LevelUp> list, string text)
        {
            foreach (string pair in text.Split(';'))
            {
                string[] parts = pair.Split('*');
                if (parts.Length == 2 && int.TryParse(parts[0], out int type) && int.TryParse(parts[1], out int value))
                {
                    list.Add(new LevelUp { m_Type = (CharacterData.PropertyType)type, m_iValue = value });
                }
            }
        }
    }

    public partial class RoutineNewDataNode
    {
        public int m_iRoutineID;
        public string m_strRoutineName;
        public string m_strRoutineTip;
        public string m_strUpgradeNotes;
        public string m_strSkillIconName;
        public WeaponType m_RoutineType;
        public CharacterData.PropertyType m_AdditonType;
        public int m_iExpType;
        public List<LevelUp> m_iLevelUP = new List<LevelUp>();
        public int _NeigonLinkID;
        public bool m_bNeedToSelectTarget;
        public int m_iSkillType;
        public int m_iTargetType;
        public int m_iTargetArea;
        public int m_iRange;
        public int m_iAOE;
        public int m_iDamage;
        public int m_iRequestSP;
        public int m_iCD;
        public List<int> m_iConditionIDList = new List<int>();
        public List<int> m_iSkillEffectIDList = new List<int>();
    }

    public partial class TalentNewDataNode
    {
        public int m_iTalentID;
        public string m_strTalentName;
        public string m_strTalentTip;
    }

    /// <summary>Base of the text-table managers: reads Config/TextFiles/&lt;name&gt;.txt under the data path.</summary>
    public partial class TextDataManager
    {
        public string[] ExtractTextFile(string fileName)
        {
            string path = Game.g_strDataPathToApplicationPath + "Config/TextFiles/" + fileName + ".txt";
            return File.Exists(path) ? File.ReadAllLines(path) : null;
        }
    }

    public partial class RoutineNewManager : TextDataManager
    {
        private List<RoutineNewDataNode> m_RoutineDataNodeList = new List<RoutineNewDataNode>();

        /// <summary>The plug-in replaces the game's parser of this table.</summary>
        public void LoadFile(string filePath)
        {
        }

        public RoutineNewDataNode GetRoutineNewData(int id) => m_RoutineDataNodeList.Find(x => x.m_iRoutineID == id);
    }

    public partial class TalentNewManager : TextDataManager
    {
        private List<TalentNewDataNode> m_TalentList = new List<TalentNewDataNode>();

        /// <summary>Rows of id, name and tip, tab-separated.</summary>
        public void LoadFile(string filePath)
        {
            m_TalentList.Clear();
            foreach (string line in ExtractTextFile(filePath) ?? new string[0])
            {
                string[] cols = line.Split('\t');
                if (cols.Length >= 3 && int.TryParse(cols[0], out int id))
                {
                    m_TalentList.Add(new TalentNewDataNode { m_iTalentID = id, m_strTalentName = cols[1], m_strTalentTip = cols[2] });
                }
            }
        }

        public List<TalentNewDataNode> GetTalentList() => m_TalentList;

        public TalentNewDataNode GetTalentData(int id) => m_TalentList.Find(x => x.m_iTalentID == id);
    }

    public partial class NeigongNewManager : GameTable<NeigongNewDataNode>
    {
        public NeigongNewDataNode GetNeigongData(int id) => Find(id);
    }

    public partial class StringTableManager
    {
        public Dictionary<int, string> m_Strings = new Dictionary<int, string>();

        public string GetString(int id) => m_Strings.TryGetValue(id, out string text) ? text : string.Empty;
    }

    public static partial class Game
    {
        public static string g_strDataPathToApplicationPath = System.AppContext.BaseDirectory;
        public static StringTableManager StringTable = new StringTableManager();
        public static RoutineNewManager RoutineNewData = new RoutineNewManager();
        public static TalentNewManager TalentNewData = new TalentNewManager();
        public static NeigongNewManager NeigongData = new NeigongNewManager();
        public static LevelUpPassiveManager LevelUpPassiveData = new LevelUpPassiveManager();
        public static MissionLevelManager MissionLeveData = new MissionLevelManager();
        public static ItemDataManager ItemData = new ItemDataManager();
        public static NpcDataManager NpcData = new NpcDataManager();
    }

    /// <summary>The game's saving and loading of a save: here the party's member ids, one a line.</summary>
    public static partial class SaveManager
    {
        public static void SaveGame(string path)
        {
            File.WriteAllLines(path, TeamStatus.m_Instance.m_TeamMemberList.ConvertAll(id => id.ToString()));
        }

        public static void LoadGame(string path)
        {
            TeamStatus.m_Instance.LoadTeamMember(new List<string>(File.ReadAllLines(path)).ConvertAll(int.Parse));
        }
    }

    public partial class TeamStatus
    {
        public static TeamStatus m_Instance = new TeamStatus();

        public List<int> m_TeamMemberList = new List<int>();

        /// <summary>The plug-in sets up the starting party.</summary>
        public void StartNewGame(bool bDLC = false)
        {
            Reset();
        }

        public void LoadTeamMember(List<int> LoadTeamIDList)
        {
            m_TeamMemberList.Clear();
            m_TeamMemberList.AddRange(LoadTeamIDList);
        }

        public void Reset() => m_TeamMemberList.Clear();

        public void AddTeamMember(int npcId)
        {
            if (!CheckTeamMember(npcId)) m_TeamMemberList.Add(npcId);
        }

        public bool CheckTeamMember(int npcId) => m_TeamMemberList.Contains(npcId);

        public void LessTeamMember(int npcId) => m_TeamMemberList.Remove(npcId);

        public void UpdateNowLevel()
        {
        }
    }
}
