using FileHelpers;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Z_XiakePre_Pllugin.Config;

namespace Z_XiaPre_Plugin
{
    /// <summary>
    /// One row of a plug-in table: tab-separated, a header line first, lines starting with # skipped.
    /// </summary>
    [DelimitedRecord("\t")]
    public class Item
    {
        [FieldOrder(0)]
        public int Id;
    }

    /// <summary>
    /// A comma list such as "1,2,3"; an empty column gives null, as the readers of these lists expect.
    /// </summary>
    public class IntArrayConverter : ConverterBase
    {
        protected override bool CustomNullHandling => true;

        public override object StringToField(string from)
        {
            return string.IsNullOrWhiteSpace(from) ? null : from.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(int.Parse).ToList();
        }
    }

    /// <summary>
    /// A JSON array of T; an empty column gives an empty list.
    /// </summary>
    public class JsonConverterList<T> : ConverterBase
    {
        protected override bool CustomNullHandling => true;

        public override object StringToField(string from)
        {
            return string.IsNullOrWhiteSpace(from) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(from);
        }
    }

    /// <summary>
    /// The plug-in's own tables, each read from Tables/&lt;class name&gt;.txt beside the DLL.
    /// </summary>
    public class DataManager
    {
        public static DataManager Instance { get; } = new DataManager();

        private readonly Dictionary<Type, IDictionary> m_Tables = new Dictionary<Type, IDictionary>();

        internal Dictionary<int, DLC_CharacterDataExtension> CharacterDataExtensionDic => Table<DLC_CharacterDataExtension>();

        public static string TablePath => Path.Combine(Path.GetDirectoryName(typeof(DataManager).Assembly.Location), "Tables");

        /// <summary>
        /// Reads every Item class of the plug-in that has a file; returns how many tables were read.
        /// </summary>
        public static int Load()
        {
            Instance.m_Tables.Clear();
            foreach (Type type in typeof(DataManager).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Item))))
            {
                string file = Path.Combine(TablePath, type.Name + ".txt");
                if (!File.Exists(file))
                {
                    continue;
                }
                var table = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(int), type));
                var engine = new FileHelperEngine(type);
                engine.Options.IgnoreFirstLines = 1;
                engine.Options.IgnoreEmptyLines = true;
                engine.Options.IgnoreCommentedLines.CommentMarker = "#";
                foreach (Item row in engine.ReadFile(file))
                {
                    table[row.Id] = row;
                }
                Instance.m_Tables[type] = table;
            }
            return Instance.m_Tables.Count;
        }

        private Dictionary<int, T> Table<T>() where T : Item
        {
            if (!m_Tables.TryGetValue(typeof(T), out IDictionary table))
            {
                m_Tables[typeof(T)] = table = new Dictionary<int, T>();
            }
            return (Dictionary<int, T>)table;
        }

        /// <summary>
        /// The row with that id, or null.
        /// </summary>
        public static T Get<T>(int id) where T : Item
        {
            return Instance.Table<T>().TryGetValue(id, out T row) ? row : null;
        }

        public static List<T> GetAll<T>() where T : Item
        {
            return Instance.Table<T>().Values.ToList();
        }

        public static List<T> FindAll<T>(Predicate<T> match) where T : Item
        {
            return Instance.Table<T>().Values.Where(x => match(x)).ToList();
        }
    }
}
