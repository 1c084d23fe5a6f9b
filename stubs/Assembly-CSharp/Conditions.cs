// Stand-in for the game (Assembly-CSharp.dll): conditions, their effect parts and talent parts.
// Plain data holders; the plug-in works the effects out.
using System.Collections.Generic;
using System.Linq;

public partial class ConditionNode
{
    public string m_strIconName;
    public int m_iConditionID;
    public string m_strName;
    public string m_strDesp;
    public _ConditionType m_iCondType;
    public int m_iCondTarget;
    public int m_iMinTurn;
    public int m_iMaxTurn;
    public int m_iCountTillNextTurn;
    public int m_iRemoveByAttack;
    public int m_iRemoveOnHit;
    public int m_iTargetUnitID;
    public List<EffectPart> m_effectPartList = new List<EffectPart>();

    /// <summary>A copy whose effect parts can change without touching this one.</summary>
    public ConditionNode Clone()
    {
        var clone = (ConditionNode)MemberwiseClone();
        clone.m_effectPartList = m_effectPartList.Select(p => p?.Clone()).ToList();
        return clone;
    }

    public void InitEffectPart()
    {
        foreach (EffectPart part in m_effectPartList)
        {
            if (part != null)
            {
                part.m_iValueSum = part.m_iValue1;
            }
        }
    }

    public bool GetEffectPartAbsoluteDebuff(_EffectPartType typePart) => m_effectPartList.Exists(p => p.m_effectPartType == typePart && p.m_effectAccumulateType == _EffectAccumulateType.Absolute);
}

public partial class EffectPart
{
    public _EffectPartType m_effectPartType;
    public _EffectAccumulateType m_effectAccumulateType;
    public bool m_bPercent;
    public int m_iValue1;
    public int m_iValue2;
    public int m_iValueLimit;
    public int m_iValueBase;
    public int m_iValueSum;
    public int m_iTargetUnitID;

    public EffectPart Clone() => (EffectPart)MemberwiseClone();
}

public partial class TalentResultPart
{
    public TalentEffect m_TalentEffect;
    public int iValue;
    public int iUpDown;
}
