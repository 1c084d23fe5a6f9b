/*
 * Level-up choice panel: a MonoBehaviour that, once Init has run on an object holding lblTitle,
 * LevelUpSelectItem0 to 2 and BtnPractice, shows randomly drawn passive nodes as three cards plus
 * a reroll button. Refresh asks RoguelikeManager for new nodes and fills the cards; the reroll
 * button calls Refresh and then hides itself. RefreshBtnReRandom sets the button's visibility from
 * the static ShowRefresh flag or the current round.
 */
using Heluo.Wulin;
using System.Collections.Generic;
using UnityEngine;
using Z_XiakePre_Pllugin.Config;
using Z_XiakePre_Pllugin.Roguelike;
namespace Z_XiakePre_Pllugin.UI
{
    class UILevelUpSelect : MonoBehaviour
    {
        private List<UILevelUpSelectItem> m_LevelUpSelectItems = new List<UILevelUpSelectItem>(3);
        private List<LevelUpPassiveNode> m_LevelUpPassiveNodes = new List<LevelUpPassiveNode>(3);
        private Control m_LblTitle;
        private Control m_LblTips;
        private Control m_BtnReRandom;
        public static bool ShowRefresh;
        void Start()
        {
        }

        public void Init(UILevelUpSelectItemTips tips)
        {
            Transform t;
            t = transform.Find("lblTitle");
            t.localScale = Vector3.one;
            t.localPosition = new Vector3(0, 500, 0);
            m_LblTitle = t;
            m_LblTitle.UILabel.pivot = UIWidget.Pivot.Center;
            m_LblTitle.Text = "能力选择";
            // The title is cloned to make the tips label, so the tips take the title's style
            // before the size is changed.
            t = GameObject.Instantiate(t.gameObject).transform;
            t.parent = transform;
            t.localScale = Vector3.one;
            t.localPosition = new Vector3(0, -250, 0);
            m_LblTips = t;
            m_LblTips.UILabel.fontSize = 36;
            m_LblTips.Text = "点击选择一个能力获得";
            for (int i = 0; i <= 2; i++)
            {
                UILevelUpSelectItem item = transform.Find("LevelUpSelectItem" + i).gameObject.AddComponent<UILevelUpSelectItem>();
                // Cards stack by (2 - i) * 200: y 400, 200 and 0 for items 0, 1 and 2.
                item.transform.localPosition = new Vector3(-562, (2 - i) * 200, 0);
                // Each card slides 150 to the right and fades in over 0.5 s, delayed 0.2 s per
                // index (0, 0.2, 0.4) so the cards arrive one after another; both tweens are left
                // disabled here.
                TweenPosition tweenPosition = item.transform.GetComponent<TweenPosition>();
                tweenPosition.from = new Vector3(-562, (2 - i) * 200, 0);
                tweenPosition.to = new Vector3(-412, (2 - i) * 200, 0);
                tweenPosition.duration = 0.5f;
                tweenPosition.delay = 0.2f * i;
                tweenPosition.enabled = false;
                TweenAlpha tweenAlpha = item.gameObject.AddComponent<TweenAlpha>();
                tweenAlpha.from = 0;
                tweenAlpha.to = 1;
                tweenAlpha.duration = 0.5f;
                tweenAlpha.delay = 0.2f * i;
                tweenAlpha.enabled = false;
                item.gameObject.SetActive(true);
                item.Init(tips);
                m_LevelUpSelectItems.Add(item);
            }
            t = transform.Find("BtnPractice");
            t.localPosition = new Vector3(0, -400, 0);
            // BtnPractice is reused as the reroll button, with its second child hidden.
            t.GetChild(1).gameObject.SetActive(false);
            m_BtnReRandom = t;
            m_BtnReRandom.Text = "重新随机";
            m_BtnReRandom.OnClick += OnClickBtnReRandom;
        }

        public void SetLblTitlePos(Vector3 pos)
        {
            m_LblTitle.GameObject.transform.localPosition = pos;
        }

        public void RefreshSelectItem(int index, string pNodeType, string value1, string value2)
        {
            // Builds a PassiveNode from the three strings to set one card directly, without the
            // random draw.
            m_LevelUpSelectItems[index].Refresh(new PassiveNode(new string[] { pNodeType, value1, value2 }));
        }

        public void Refresh()
        {
            m_LblTitle.Text = "能力选择";
            m_BtnReRandom.Text = "重新随机";
            m_LblTips.Text = "点击选择一个能力获得";
            // Fills m_LevelUpPassiveNodes with three nodes, or fewer when fewer main types are
            // open; a card past that count keeps what it showed.
            RoguelikeManager.Instance.RandomNodes(m_LevelUpPassiveNodes, 3);
            if (m_LevelUpPassiveNodes == null)
            {
                Debug.LogError($"m_LevelUpPassiveNodes is null");
            }
            for (int i = 0; i < m_LevelUpPassiveNodes.Count; i++)
            {
                LevelUpPassiveNode n = m_LevelUpPassiveNodes[i];
                m_LevelUpSelectItems[i].Refresh(n);
            }
            RefreshBtnReRandom();
        }

        void OnClickBtnReRandom(GameObject go)
        {
            // Refresh re-runs RefreshBtnReRandom, which may show the button again, so hiding it
            // afterwards limits the player to one reroll per draw.
            Refresh();
            m_BtnReRandom.GameObject.SetActive(false);
        }
        public void RefreshBtnReRandom()
        {
            int interval = Z_XiaPre_Plugin.DataManager.Get<GlobalData>(1001).Value;
            var round = YoungHeroTime.m_instance.GetNowRound();
            // && binds before ||: the button shows when ShowRefresh is set, or when the round is
            // positive and a multiple of interval; with interval 5, rounds 5 and 10 show it, 0 and
            // 7 do not. An interval of 0 makes % throw DivideByZeroException once ShowRefresh is
            // false and round is above 0.
            m_BtnReRandom.GameObject.SetActive(ShowRefresh || round > 0 && round % interval == 0);
        }
    }
}
