/*
 * Side panel that shows the full condition text for a hovered level-up card. It is built once from
 * a copy of the item explain area. Init moves and resizes the copy, repositions the description
 * label and destroys the children that only items use, so Init must run before either Refresh.
 * Each Refresh sets the title and rebuilds the description from battle condition nodes looked up
 * by id. It writes one "name:description" line for each node found and skips ids that return null.
 */
using System.Text;
using Heluo;
using Heluo.Wulin;
using HarmonyLib;
using UnityEngine;

namespace Z_XiakePre_Pllugin.UI
{
    class UILevelUpSelectItemTips : MonoBehaviour
    {
        UILabel m_LblName;

        UILabel m_LblDesc;

        /// <summary>
        /// Makes repeated Init calls do nothing, so the layout changes and child removal run only
        /// once.
        /// </summary>
        private bool isInit;

        void Start()
        {

        }

        public void Init()
        {
            if (isInit)
                return;
            isInit=true;

            transform.localPosition = new Vector3(640, 0, 0);
            transform.GetComponent<UISprite>().width = 440;
            m_LblName = transform.Find("ItemName").GetComponent<UILabel>();
            m_LblDesc = transform.Find("ItemExplain").GetComponent<UILabel>();

            m_LblDesc.transform.localPosition = new Vector3(-202, 292, 0);
            m_LblDesc.height = 632;
            m_LblDesc.width = 408;

            GameObject.Destroy(transform.Find("ItemTexture").gameObject);
            GameObject.Destroy(transform.Find("ItemLimit").gameObject);
            GameObject.Destroy(transform.Find("ItemAppend").gameObject);
            GameObject.Destroy(transform.Find("GridItemEffect").gameObject);
        }
        

        public void Refresh(RoutineNewDataNode routineNewData)
        {
            Texture texture = Game.g_Item.Load("2dtexture/gameui/item/" + "i00752") as Texture;
            this.m_LblName.text = routineNewData.m_strRoutineName;
            var sb = new StringBuilder();
            foreach (int iNodeID in routineNewData.m_iConditionIDList)
            {
                var node = Game.g_BattleControl.m_battleAbility.GetConditionNode(iNodeID);
                if (node != null)
                {
                    sb.Append(node.m_strName).Append(":").Append(node.m_strDesp).Append("\n");
                }
            }
            this.m_LblDesc.text = sb.ToString();
        }

        public void Refresh(NeigongNewDataNode neigongData)
        {
            Texture texture = Game.g_Item.Load("2dtexture/gameui/item/" + "i00748") as Texture;
            this.m_LblName.text = neigongData.m_strNeigongName;
            var sb = new StringBuilder();
            // Neigong text starts with the upgrade notes, with <br> turned into newlines. It then
            // lists conditions by the battle condition id of each condition effect. Routine text
            // lists only its conditions.
            sb.Append(neigongData.m_strUpgradeNotes.Replace("<br>", "\n") + "\n");
            foreach (var jyConditionNode in neigongData.m_ConditionEffectList)
            {
                var node = Game.g_BattleControl.m_battleAbility.GetConditionNode(jyConditionNode.m_iBattleConditionID);
                if (node != null)
                {
                    sb.Append(node.m_strName).Append(":").Append(node.m_strDesp).Append("\n");
                }
            }
            this.m_LblDesc.text = sb.ToString();
        }

    }
}
