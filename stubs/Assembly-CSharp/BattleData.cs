// Stand-in for the game (Assembly-CSharp.dll): the members the battle code needs on the character
// and table types of Character.cs and Managers.cs. Plain data holders.
using System.Collections.Generic;
using Heluo.Wulin;
using UnityEngine;

public enum GenderType
{
    Male,
    Fmale,
}

public partial class NpcDataNode
{
    public string m_strNpcName;
    public string m_strSmallImage;
    public string m_strBigHeadImage;
    public string m_str3DModel;
    public GenderType m_Gender;
}

public partial class CharacterData
{
    public EquipProperty _TotalProperty = new EquipProperty();
    public List<ItemDataNode> Itemlist = new List<ItemDataNode>();
    public int iHurtTurn;

    public NpcRoutine GetRoutineData(int iRoutineID) => RoutineList.Find(r => r.iSkillID == iRoutineID);
}

public partial class NpcRoutine
{
    public string GetLvUpString(int iLvUp) => m_Routine?.m_strUpgradeNotes ?? string.Empty;
}

public partial class NPC
{
    /// <summary>Adds routine experience; -1 when the character has no such routine, else the levels gained (0 here).</summary>
    public int SetRoutineExp(CharacterData characterData, int iRoutineID, int iExp) => characterData.GetRoutineData(iRoutineID) == null ? -1 : 0;
}

public partial class CharacterDataManager
{
    public CharacterData GetCharacterData(int iNpcID) => NPCList.Find(x => x.iNpcID == iNpcID) as CharacterData;
}

public static partial class GameGlobal
{
    public static bool m_bBattleTalk;
    public static int m_iBattleDifficulty;
}

namespace Heluo.Wulin
{
    public partial class ItemDataNode
    {
        public int m_iUseTime;
        public int m_iSkillID;

        public int GetSkillID() => m_iSkillID;
    }

    public partial class TalentNewDataNode
    {
        public List<TalentResultPart> m_cEffetPartList = new List<TalentResultPart>();
    }

    public partial class StringTableManager
    {
        public string GetString(int id, object[] args) => string.Format(GetString(id), args);
    }

    public partial class TeamStatus
    {
        public List<CharacterData> GetTeamMemberList() => m_TeamMemberList.ConvertAll(id => NPC.m_instance.GetCharacterData(id));
    }

    public static partial class Game
    {
        public static BattleControl g_BattleControl = BattleControl.instance;
        public static CharacterDataManager CharacterData = CharacterDataManager.Singleton;
        public static AssetBundle g_HexHeadBundle = new AssetBundle();
        public static AssetBundle g_BigHeadBundle = new AssetBundle();
        public static AssetBundle g_AudioBundle = new AssetBundle();
        public static string m_strBGMusic;

        public static void PlayBGMusicMapPath(string strMusic) => m_strBGMusic = strMusic;
    }
}
