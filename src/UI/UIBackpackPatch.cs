/*
 * Harmony postfix on the backpack UI's Start that adds one more party-member entry by cloning the
 * first element of the private m_MemberList and placing it under the same parent. The parent is
 * then shrunk to 80 percent, its UIGrid re-laid out, and the clone's transform passed to the
 * private Traversal method.
 */
using HarmonyLib;
using Heluo.Wulin.UI;
using UnityEngine;
using Heluo.Wulin;
namespace Z_XiakePre_Pllugin.UI
{
    class UIBackpackPatch
    {
        [HarmonyPatch(typeof(UIBackpack), "Start")]
        class UIBackpackPatch_Start_Patch
        {
            static void Postfix(UIBackpack __instance)
            {
                Traverse traverse = Traverse.Create(__instance);
                var egoObj = traverse.Field("m_MemberList").GetValue<System.Collections.Generic.List<Control>>()[0].GameObject;
                GameObject memberObj = Object.Instantiate(egoObj) as GameObject;
                Transform t = memberObj.transform;
                memberObj.name = "Member";
                // Sharing the original's parent puts the clone inside the same UIGrid that
                // Reposition arranges.
                t.parent = egoObj.transform.parent;
                t.localPosition = new Vector3(0, -918, 0);
                Transform pParent = t.parent;
                pParent.transform.localScale = new Vector3(0.80f, 0.80f, 0.80f);
                pParent.transform.GetComponent<UIGrid>().Reposition();
                traverse.Method("Traversal", t).GetValue();
            }
        }
    }
}
