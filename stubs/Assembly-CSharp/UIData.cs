// Stand-in for the game (Assembly-CSharp.dll): the members of the characters, tables and managers
// that the game's screens read. Plain data holders; the host fills them.
using System.Collections.Generic;
using UnityEngine;
using Heluo.Wulin;

/// <summary>A routine or inner art of a character.</summary>
public class NpcSkill
{
    public enum SkillType
    {
        ROUTINE,
        INNER,
    }

    public SkillType m_SkillType => this is NpcNeigong ? SkillType.INNER : SkillType.ROUTINE;
}

public partial class NpcNeigong : NpcSkill
{
}

public partial class NpcRoutine : NpcSkill
{
}

/// <summary>One effect of an inner art: a battle condition, open when its conditions are met.</summary>
public class ConditionEffect
{
    public int m_iBattleConditionID;
    public List<CheckConditionNode> m_ConditionList = new List<CheckConditionNode>();
}

/// <summary>One game condition; the host says whether it is met.</summary>
public class CheckConditionNode
{
    public bool m_bPass;
}

public static class ConditionManager
{
    /// <summary>True when every condition of the list is met (an empty list is).</summary>
    public static bool CheckCondition(List<CheckConditionNode> conditionList, bool bShowMsg = false, int iNpcID = 0, string strMsg = "")
    {
        return conditionList == null || conditionList.TrueForAll(c => c.m_bPass);
    }
}

public partial class NeigongNewDataNode
{
    public string m_strUpgradeNotes = string.Empty;
    public List<ConditionEffect> m_ConditionEffectList = new List<ConditionEffect>();
    public List<int> m_iConditionList = new List<int>();
}

public partial class NpcDataNode
{
    public string m_strDescription;
}

public partial class CharacterData
{
    /// <summary>The inner art or routine whose id NowPractice holds.</summary>
    public NpcSkill GetNowPractice()
    {
        return (NpcSkill)GetNeigongData(NowPractice) ?? GetRoutineData(NowPractice);
    }
}

namespace Heluo.Wulin
{
    public partial class PassiveNode
    {
        public PassiveNode()
        {
        }

        /// <summary>Type, value 1 and value 2 as the table's text.</summary>
        public PassiveNode(string[] data)
        {
            pNodeType = (PassiveNodeType)int.Parse(data[0]);
            iValue1 = int.Parse(data[1]);
            iValue2 = int.Parse(data[2]);
        }
    }

    public partial class LevelUpPassiveNode
    {
        public string strIcon;
    }

    public partial class TalentNewDataNode
    {
        public string m_strTalentImage;
    }

    public partial class RoutineNewDataNode
    {
        public string GetRoutineAbilityText() => m_iRange + "/" + m_iAOE;
    }

    public partial class NeigongNewManager
    {
        public string GetNeigongName(int id) => GetNeigongData(id)?.m_strNeigongName ?? string.Empty;
    }

    public partial class TeamStatus
    {
        public Dictionary<TalentEffect, int> m_TalentValues = new Dictionary<TalentEffect, int>();
        public Dictionary<TalentEffect, float> m_TalentPercentValues = new Dictionary<TalentEffect, float>();

        public int GetTalentValue(TalentEffect effect, bool bTeam) => m_TalentValues.TryGetValue(effect, out int value) ? value : 0;

        public float GetTeamTalentPercentValue(TalentEffect effect, bool bTeam) => m_TalentPercentValues.TryGetValue(effect, out float value) ? value : 0f;
    }

    /// <summary>The campaign's clock: the round the expansion mode is in.</summary>
    public partial class YoungHeroTime
    {
        public static YoungHeroTime m_instance = new YoungHeroTime();

        public int m_iNowRound;

        public int GetNowRound() => m_iNowRound;
    }

    /// <summary>A node of the game's talent tree.</summary>
    public class UpgradeNode
    {
        public int iID;
    }

    /// <summary>What a skill slot hands on when it is clicked.</summary>
    public class PracticeDataNode
    {
        public int m_iSkillID;
        public NpcSkill.SkillType m_SkillType;
    }

    public static partial class Game
    {
        public static UIManager UI = new UIManager();
        public static AssetBundle g_Item = new AssetBundle();
        public static AssetBundle g_TalentImageBundle = new AssetBundle();
    }
}
