/*
 * Wraps Unity IMGUI layout calls into labelled fields, so these must be called during an OnGUI
 * pass; each editing helper returns the new value for the caller to store.
 */
using UnityEngine;

namespace Z_XiakePre_Pllugin.GM
{
    public static class GUIHelper
    {
        private static GUILayoutOption defaultLabelWidth = GUILayout.Width(60f);

        public static void LabelField(string name, string text, params GUILayoutOption[] options)
        {
            // Only LabelField puts its label and text in one horizontal row. The other helpers lay
            // out in whatever group the caller opened.
            GUILayout.BeginHorizontal();
            GUILayout.Label(name);
            GUILayout.Label(text, options);
            GUILayout.EndHorizontal();
        }

        public static string TextField(string name, string text, params GUILayoutOption[] options)
        {
            GUILayout.Label(name);
            return GUILayout.TextField(text, options);
        }

        public static int IntField(string name, int value, params GUILayoutOption[] options)
        {
            GUILayout.Label(name);
            // TryParse sets value to 0 when the text doesn't parse, so clearing the box or typing
            // letters returns 0.
            int.TryParse(GUILayout.TextField(value.ToString(), options), out value);
            return value;
        }

        public static float FloatField(string name, float value, params GUILayoutOption[] options)
        {
            GUILayout.Label(name);
            // As in IntField, text that doesn't parse returns 0.
            float.TryParse(GUILayout.TextField(value.ToString(), options), out value);
            return value;
        }
    }
}
