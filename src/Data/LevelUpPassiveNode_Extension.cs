/*
 * Builds display text for level-up passive nodes from the node's first PassiveNode entry and the
 * game's routine, talent, inner-art and string-table data. GetTitle and GetDesc each return one
 * string, and GetTitle_Desc produces both by the same rules. Every method reads
 * m_PassiveNodeList[0], so a node with an empty list throws.
 */
using Heluo.Wulin;
using Z_XiakePre_Pllugin.Util;
namespace Z_XiakePre_Pllugin.Data
{
    /// <summary>
    /// 自訂 LevelUpPassiveNode 擴展方法
    /// </summary>
    static class LevelUpPassiveNode_Extension
    {
        // 天賦,套路,內功
        public static string GetTitle(this LevelUpPassiveNode levelUpPassiveNode)
        {
            var passiveNode = levelUpPassiveNode.m_PassiveNodeList[0];
            if(passiveNode.pNodeType == PassiveNodeType.BasicValue
                || passiveNode.pNodeType == PassiveNodeType.ResistPoint)
                return levelUpPassiveNode.strName;
            var name = levelUpPassiveNode.strName;
            // Routine, talent and inner-art nodes get "name:subname", with subname taken from the
            // data looked up by iValue1. Any other type keeps the plain strName.
            if (passiveNode.pNodeType == PassiveNodeType.Routine)
                name = StringUtility.Format("{0}:{1}", levelUpPassiveNode.strName, Game.RoutineNewData.GetRoutineNewData(passiveNode.iValue1).m_strRoutineName);
            else if(passiveNode.pNodeType == PassiveNodeType.Talent)
            {
                TalentNewDataNode talentData = Game.TalentNewData.GetTalentData(passiveNode.iValue1);
                name = StringUtility.Format("{0}:{1}", levelUpPassiveNode.strName, talentData.m_strTalentName);
            }
            else if (passiveNode.pNodeType == PassiveNodeType.Neigong)
                name = StringUtility.Format("{0}:{1}", levelUpPassiveNode.strName, Game.NeigongData.GetNeigongData(passiveNode.iValue1).m_strNeigongName);
            return name;
        }

        public static string GetDesc(this LevelUpPassiveNode levelUpPassiveNode)
        {
            // The first entry's type alone picks the format, although the BasicValue branch then
            // reads every entry.
            var _passiveNodeType = levelUpPassiveNode.m_PassiveNodeList[0].pNodeType;
            if (_passiveNodeType == PassiveNodeType.BasicValue)
            {
                var str = "";

                for (int j = 0, count = levelUpPassiveNode.m_PassiveNodeList.Count; j < count; j++)
                {
                    PassiveNode node = levelUpPassiveNode.m_PassiveNodeList[j];
                    // Each entry contributes the string-table text at 110100 + iValue1, then "+"
                    // and iValue2, with commas between entries and none at the end. Example:
                    // entries (2, 5) and (3, 1) give text 110102 + "+5," followed by text 110103 +
                    // "+1".
                    string name = Game.StringTable.GetString(110100 + node.iValue1);
                    if (j < count - 1)
                    {
                        str += name + "+" + node.iValue2 + ",";
                    }
                    else
                    {
                        str += name + "+" + node.iValue2;
                    }
                }

                return str;
            }

            var passiveNode = levelUpPassiveNode.m_PassiveNodeList[0];
            // Routine, talent and inner-art nodes return the tip text of the data they point to.
            // ResistPoint and any other type fall through to the node's own strDesc.
            switch (passiveNode.pNodeType)
            {
                case PassiveNodeType.BasicValue:
                    break;
                case PassiveNodeType.Routine:
                    return Game.RoutineNewData.GetRoutineNewData(passiveNode.iValue1).m_strRoutineTip;
                case PassiveNodeType.Talent:
                    return Game.TalentNewData.GetTalentData(passiveNode.iValue1).m_strTalentTip;
                case PassiveNodeType.ResistPoint:
                    break;
                case PassiveNodeType.Neigong:
                    return Game.NeigongData.GetNeigongData(passiveNode.iValue1).m_strNeigongTip;
            }

            return levelUpPassiveNode.strDesc;
        }

        /// <summary>
        /// These defaults stay in place for ResistPoint and any type the switch below doesn't
        /// handle.
        /// </summary>
        public static void GetTitle_Desc(this LevelUpPassiveNode levelUpPassiveNode, out string title, out string descp)
        {
            title = levelUpPassiveNode.strName;
            descp = levelUpPassiveNode.strDesc;
            var _passiveNodeType = levelUpPassiveNode.m_PassiveNodeList[0].pNodeType;
            if (_passiveNodeType == PassiveNodeType.BasicValue)
            {
                var str = "";

                for (int j = 0, count = levelUpPassiveNode.m_PassiveNodeList.Count; j < count; j++)
                {
                    PassiveNode node = levelUpPassiveNode.m_PassiveNodeList[j];
                    string name = Game.StringTable.GetString(110100 + node.iValue1);
                    if (j < count - 1)
                    {
                        str += name + "+" + node.iValue2 + ",";
                    }
                    else
                    {
                        str += name + "+" + node.iValue2;
                    }
                }

                title = levelUpPassiveNode.strName;
                descp = str;
                return;
            }

            // Each case does one data lookup and takes both the title and the tip from it,
            // matching what GetTitle and GetDesc return separately.
            var passiveNode = levelUpPassiveNode.m_PassiveNodeList[0];
            switch (passiveNode.pNodeType)
            {
                case PassiveNodeType.Routine:
                    var routineData = Game.RoutineNewData.GetRoutineNewData(passiveNode.iValue1);
                    title = StringUtility.Format("{0}:{1}", levelUpPassiveNode.strName, routineData.m_strRoutineName);
                    descp = routineData.m_strRoutineTip;
                    return;
                case PassiveNodeType.Talent:
                    var talentData = Game.TalentNewData.GetTalentData(passiveNode.iValue1);
                    title = StringUtility.Format("{0}:{1}", levelUpPassiveNode.strName, talentData.m_strTalentName);
                    descp = talentData.m_strTalentTip;
                    return;
                case PassiveNodeType.Neigong:
                    var neigongData = Game.NeigongData.GetNeigongData(passiveNode.iValue1);
                    title = StringUtility.Format("{0}:{1}", levelUpPassiveNode.strName, neigongData.m_strNeigongName);
                    descp = neigongData.m_strNeigongTip;
                    return;
            }
        }
    }
}
