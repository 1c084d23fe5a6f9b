// Stand-in for the game (Assembly-CSharp.dll): the battle screen the battle code reports to. It
// records what it is asked to show, so a host can read it.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A floating text or icon over a unit.</summary>
public partial class EffectOverlay
{
    public static List<EffectOverlay> shown = new List<EffectOverlay>();

    public Vector3 pos;
    public string text;
    public _OverlayType type;
    public float delay;

    public EffectOverlay(Vector3 pos, string text, _OverlayType type, float delay = 0f)
    {
        this.pos = pos;
        this.text = text;
        this.type = type;
        this.delay = delay;
        shown.Add(this);
    }
}

public static partial class LayerManager
{
    public static int GetLayerUnitAIInvisible() => 31;
}

public partial class UINGUIAbilityButtons : MonoBehaviour
{
    public void Hide() => gameObject.SetActive(false);
}

public partial class UINGUIHUD : MonoBehaviour
{
    public bool controlUnitInfoVisible;

    public void HideControlUnitInfo() => controlUnitInfoVisible = false;
}
