/*
 * Drives one selectable card on the post-battle level-up screen. Init hands the card the shared
 * tips panel. Each Refresh(LevelUpPassiveNode) stores the node and then, one frame later in a
 * coroutine, replays the fade and slide tweens. It fills the image, name and description from the
 * node's first passive node, using a RefreshInternal overload chosen by that node's type. Start
 * rewires the clickable area by adding a box collider and its own event listener. Hover then shows
 * the shared tips panel for neigong and talent cards, and a click records the pick through
 * RoguelikeManager and the static counters on UINGUIGameOverMenuDecorator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Heluo;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using HarmonyLib;
using UnityEngine;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Data;
using Z_XiakePre_Pllugin.Roguelike;
using Z_XiakePre_Pllugin.Util;

namespace Z_XiakePre_Pllugin.UI
{
    class UILevelUpSelectItem : MonoBehaviour
    {
        Control m_CharacterTexture;

        Control m_LblName;

        Control m_LblDesc;

        GameObject m_GoNew;

        Control m_BtnSelect;

        /// <summary>
        /// The level-up node this card shows. Refresh(LevelUpPassiveNode) sets it, and it is read
        /// by OnClick for the node id and by the parameterless RefreshInternal for its name and
        /// description.
        /// </summary>
        Heluo.Wulin.LevelUpPassiveNode m_NodeData;

        /// <summary>
        /// Read by OnHover to decide whether the tips panel appears. It is set from the first
        /// passive node, or forced to attribute in RefreshCoroutine.
        /// </summary>
        PassiveNodeType m_PassiveNodeType;

        UILevelUpSelectItemTips m_Tips;

        /// <summary>
        /// Kept from the last refresh of that type so OnHover can pass it to the tips panel. A card
        /// of another type does not clear it.
        /// </summary>
        RoutineNewDataNode m_RoutineNewData;

        NeigongNewDataNode m_NeigongNewData;

        TweenAlpha m_TweenAlpha;

        TweenPosition m_TweenPosition;

        void Start()
        {
            // The Control is assigned straight from the Transform, as are the texture and label
            // controls below.
            m_BtnSelect = transform;

            // The collider is 824 by 119 and centred at (412, -59.5), half of each size, so it
            // covers the area to the right of and below the item's pivot.
            var collider = transform.gameObject.AddComponent<BoxCollider>();
            m_BtnSelect.UISprite.autoResizeBoxCollider = true;
            collider.size = new Vector3(824, 119);
            collider.center = new Vector3(824 / 2f, -59.5f);
            // The Control's own listener is destroyed and a fresh one is fetched with these
            // handlers. That listener is then written into the Control's private listener field
            // through Traverse, so the Control refers to the new one.
            GameObject.DestroyImmediate(m_BtnSelect.Listener);
            UIEventListener listener = UIEventListener.Get(transform.gameObject);
            listener.onClick = OnClick;
            listener.onHover = OnHover;
            var tr = Traverse.Create(m_BtnSelect);
            tr.Field("listener").SetValue(listener);

            Transform characterTexture = transform.Find("CharacterTexture");
            m_CharacterTexture = characterTexture;

            m_LblName = transform.Find("NameSprite/Name");
            m_LblDesc = transform.Find("StrMsg");

            m_GoNew = transform.Find("GoNew").gameObject;
            // Puts the new-mark at x 780, near the right end of the 824-wide card.
            m_GoNew.transform.localPosition = new Vector3(780, 0);

            // The card stays invisible until the alpha tween plays in RefreshCoroutine.
            transform.GetComponent<UISprite>().alpha = 0;

            // Both tween components must already be on the object, because RefreshCoroutine drives
            // them on every refresh.
            m_TweenAlpha = transform.GetComponent<TweenAlpha>();
            m_TweenPosition = transform.GetComponent<TweenPosition>();
        }

        /// <summary>
        /// Must run before any hover, since OnHover uses m_Tips in every branch.
        /// </summary>
        public void Init(UILevelUpSelectItemTips tips)
        {
            this.m_Tips = tips;
        }

        /// <summary>
        /// Only neigong and talent cards show the tips panel. For any other type every hover event
        /// hides it, so hovering such a card also hides a panel left open by another card.
        /// </summary>
        void OnHover(GameObject go, bool state)
        {
            if (m_PassiveNodeType == PassiveNodeType.POOL_ID_OF_NEIGONG
                || m_PassiveNodeType == PassiveNodeType.POOL_ID_OF_TALENT)
            {
                m_Tips.gameObject.SetActive(state);

                if (state)
                {
                    if (m_PassiveNodeType == PassiveNodeType.POOL_ID_OF_TALENT)
                    {
                        m_Tips.Refresh(m_RoutineNewData);
                    }
                    if (m_PassiveNodeType == PassiveNodeType.POOL_ID_OF_NEIGONG)
                    {
                        m_Tips.Refresh(m_NeigongNewData);
                    }
                }
            }
            else
            {
                m_Tips.gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// Picking a card unlocks its node and uses up one pick. When the last pick is used, the
        /// screen closes and the battle is ended with the stored winning faction; otherwise all
        /// cards are re-rolled. SelectNum has to be set before the screen opens, otherwise the count
        /// never reaches exactly zero.
        /// </summary>
        void OnClick(GameObject go)
        {
            RoguelikeManager.Instance.AddAvailableNode(m_NodeData.iID);
            // With SelectNum set to 2 by the billing prefix, the first click re-rolls the cards
            // and the second ends the battle.
            UINGUIGameOverMenuPatch.UINGUIGameOverMenuDecorator.SelectNum--;
            if (UINGUIGameOverMenuPatch.UINGUIGameOverMenuDecorator.SelectNum == 0)
            {
                UINGUIGameOverMenuPatch.UINGUIGameOverMenuDecorator.LevelUpSelectUI.SetActive(false);
                Game.g_BattleControl.EndBattle(UINGUIGameOverMenuPatch.UINGUIGameOverMenuDecorator.VictoryFactionID);
            }
            else
            {
                UINGUIGameOverMenuPatch.UINGUIGameOverMenuDecorator.UILevelUpSelect.Refresh();
            }
        }

        /// <summary>
        /// Stores the type for OnHover and dispatches on it. iValue1 is the lookup id for team,
        /// neigong, talent and talent-node entries, while attribute nodes pass iValue1 and iValue2
        /// on. A type that matches no branch leaves the card's image and labels as they were.
        /// </summary>
        public void Refresh(PassiveNode node)
        {
            this.m_PassiveNodeType = node.pNodeType;

            if (node.pNodeType == PassiveNodeType.POOL_ID_OF_TEAM) //加载新的伙伴信息
            {
                // RefreshInternal(NpcDataNode) logs and returns on a null node or a missing
                // portrait, so the card keeps its previous contents.
                NpcDataNode npcDataNode = Game.NpcData.GetNpcData(node.iValue1);
                RefreshInternal(npcDataNode);
            }
            else if (node.pNodeType == PassiveNodeType.POOL_ID_OF_NEIGONG)
            {
                m_NeigongNewData = Game.NeigongData.GetNeigongData(node.iValue1);
                RefreshInternal(m_NeigongNewData);

            }
            else if (node.pNodeType == PassiveNodeType.POOL_ID_OF_TALENT) // 加载战法
            {
                m_RoutineNewData = Game.RoutineNewData.GetRoutineNewData(node.iValue1);
                RefreshInternal(m_RoutineNewData);
            }
            else if (node.pNodeType == PassiveNodeType.POOL_ID_OF_MANUALITEM)
            {
                RefreshInternal();
            }
            else if (node.pNodeType == PassiveNodeType.POOL_ID_OF_ATTRIBUTE) //加载属性提升
            {
                RefreshInternal(node.iValue1, node.iValue2);
            }
            else if (node.pNodeType == PassiveNodeType.POOL_ID_OF_TALENT_NODE) // 加载天赋
            {
                int iTalentNodeID = node.iValue1;

                TalentNewDataNode talentNewDataNode = Game.TalentNewData.GetTalentData(iTalentNodeID);

                RefreshInternal(talentNewDataNode);
            }
        }


        /// <summary>
        /// Only stores the node and starts the coroutine; the visible update happens a frame later.
        /// m_NodeData is therefore already set for OnClick and for the manual-item branch.
        /// </summary>
        public void Refresh(LevelUpPassiveNode node)
        {
            m_NodeData = node;
            Log.Info("Refresh LevelUpPassiveNode : " + node.iID);
            CoroutineUtil.Start(RefreshCoroutine(node));
        }


        IEnumerator RefreshCoroutine(LevelUpPassiveNode node)
        {
            // Waiting a frame gives Start, which sets the tween and label fields used below, a
            // chance to run when the card was activated in the same frame.
            yield return null;

            // Both tweens are rewound and replayed over 0.3 seconds on every refresh, so each
            // re-roll fades and slides the card in again.
            m_TweenAlpha.tweenFactor = 0;
            m_TweenAlpha.duration = 0.3f;
            m_TweenAlpha.ResetToBeginning();
            m_TweenAlpha.PlayForward();
            m_TweenPosition.tweenFactor = 0;
            m_TweenPosition.duration = 0.3f;
            m_TweenPosition.ResetToBeginning();
            m_TweenPosition.PlayForward();

            node.GetTitle_Desc(out var title, out var desc);

            // Only the first passive node decides how the card looks. When it is an attribute
            // node, the card takes the level-up node's combined description instead and never
            // shows the new-mark.
            if (node.m_PassiveNodeList[0].pNodeType == PassiveNodeType.POOL_ID_OF_ATTRIBUTE)
            {
                this.m_PassiveNodeType = PassiveNodeType.POOL_ID_OF_ATTRIBUTE;
                this.m_GoNew.SetActive(false);
                Texture texture = Game.g_Item.Load("2dtexture/gameui/item/" + "i00665") as Texture;
                this.m_CharacterTexture.Texture = texture;
                this.m_LblName.Text = "属性提升";
                this.m_LblDesc.Text = desc;
            }
            else
            {
                // The new-mark follows RoguelikeManager.IsNewNode for the level-up node's id.
                this.m_GoNew.SetActive(RoguelikeManager.Instance.IsNewNode(node.iID));
                this.Refresh(node.m_PassiveNodeList[0]);
            }
        }

        /// <summary>
        /// Both checks return before any label is set, so on a failure the name and description
        /// also keep their old values.
        /// </summary>
        void RefreshInternal(NpcDataNode npcDataNode)
        {
            if (npcDataNode == null)
            {
                UnityEngine.Debug.LogError("npc data node is null");
                return;
            }

            Texture texture = Game.g_BigHeadBundle.Load("2dtexture/gameui/bighead/" + npcDataNode.m_strBigHeadImage) as Texture;

            if (texture == null)
            {
                UnityEngine.Debug.LogError("texture is null");
                return;
            }
            this.m_CharacterTexture.Texture = texture;
            this.m_LblName.Text = npcDataNode.m_strNpcName;
            this.m_LblDesc.Text = npcDataNode.m_strDescription;
        }

        /// <summary>
        /// Routine cards use one fixed item icon rather than art for each entry; the neigong
        /// overload below does the same with its own icon.
        /// </summary>
        void RefreshInternal(RoutineNewDataNode routineNewData)
        {
            Texture texture = Game.g_Item.Load("2dtexture/gameui/item/" + "i00752") as Texture;
            this.m_CharacterTexture.Texture = texture;
            this.m_LblName.Text = routineNewData.m_strRoutineName;
            this.m_LblDesc.Text = routineNewData.m_strRoutineTip;
        }

        void RefreshInternal(NeigongNewDataNode neigongData)
        {
            Texture texture = Game.g_Item.Load("2dtexture/gameui/item/" + "i00748") as Texture;
            this.m_CharacterTexture.Texture = texture;
            this.m_LblName.Text = neigongData.m_strNeigongName;
            this.m_LblDesc.Text = neigongData.m_strNeigongTip;
        }

        void RefreshInternal(TalentNewDataNode talentData)
        {
            // Talent cards take their image from the talent image bundle, using the entry's own
            // image name.
            Texture texture = Game.g_TalentImageBundle.Load("2dtexture/gameui/talentimage/" + talentData.m_strTalentImage) as Texture;
            this.m_CharacterTexture.Texture = texture;
            this.m_LblName.Text = talentData.m_strTalentName;
            this.m_LblDesc.Text = talentData.m_strTalentTip;
        }

        void RefreshInternal(int iValue1, int iValue2)
        {
            // The string id is 110100 plus iValue1, so iValue1 3 reads entry 110103. The
            // description is that name, a plus sign and iValue2, for example name+5.
            var attributeName = Game.StringTable.GetString(110100 + iValue1);

            Texture texture = Game.g_Item.Load("2dtexture/gameui/item/" + "i00665") as Texture;
            this.m_CharacterTexture.Texture = texture;
            this.m_LblName.Text = "属性提升";
            this.m_LblDesc.Text = attributeName + "+" + iValue2;
        }

        /// <summary>
        /// Manual item nodes have no per-item data here and reuse the level-up node's own name
        /// and description. m_NodeData must already be set, which Refresh(LevelUpPassiveNode) does
        /// before the coroutine starts.
        /// </summary>
        void RefreshInternal()
        {
            Texture texture = Game.g_Item.Load("2dtexture/gameui/item/" + "i00665") as Texture;
            this.m_CharacterTexture.Texture = texture;
            this.m_LblName.Text = m_NodeData.strName;
            this.m_LblDesc.Text = m_NodeData.strDesc;
        }


    }
}
