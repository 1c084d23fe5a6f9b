// Stand-in for the game (Assembly-CSharp.dll): the game's own UI frame over NGUI (Control, Widget,
// UILayer, the screen registry Game.UI) and a helper that builds the stand-in screens' children.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Heluo.Wulin
{
    public enum EInputType
    {
        Select,
        Cancel,
    }

    public static class UIAudioData
    {
        public enum eUIAudio
        {
            btn_click_01,
            btn_click_05 = 5,
        }
    }

    /// <summary>The game's handle on one UI object: its widgets, its text and its listener.</summary>
    public class Control
    {
        private readonly Transform m_Transform;
        private UIEventListener listener;
        public float sliderValue;
        public UIPlaySound.Trigger m_SoundTrigger;
        public UIAudioData.eUIAudio m_Sound;

        public Control(Transform transform)
        {
            m_Transform = transform;
        }

        public static implicit operator Control(Transform transform)
        {
            return (object)transform == null ? null : new Control(transform);
        }

        public GameObject GameObject => m_Transform.gameObject;

        public UILabel UILabel => m_Transform.GetComponent<UILabel>();

        public UISprite UISprite => m_Transform.GetComponent<UISprite>();

        public UIEventListener Listener
        {
            get
            {
                if (listener == null)
                {
                    listener = UIEventListener.Get(GameObject);
                }
                return listener;
            }
        }

        /// <summary>The text of the object's label, or of the first label below it.</summary>
        public string Text
        {
            get { return Label?.text; }
            set
            {
                UILabel label = Label;
                if (label != null)
                {
                    label.text = value;
                }
            }
        }

        private UILabel Label => UILabel ?? StandInUI.FindInChildren<UILabel>(m_Transform);

        public string SpriteName
        {
            get { return UISprite.spriteName; }
            set { UISprite.spriteName = value; }
        }

        public Texture Texture
        {
            get { return m_Transform.GetComponent<UITexture>().mainTexture; }
            set { m_Transform.GetComponent<UITexture>().mainTexture = value; }
        }

        public T GetComponent<T>() => m_Transform.GetComponent<T>();

        public event UIEventListener.VoidDelegate OnClick
        {
            add { Listener.onClick += value; }
            remove { Listener.onClick -= value; }
        }

        public event UIEventListener.BoolDelegate OnHover
        {
            add { Listener.onHover += value; }
            remove { Listener.onHover -= value; }
        }

        public event UIEventListener.BoolDelegate OnKeySelect
        {
            add { Listener.onKeySelect += value; }
            remove { Listener.onKeySelect -= value; }
        }

        public void SetPlaySound(UIPlaySound.Trigger trigger, UIAudioData.eUIAudio audio)
        {
            m_SoundTrigger = trigger;
            m_Sound = audio;
        }
    }

    /// <summary>A part of a screen: InitWidget hands it each object of its tree by name.</summary>
    public class Widget : MonoBehaviour
    {
        public UILayer ParentLayer { get; private set; }

        public GameObject Obj => gameObject;

        public virtual void InitWidget(UILayer layer)
        {
            ParentLayer = layer;
            Assign(transform);
        }

        private void Assign(Transform t)
        {
            AssignControl(t);
            foreach (Transform child in t)
            {
                Assign(child);
            }
        }

        protected virtual void AssignControl(Transform sender)
        {
        }

        /// <summary>Scrolls so that row index of maxCount shows among showAmount rows.</summary>
        protected void SetScrollBar(int index, int showAmount, int maxCount, bool down, Control scrollBar)
        {
            if (maxCount > showAmount && scrollBar != null)
            {
                scrollBar.sliderValue = Mathf.Clamp01((float)index / (maxCount - 1));
            }
        }

        protected void CheckMouseWheel(int count, int showAmount, Control scrollBar, Control scrollView, bool horizontal)
        {
        }

        protected void SetMouseWheel(Control scrollBar)
        {
        }
    }

    /// <summary>A screen; it registers with Game.UI when it wakes.</summary>
    public class UILayer : MonoBehaviour
    {
        public Dictionary<EInputType, UIEventListener> m_InputButtons = new Dictionary<EInputType, UIEventListener>();

        protected void Register()
        {
            Game.UI.Register(this);
        }

        /// <summary>Clones prefab count times under parent, each with its widget T set up.</summary>
        public void CreateUIWidget<T>(string name, GameObject parent, GameObject prefab, List<T> list, int count) where T : Widget
        {
            for (int i = 0; i < count; i++)
            {
                GameObject go = Object.Instantiate(prefab, parent.transform);
                go.name = name + list.Count;
                go.transform.localScale = Vector3.one;
                go.SetActive(true);
                T widget = go.GetComponent<T>();
                if (widget == null)
                {
                    widget = go.AddComponent<T>();
                }
                widget.InitWidget(this);
                list.Add(widget);
            }
        }

        public void SetInputButton(EInputType type, UIEventListener listener)
        {
            m_InputButtons[type] = listener;
        }
    }

    /// <summary>Game.UI: the open screens by type; Get opens one that is not open yet.</summary>
    public class UIManager
    {
        private readonly Dictionary<Type, UILayer> m_Layers = new Dictionary<Type, UILayer>();

        public void Register(UILayer layer)
        {
            m_Layers[layer.GetType()] = layer;
        }

        public T Get<T>() where T : UILayer
        {
            UILayer layer;
            if (!m_Layers.TryGetValue(typeof(T), out layer) || layer == null)
            {
                layer = new GameObject(typeof(T).Name).AddComponent<T>();
                m_Layers[typeof(T)] = layer;
            }
            return (T)layer;
        }
    }

    /// <summary>Builds the children of the stand-in screens.</summary>
    public static class StandInUI
    {
        public static GameObject Child(Transform parent, string name, bool active = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        public static T Add<T>(Transform parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        public static UILabel Label(Transform parent, string name, string text = "")
        {
            UILabel label = Add<UILabel>(parent, name);
            label.text = text;
            return label;
        }

        /// <summary>A sprite with a collider, which NGUI needs to send clicks and hovers.</summary>
        public static UISprite Button(Transform parent, string name)
        {
            UISprite sprite = Add<UISprite>(parent, name);
            sprite.gameObject.AddComponent<BoxCollider>();
            return sprite;
        }

        /// <summary>Depth first, inactive objects too.</summary>
        public static T FindInChildren<T>(Transform root) where T : Component
        {
            foreach (Transform child in root)
            {
                T found = child.GetComponent<T>() ?? FindInChildren<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
