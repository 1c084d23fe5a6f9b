/*
 * Keeps the run's owned passive-upgrade nodes, keyed by a per-run GUID, and draws new choices for
 * the player by weighted random. Init runs once and groups the extension config rows by main type
 * and by a combined main/sub type key. RandomNodes reads those tables and the owned nodes to offer
 * at most one node per drawn main type, boosting the type and subtype of the last selected node.
 * AddAvailableNode creates nodes, UseNode assigns them to a user, and OnAfterLoad and Save move
 * the node table, last selection and GUID counter to and from the save decorator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Z_XiaPre_Plugin;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Config;
using Z_XiakePre_Pllugin.Util;
using UnityEngine.Pool;

namespace Z_XiakePre_Pllugin.Roguelike
{
    public class RoguelikeManager
    {

        /// <summary>
        /// Id is the config row id, GUID is unique per instance and comes from m_GUIDCreator, and
        /// UserID 0 marks a node not yet assigned to anyone.
        /// </summary>
        public class NodeData
        {
            public int Id;
            public int GUID;
            public int UserID;
        }

        #region 单例

        private static bool m_Inited = false;
        private static RoguelikeManager m_Instance;

        public static RoguelikeManager Instance
        {
            // The first access builds the instance, and its constructor runs Init, so the lookup
            // tables are ready before any other member is used.
            get
            {
                if (!m_Inited && m_Instance == null)
                {
                    m_Instance = new RoguelikeManager();
                }

                return m_Instance;
            }
        }

        private RoguelikeManager() { Init(); }

        private void Init()
        {
            if (m_Inited)
            {
                return;
            }
            m_Inited = true;
            m_TypeWeightList = DataManager.GetAll<TypeWeightData>();
            var all = DataManager.GetAll<LevelUpPassiveNodeExtension>();
            foreach (var temp in all)
            {
                List<LevelUpPassiveNodeExtension> list;
                if (!m_MainType2Nodes.TryGetValue(temp.MainType, out list))
                {
                    list = new List<LevelUpPassiveNodeExtension>();
                    m_MainType2Nodes.Add(temp.MainType, list);
                }

                list.Add(temp);

                // The key packs both types into one int, e.g. MainType 3 and SubType 12 give
                // 30012; keys stay distinct only while SubType stays below 10000.
                var subTypeKey = temp.MainType * 10000 + temp.SubType;

                if (!m_SubType2Nodes.TryGetValue(subTypeKey, out list))
                {
                    list = new List<LevelUpPassiveNodeExtension>();
                    m_SubType2Nodes.Add(subTypeKey, list);
                }
                list.Add(temp);
            }
        }
        #endregion

        private Dictionary<int, NodeData> m_Nodes = new Dictionary<int, NodeData>(20);
        private Dictionary<int, List<NodeData>> m_Character2Nodes = new Dictionary<int, List<NodeData>>();

        private Dictionary<int, List<LevelUpPassiveNodeExtension>> m_MainType2Nodes = new Dictionary<int, List<LevelUpPassiveNodeExtension>>();
        private Dictionary<int, List<LevelUpPassiveNodeExtension>> m_SubType2Nodes = new Dictionary<int, List<LevelUpPassiveNodeExtension>>();
        private List<TypeWeightData> m_TypeWeightList;
        private int m_GUIDCreator = 0;
        public int LastSelectedNodeGUID { get; private set; }

        /// <summary>
        /// GetNodeData returns this same instance for every unknown GUID, and its Id of 0 is how
        /// callers detect a miss; changes made to it are seen by all later misses.
        /// </summary>
        private static NodeData m_EmptyNode = new NodeData();

        public void OnAfterLoad(SaveGameDataNodeDecorator data)
        {
            // Dictionary.Add throws if the saved list holds the same GUID twice.
            m_Nodes.Clear();
            if (data.nodeDatas.IsNotNullAndEmpty())
            {
                for (int i = 0, count = data.nodeDatas.Count; i < count; i++)
                {
                    var temp = data.nodeDatas[i];
                    m_Nodes.Add(temp.GUID, temp);
                }
            }

            LastSelectedNodeGUID = data.LastSelectedNodeGUID;
            // Restoring the counter makes new GUIDs continue from the saved value instead of
            // restarting at 1 and colliding with loaded keys.
            m_GUIDCreator = data.GUIDCreator;
        }

        /// <summary>
        /// 获取所有可用的节点,即用户是0的节点
        /// </summary>
        /// <param name="list"></param>
        public void GetAvailableNodes(List<NodeData> list)
        {
            list.Clear();

            foreach (var temp in m_Nodes)
            {
                if (temp.Value.UserID == 0)
                {
                    list.Add(temp.Value);
                }
            }
        }

        public bool IsNewNode(int id)
        {
            // Matches on the config id across all owned nodes, whoever they are assigned to.
            return !m_Nodes.Values.Any(x => x.Id == id);
        }

        public List<NodeData> GetAllNodes()
        {
            return m_Nodes.Values.ToList();
        }

        /// <summary>
        /// Appends without clearing the list, then sorts by UserID descending, so for a positive
        /// iNpcID that character's nodes come before the free ones with UserID 0.
        /// </summary>
        public void GetAllNodesWithoutCharacter(List<NodeData> nodes, int iNpcID)
        {
            foreach (var temp in m_Nodes.Values)
            {
                if (temp.UserID == 0 || temp.UserID == iNpcID)
                {
                    nodes.Add(temp);
                }
            }
            nodes.Sort(NodeDataSort);
        }

        private int NodeDataSort(NodeData a, NodeData b)
        {
            return b.UserID.CompareTo(a.UserID);
        }

        public NodeData GetNodeData(int guid)
        {
            NodeData result;
            if (m_Nodes.TryGetValue(guid, out result))
            {
                return result;
            }
            return m_EmptyNode;
        }

        public void AddAvailableNode(int id)
        {
            // Pre-increment makes the first GUID 1.
            var node = new NodeData { Id = id, GUID = ++m_GUIDCreator };
            var levelUpPassiveConfig = Heluo.Wulin.Game.LevelUpPassiveData.GetLevelUpPassiveNode(id);
            // For main type 9 the first passive entry's iValue1 is used as a character id: that
            // character joins the team and gets practice exp equal to mission level 100001's iExp
            // times the nodes owned before this one, e.g. 4 nodes and iExp 50 give 200.
            if (DataManager.Get<LevelUpPassiveNodeExtension>(id).MainType == 9)
            {
                Heluo.Wulin.TeamStatus.m_Instance.AddTeamMember(levelUpPassiveConfig.m_PassiveNodeList[0].iValue1);
                var characterData = NPC.m_instance.GetCharacterData(levelUpPassiveConfig.m_PassiveNodeList[0].iValue1);
                var missionLevelNode = Heluo.Wulin.Game.MissionLeveData.GetMissionLevelNode(100001);
                characterData.SetNowPracticeExp(missionLevelNode.iExp * m_Nodes.Count);
                // A non-zero UserID keeps this node out of GetAvailableNodes.
                node.UserID = 999;
            }
            m_Nodes.Add(node.GUID, node);
            // RandomNodes reads this to decide which main type and subtype get the bonus on the
            // next draw.
            LastSelectedNodeGUID = node.GUID;
        }

        public void UseNode(int guid, int userId)
        {
            NodeData nd;
            if (m_Nodes.TryGetValue(guid, out nd))
            {
                nd.UserID = userId;
            }
        }

        public int GetNodesOfMainType(int mainType)
        {
            var result = 0;

            // Counts every owned node, assigned or not.
            foreach (var node in m_Nodes.Values)
            {
                var extension = DataManager.Get<LevelUpPassiveNodeExtension>(node.Id);
                if (extension.MainType == mainType)
                {
                    ++result;
                }
            }
            return result;
        }

        public void RandomNodes(List<Heluo.Wulin.LevelUpPassiveNode> values, int count = 3)
        {
            values.Clear();

            // 先随大类
            var ids = CollectionPool<List<int>, int>.Get();
            var weights = CollectionPool<List<int>, int>.Get();

            var subIds = CollectionPool<List<int>, int>.Get();
            var subWeights = CollectionPool<List<int>, int>.Get();

            var mainTypeBonus = 0;

            var lastMainType = -1;
            var lastSubType = -1;
            var subTypeBonus = 0;
            // With no last selection this is the empty node with Id 0, so both bonuses stay 0 and
            // the last types stay -1, which matches no real type.
            var currentNode = GetNodeData(LastSelectedNodeGUID);
            if (currentNode.Id != 0)
            {
                var thisData = DataManager.Get<LevelUpPassiveNodeExtension>(currentNode.Id);
                mainTypeBonus = DataManager.Get<GlobalData>(1002).Value;
                subTypeBonus = DataManager.Get<GlobalData>(1003).Value;
                lastMainType = thisData.MainType;
                lastSubType = thisData.SubType;
            }

            foreach (var typeWeight in m_TypeWeightList)
            {
                if (IsTypeValid(typeWeight.Id))
                {
                    ids.Add(typeWeight.Id);

                    // Only the last selected main type gets the bonus, e.g. base weight 30 and
                    // bonus 20 give 50.
                    var bonus = typeWeight.Id == lastMainType ? mainTypeBonus : 0;
                    weights.Add(typeWeight.Weight + bonus);
                }
            }

            // No more types are drawn than are still valid, so fewer may come back than count.
            var types = Utility.WeightedRandomPick(ids, weights, Math.Min(count, ids.Count));

            Log.Info(StringUtility.Format("当前随到的大类型: {0}", string.Join(",", types)));

            foreach (var mainType in types)
            {
                subIds.Clear();
                subWeights.Clear();
                // 根据小类权重随到,但实际数量不够时,需要再循环一次
                foreach (var node in m_MainType2Nodes[mainType])
                {
                    // Node weights are summed per subtype, but the bonus is added only when the
                    // subtype first appears, e.g. two rows of weight 10 in the last subtype with
                    // bonus 5 give 25, not 30.
                    var bonus = mainType == lastMainType && node.SubType == lastSubType ? subTypeBonus : 0;

                    var index = subIds.IndexOf(node.SubType);
                    if (index == -1)
                    {
                        subIds.Add(node.SubType);
                        subWeights.Add(node.SubTypeWeight + bonus);
                    }
                    else
                    {
                        subWeights[index] += node.SubTypeWeight;
                    }
                }

                var subTypes = Utility.WeightedRandomPick(subIds, subWeights, 1);
                var selectedId = -1;
                // 根据大小类筛选后,没有可用节点的情况, 循环进行筛选,直道有了符合条件的节点,这样处理,就没有计算权重时,因某些小类数量不足而导致计算结果不符合预期的情况
                while (selectedId == -1)
                {
                    // ids and weights are reused here as scratch space for node ids within the
                    // subtype.
                    ids.Clear();
                    weights.Clear();

                    foreach (var node in m_SubType2Nodes[mainType * 10000 + subTypes[0]])
                    {
                        if (!CheckMaxTimes(node.Id))
                        {
                            ids.Add(node.Id);
                            weights.Add(node.Weight);
                        }
                    }

                    if (ids.IsNullOrEmpty())
                    {
                        Log.Error(StringUtility.Format("大类型: {0}的小类型{1},没有可随到的,再随一次小类型", mainType, subTypes[0]));
                        subTypes = Utility.WeightedRandomPick(subIds, subWeights, 1);
                    }
                    else
                    {
                        // types is reassigned to hold the picked node id; the foreach above
                        // already holds its own reference to the main type list.
                        types = Utility.WeightedRandomPick(ids, weights, 1);
                        if (types.IsNotNullAndEmpty())
                        {
                            selectedId = types[0];
                        }
                    }
                }

                Log.Info(StringUtility.Format("大类型: {0},随到: {1}", mainType, selectedId));

                var passiveNode = Heluo.Wulin.Game.LevelUpPassiveData.GetLevelUpPassiveNode(selectedId);
                // A missing config row is only logged, and the null is still added to values.
                if (passiveNode == null)
                {
                    Log.Error(StringUtility.Format("找不到配置: {0}", selectedId));
                }

                values.Add(passiveNode);
            }

            // The pooled lists go back to the pool; the lists returned by WeightedRandomPick are
            // not pool-owned.
            CollectionPool<List<int>, int>.Release(ids);
            CollectionPool<List<int>, int>.Release(weights);

            CollectionPool<List<int>, int>.Release(subIds);
            CollectionPool<List<int>, int>.Release(subWeights);
        }

        /// <summary>
        /// A main type can be offered only while its owned count is below LimitTimes and at least
        /// one of its nodes is still below its own MaxTimes.
        /// </summary>
        private bool IsTypeValid(int type)
        {
            // 当前类型已达上限
            int count = GetNodesOfMainType(type);
            TypeWeightData typeWeight = DataManager.Get<TypeWeightData>(type);
            // e.g. LimitTimes 3 with 3 owned nodes of this type returns false.
            if (count >= typeWeight.LimitTimes)
            {
                return false;
            }

            // 当前大类下所有能用的小类型都达上限了
            List<LevelUpPassiveNodeExtension> nodes = m_MainType2Nodes[type];
            for (int i = 0, size = nodes.Count; i < size; ++i)
            {
                if (!CheckMaxTimes(nodes[i].Id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 检查一个词条是否已达上限
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public bool CheckMaxTimes(int nodeId)
        {
            int count = 0;
            foreach (var node in m_Nodes)
            {
                if (node.Value.Id == nodeId)
                {
                    count++;
                }
            }

            // 角色身上的加成也要计算进去
            foreach (var temp in m_Character2Nodes)
            {
                foreach (var t in temp.Value)
                {
                    if (t.Id == nodeId)
                    {
                        count++;
                    }
                }
            }

            var extension = DataManager.Get<LevelUpPassiveNodeExtension>(nodeId);
            if (extension == null)
            {
                // An id with no extension row counts as capped, so RandomNodes never offers it.
                return true;
            }

            return count >= extension.MaxTimes;
        }

        public void Save(SaveGameDataNodeDecorator decorator)
        {
            // GetAllNodes builds a new list, so later changes to the dictionary do not change the
            // saved list, though the NodeData objects in it are the same instances.
            decorator.nodeDatas = Instance.GetAllNodes();
            decorator.LastSelectedNodeGUID = Instance.LastSelectedNodeGUID;
            decorator.GUIDCreator = Instance.m_GUIDCreator;
        }
    }
}
