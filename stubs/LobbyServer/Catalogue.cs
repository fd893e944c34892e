// Stand-in for the lobby's catalogue database: the item, card and map tables read from one plain
// data file (catalogue.json), each table an object of rows keyed by id.
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Common;

namespace LobbyServer
{
    public class Catalogue
    {
        public readonly ItemTables items = new ItemTables();
        public readonly CardTables cards = new CardTables();
        public readonly MapTables maps = new MapTables();

        static readonly JsonSerializerOptions rowOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() },
        };

        public static Catalogue Load(string path)
        {
            var catalogue = new Catalogue();
            using (var document = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }))
            {
                foreach (var set in document.RootElement.EnumerateObject())
                {
                    switch (set.Name)
                    {
                        case "items": Read(catalogue.items, set.Value); break;
                        case "cards": Read(catalogue.cards, set.Value); break;
                        case "maps": Read(catalogue.maps, set.Value); break;
                        default: throw new InvalidDataException("Unknown table set " + set.Name + " in " + path);
                    }
                }
            }
            return catalogue;
        }

        /// <summary>Adds every row of the set's tables named in the element: {"table": {"id": {field: value}}}.</summary>
        static void Read<T>(ES.TableSet<T> tableSet, JsonElement element) where T : ES.TableSet<T>, new()
        {
            foreach (var table in element.EnumerateObject())
            {
                FieldInfo field = Array.Find(ES.TableSet<T>.TableFields, f => f.Name == table.Name);
                if (field == null)
                {
                    throw new InvalidDataException("Unknown table " + typeof(T).Name + "." + table.Name);
                }
                Type row = field.FieldType.GetGenericArguments()[0];
                MethodInfo add = field.FieldType.GetMethod("Add", new[] { typeof(ulong), row });
                object target = field.GetValue(tableSet);
                foreach (var entry in table.Value.EnumerateObject())
                {
                    add.Invoke(target, new[] { ulong.Parse(entry.Name), entry.Value.Deserialize(row, rowOptions) });
                }
            }
        }
    }
}
