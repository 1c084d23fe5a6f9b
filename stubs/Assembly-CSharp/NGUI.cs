// Stand-in for the game (Assembly-CSharp.dll): the NGUI widgets it carries. They hold what is set
// on them (text, sprite, colour, size, tween ends) and draw nothing; the delegates of
// UIEventListener are called by whoever clicks or hovers (the host, a test).
using System.Collections.Generic;
using UnityEngine;

public class UIRect : MonoBehaviour
{
    /// <summary>The nearest UIRect above this one.</summary>
    public UIRect parent
    {
        get
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                UIRect rect = t.GetComponent<UIRect>();
                if (rect != null)
                {
                    return rect;
                }
            }
            return null;
        }
    }
}

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public Pivot pivot = Pivot.Center;
    public int depth;
    public int width = 100;
    public int height = 100;
    public Color color = Color.white;
    public bool autoResizeBoxCollider;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }
}

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight,
    }

    public string text = string.Empty;
    public int fontSize = 24;
    public Overflow overflowMethod = Overflow.ShrinkContent;
}

public class UIAtlas : MonoBehaviour
{
}

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

/// <summary>
/// This stub is an empty component, while NGUI's UIButton also tints its target on hover and press
/// and has onClick.
/// </summary>
public class UIButton : MonoBehaviour
{
}

/// <summary>Lays out its active children in cells, maxPerLine to a line (0: one line).</summary>
public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    /// <summary>
    /// Unlike NGUI's UIGrid, this stub has no sorting, pivot or onReposition callback.
    /// </summary>
    public void Reposition()
    {
        int i = 0;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            int along = maxPerLine > 0 ? i % maxPerLine : i;
            int across = maxPerLine > 0 ? i / maxPerLine : 0;
            child.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(along * cellWidth, -across * cellHeight, 0f)
                : new Vector3(across * cellWidth, -along * cellHeight, 0f);
            i++;
        }
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public delegate void BoolDelegate(GameObject go, bool state);

    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    public object parameter;
    public VoidDelegate onClick;
    public BoolDelegate onHover;
    public BoolDelegate onKeySelect;
    public VectorDelegate onDrag;

    /// <summary>The object's listener, added when it has none.</summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UIEventListener>();
        }
        return listener;
    }
}

public class UIPlaySound : MonoBehaviour
{
    public enum Trigger
    {
        onClick,
        onMouseOver,
        onMouseOut,
    }
}

/// <summary>Moves tweenFactor from 0 to 1 over duration (after delay) while enabled.</summary>
public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public float delay;
    public float tweenFactor;
    private float m_Elapsed;

    public void ResetToBeginning()
    {
        m_Elapsed = 0f;
        tweenFactor = 0f;
        Apply(0f);
    }

    public void PlayForward()
    {
        enabled = true;
    }

    /// <summary>
    /// This stub uses the scaled Time.deltaTime, runs linearly and plays once, while NGUI's
    /// UITweener ignores time scale by default and has loop, ping-pong and onFinished.
    /// </summary>
    private void Update()
    {
        m_Elapsed += Time.deltaTime;
        float t = duration > 0f ? (m_Elapsed - delay) / duration : 1f;
        tweenFactor = Mathf.Clamp01(t);
        Apply(tweenFactor);
        if (tweenFactor >= 1f)
        {
            enabled = false;
        }
    }

    protected abstract void Apply(float factor);
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Apply(float factor)
    {
        transform.localPosition = from + (to - from) * factor;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void Apply(float factor)
    {
        // Only a UIWidget fades in this stub, while NGUI's TweenAlpha also fades a UIPanel.
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.alpha = from + (to - from) * factor;
        }
    }
}

/// <summary>A scrolling list of text lines shown in textLabel.</summary>
public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    public float scrollValue;

    public void OnDrag(Vector2 delta)
    {
        // This stub adds the raw delta with no clamp, while NGUI's UITextList scales it by line
        // height and keeps scrollValue within 0 to 1.
        scrollValue += delta.y;
    }
}
