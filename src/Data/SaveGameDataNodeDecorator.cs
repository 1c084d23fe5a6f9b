using HarmonyLib;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using Z_XiakePre_Pllugin.Data;
using Z_XiakePre_Pllugin.Roguelike;

namespace Z_XiakePre_Pllugin
{
    /// <summary>
    /// The plug-in's part of a save, kept in a file beside the game's save: the roguelike nodes and
    /// the counter-attack choices.
    /// </summary>
    public class SaveGameDataNodeDecorator
    {
        public List<RoguelikeManager.NodeData> nodeDatas = new List<RoguelikeManager.NodeData>();
        public int LastSelectedNodeGUID;
        public int GUIDCreator;
        public List<CharacterDataPatch> CharacterDataPatches = new List<CharacterDataPatch>();

        public static string GetPath(string savePath) => savePath + ".plugin.json";

        [HarmonyPatch(typeof(Heluo.Wulin.SaveManager), nameof(Heluo.Wulin.SaveManager.SaveGame))]
        class SaveManager_SaveGame_Patch
        {
            static void Postfix(string path)
            {
                var decorator = new SaveGameDataNodeDecorator();
                RoguelikeManager.Instance.Save(decorator);
                CharacterDataPatch.Save(decorator);
                File.WriteAllText(GetPath(path), JsonConvert.SerializeObject(decorator));
            }
        }

        [HarmonyPatch(typeof(Heluo.Wulin.SaveManager), nameof(Heluo.Wulin.SaveManager.LoadGame))]
        class SaveManager_LoadGame_Patch
        {
            static void Postfix(string path)
            {
                string file = GetPath(path);
                OnAfterLoad(File.Exists(file) ? JsonConvert.DeserializeObject<SaveGameDataNodeDecorator>(File.ReadAllText(file)) : new SaveGameDataNodeDecorator());
            }
        }

        /// <summary>
        /// Hands a loaded save's part to the plug-in's state; an empty one, as a new game gets, clears it.
        /// </summary>
        public static void OnAfterLoad(SaveGameDataNodeDecorator decorator)
        {
            RoguelikeManager.Instance.OnAfterLoad(decorator);
            CharacterDataPatch.OnAfterLoad(decorator);
        }
    }
}
