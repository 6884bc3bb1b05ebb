// Stand-in for the PixelCrushers Dialogue System database model (DialogueDatabase, Asset, Actor, Item, Variable,
// Conversation, DialogueEntry, Link, Field) and a loader for the game's plain JSON data file (Data/dialogue.json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public enum FieldType { Text, Number, Boolean, Files, Localization, Actor, Item, Location, Files2 }

    public enum EntrytagFormat { ActorName_ConversationID_EntryID, ConversationTitle_EntryID, VoiceOverFile }

    public enum DatabaseResetOptions { RevertToDefault, KeepAllLoaded }

    [Serializable]
    public class Field
    {
        public string title;
        public string value;
        public FieldType type;

        public Field(string title, string value, FieldType type)
        {
            this.title = title;
            this.value = value;
            this.type = type;
        }

        /// <summary>The value as the Lua type its field type names.</summary>
        internal object TypedValue
        {
            get
            {
                if (type == FieldType.Boolean) return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
                if (type == FieldType.Number)
                    return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0d;
                return value ?? string.Empty;
            }
        }

        internal static Field Lookup(List<Field> fields, string title)
        {
            return fields?.Find(f => string.Equals(f.title, title));
        }

        internal static bool FieldExists(List<Field> fields, string title) => Lookup(fields, title) != null;

        public static string LookupValue(List<Field> fields, string title) => Lookup(fields, title)?.value;

        internal static bool LookupBool(List<Field> fields, string title) =>
            string.Equals(LookupValue(fields, title), "true", StringComparison.OrdinalIgnoreCase);

        internal static int LookupInt(List<Field> fields, string title) =>
            int.TryParse(LookupValue(fields, title), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;

        internal static void SetValue(List<Field> fields, string title, string value, FieldType type = FieldType.Text)
        {
            var field = Lookup(fields, title);
            if (field == null) fields.Add(new Field(title, value, type));
            else field.value = value;
        }
    }

    /// <summary>Anything in the database: an id and a list of fields.</summary>
    [Serializable]
    public class Asset
    {
        public int id;
        public List<Field> fields = new List<Field>();

        public string Name
        {
            get => LookupValue("Name");
        }

        public bool FieldExists(string title) => Field.FieldExists(fields, title);
        public bool IsFieldAssigned(string title) => !string.IsNullOrEmpty(LookupValue(title));
        public string LookupValue(string title) => Field.LookupValue(fields, title);
        public bool LookupBool(string title) => Field.LookupBool(fields, title);
        internal int LookupInt(string title) => Field.LookupInt(fields, title);
    }

    [Serializable]
    public class Actor : Asset
    {
        internal bool IsPlayer => LookupBool("IsPlayer");
    }

    /// <summary>An item, or a quest when "Is Item" is false.</summary>
    [Serializable]
    public class Item : Asset
    {
        public bool IsItem => LookupBool("Is Item");
    }

    [Serializable]
    public class Variable : Asset
    {
        internal object InitialValue => Field.Lookup(fields, "Initial Value")?.TypedValue;
    }

    [Serializable]
    public class Link
    {
        /// <summary>
        /// The Dialogue System's Link also carries a priority and a connector flag, and its model
        /// offers only the highest-priority linked entries whose conditions hold; no priority is
        /// kept here, so GetState treats all links alike.
        /// </summary>
        public int destinationConversationID;
        public int destinationDialogueID;
    }

    [Serializable]
    public class DialogueEntry
    {
        public int id;
        public int conversationID;
        public List<Field> fields = new List<Field>();
        public List<Link> outgoingLinks = new List<Link>();
        public string conditionsString = string.Empty;
        public string userScript = string.Empty;

        public string Title => Field.LookupValue(fields, "Title");
        public int ActorID => Field.LookupInt(fields, "Actor");
        public int ConversantID => Field.LookupInt(fields, "Conversant");
        public string DialogueText => Field.LookupValue(fields, "Dialogue Text") ?? string.Empty;
        public string MenuText => Field.LookupValue(fields, "Menu Text") ?? string.Empty;
        public string Sequence => Field.LookupValue(fields, "Sequence") ?? string.Empty;
        public bool isRoot => id == 0;

        /// <summary>The dialogue text in the current language (a field named by the language code), else the default text.</summary>
        public string subtitleText
        {
            get
            {
                if (!Localization.isDefaultLanguage)
                {
                    var localized = Field.LookupValue(fields, Localization.language);
                    if (!string.IsNullOrEmpty(localized)) return localized;
                }
                return DialogueText;
            }
        }

        internal string responseButtonText
        {
            get
            {
                if (!Localization.isDefaultLanguage)
                {
                    var localized = Field.LookupValue(fields, "Menu Text " + Localization.language);
                    if (!string.IsNullOrEmpty(localized)) return localized;
                }
                return string.IsNullOrEmpty(MenuText) ? subtitleText : MenuText;
            }
        }
    }

    [Serializable]
    public class Conversation : Asset
    {
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

        public string Title => LookupValue("Title");
        internal int ActorID => LookupInt("Actor");
        internal int ConversantID => LookupInt("Conversant");

        public DialogueEntry GetDialogueEntry(int dialogueEntryID) => dialogueEntries.Find(e => e.id == dialogueEntryID);

        public DialogueEntry GetDialogueEntry(string title) => dialogueEntries.Find(e => e.Title == title);

        public DialogueEntry GetFirstDialogueEntry() => GetDialogueEntry(0) ?? (dialogueEntries.Count > 0 ? dialogueEntries[0] : null);
    }

    /// <summary>Holds the conversations, actors, items/quests and variables of the game.</summary>
    public class DialogueDatabase : ScriptableObject
    {
        public List<Actor> actors = new List<Actor>();
        public List<Item> items = new List<Item>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();

        public Conversation GetConversation(string conversationTitle) => conversations.Find(c => c.Title == conversationTitle);
        public Conversation GetConversation(int conversationID) => conversations.Find(c => c.id == conversationID);
        public Actor GetActor(int id) => actors.Find(a => a.id == id);
        public Actor GetActor(string actorName) => actors.Find(a => a.Name == actorName);
        public Item GetItem(string itemName) => items.Find(i => i.Name == itemName);
        internal Variable GetVariable(string variableName) => variables.Find(v => v.Name == variableName);

        internal DialogueEntry GetDialogueEntry(Link link) => GetConversation(link.destinationConversationID)?.GetDialogueEntry(link.destinationDialogueID);

        /// <summary>A unique tag for an entry, as used to name voice-over files.</summary>
        public string GetEntrytag(Conversation conversation, DialogueEntry entry, EntrytagFormat format)
        {
            if (conversation == null || entry == null) return string.Empty;
            var actorName = GetActor(entry.ActorID)?.Name ?? "unknown";
            string tag;
            switch (format)
            {
                case EntrytagFormat.ConversationTitle_EntryID:
                    tag = conversation.Title + "_" + entry.id;
                    break;
                case EntrytagFormat.VoiceOverFile:
                    tag = Field.LookupValue(entry.fields, "VoiceOverFile");
                    if (string.IsNullOrEmpty(tag)) tag = actorName + "_" + conversation.id + "_" + entry.id;
                    break;
                default:
                    tag = actorName + "_" + conversation.id + "_" + entry.id;
                    break;
            }
            return tag.Replace(' ', '_').Replace('/', '_').Replace('\\', '_').Replace(':', '_');
        }

        /// <summary>Adds another database's assets (those whose id is not taken yet).</summary>
        internal void Add(DialogueDatabase other)
        {
            if (other == null || other == this) return;
            foreach (var a in other.actors) if (GetActor(a.id) == null) actors.Add(a);
            foreach (var i in other.items) if (!items.Exists(x => x.id == i.id)) items.Add(i);
            foreach (var v in other.variables) if (!variables.Exists(x => x.id == v.id)) variables.Add(v);
            foreach (var c in other.conversations) if (GetConversation(c.id) == null) conversations.Add(c);
        }

        internal static string DataFilePath => Path.Combine(AppContext.BaseDirectory, "Data", "dialogue.json");

        /// <summary>Reads the shipped data file (a plain JSON form of the database).</summary>
        internal static DialogueDatabase LoadFromFile(string path)
        {
            var db = CreateInstance<DialogueDatabase>();
            if (!File.Exists(path))
            {
                Debug.LogError("Dialogue System: dialogue data file not found: " + path);
                return db;
            }
            using (var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                var root = doc.RootElement;
                foreach (var a in Array(root, "actors"))
                {
                    var actor = new Actor { id = Int(a, "id") };
                    actor.fields.Add(new Field("Name", Str(a, "name"), FieldType.Text));
                    actor.fields.Add(new Field("IsPlayer", Bool(a, "isPlayer") ? "True" : "False", FieldType.Boolean));
                    ReadExtraFields(a, actor.fields);
                    db.actors.Add(actor);
                }
                foreach (var i in Array(root, "items"))
                {
                    var item = new Item { id = Int(i, "id") };
                    item.fields.Add(new Field("Name", Str(i, "name"), FieldType.Text));
                    item.fields.Add(new Field("Is Item", Bool(i, "isItem") ? "True" : "False", FieldType.Boolean));
                    if (!Bool(i, "isItem")) item.fields.Add(new Field("State", Str(i, "state") ?? "unassigned", FieldType.Text));
                    ReadExtraFields(i, item.fields);
                    db.items.Add(item);
                }
                int variableID = 1;
                foreach (var v in Array(root, "variables"))
                {
                    var variable = new Variable { id = variableID++ };
                    variable.fields.Add(new Field("Name", Str(v, "name"), FieldType.Text));
                    var value = v.GetProperty("value");
                    var type = value.ValueKind == JsonValueKind.Number ? FieldType.Number
                        : (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False) ? FieldType.Boolean : FieldType.Text;
                    variable.fields.Add(new Field("Initial Value", AsText(value), type));
                    db.variables.Add(variable);
                }
                foreach (var c in Array(root, "conversations"))
                {
                    var conversation = new Conversation { id = Int(c, "id") };
                    conversation.fields.Add(new Field("Title", Str(c, "title"), FieldType.Text));
                    conversation.fields.Add(new Field("Actor", Int(c, "actor").ToString(), FieldType.Actor));
                    conversation.fields.Add(new Field("Conversant", Int(c, "conversant").ToString(), FieldType.Actor));
                    ReadExtraFields(c, conversation.fields);
                    foreach (var e in Array(c, "entries"))
                    {
                        var entry = new DialogueEntry
                        {
                            id = Int(e, "id"),
                            conversationID = conversation.id,
                            conditionsString = Str(e, "conditions") ?? string.Empty,
                            userScript = Str(e, "script") ?? string.Empty,
                        };
                        entry.fields.Add(new Field("Actor", (e.TryGetProperty("actor", out _) ? Int(e, "actor") : conversation.ActorID).ToString(), FieldType.Actor));
                        entry.fields.Add(new Field("Conversant", (e.TryGetProperty("conversant", out _) ? Int(e, "conversant") : conversation.ConversantID).ToString(), FieldType.Actor));
                        entry.fields.Add(new Field("Dialogue Text", Str(e, "text") ?? string.Empty, FieldType.Text));
                        entry.fields.Add(new Field("Menu Text", Str(e, "menuText") ?? string.Empty, FieldType.Text));
                        entry.fields.Add(new Field("Sequence", Str(e, "sequence") ?? string.Empty, FieldType.Text));
                        ReadExtraFields(e, entry.fields);
                        foreach (var l in Array(e, "links"))
                        {
                            var link = new Link();
                            if (l.ValueKind == JsonValueKind.Number)
                            {
                                link.destinationConversationID = conversation.id;
                                link.destinationDialogueID = l.GetInt32();
                            }
                            else
                            {
                                link.destinationConversationID = l.TryGetProperty("conversation", out _) ? Int(l, "conversation") : conversation.id;
                                link.destinationDialogueID = Int(l, "entry");
                            }
                            entry.outgoingLinks.Add(link);
                        }
                        conversation.dialogueEntries.Add(entry);
                    }
                    db.conversations.Add(conversation);
                }
            }
            return db;
        }

        private static IEnumerable<JsonElement> Array(JsonElement e, string name) =>
            e.TryGetProperty(name, out var a) && a.ValueKind == JsonValueKind.Array ? a.EnumerateArray() : (IEnumerable<JsonElement>)new JsonElement[0];

        private static string Str(JsonElement e, string name) => e.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null ? AsText(v) : null;
        private static int Int(JsonElement e, string name) => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;
        private static bool Bool(JsonElement e, string name) => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;

        private static string AsText(JsonElement v)
        {
            switch (v.ValueKind)
            {
                case JsonValueKind.String: return v.GetString();
                case JsonValueKind.True: return "True";
                case JsonValueKind.False: return "False";
                default: return v.GetRawText();
            }
        }

        /// <summary>"fields": { "Title": value, ... } adds further fields (numbers and booleans keep their type);
        /// "localized": { "fr": text, "Menu Text fr": text } adds localized texts.</summary>
        private static void ReadExtraFields(JsonElement e, List<Field> fields)
        {
            if (!e.TryGetProperty("fields", out var extra) || extra.ValueKind != JsonValueKind.Object) return;
            foreach (var p in extra.EnumerateObject())
            {
                var type = p.Value.ValueKind == JsonValueKind.Number ? FieldType.Number
                    : (p.Value.ValueKind == JsonValueKind.True || p.Value.ValueKind == JsonValueKind.False) ? FieldType.Boolean : FieldType.Text;
                Field.SetValue(fields, p.Name, AsText(p.Value), type);
            }
            if (!e.TryGetProperty("localized", out var localized) || localized.ValueKind != JsonValueKind.Object) return;
            foreach (var p in localized.EnumerateObject())
                Field.SetValue(fields, p.Name, AsText(p.Value), FieldType.Localization);
        }
    }

    /// <summary>Keeps the default database the project assigns.</summary>
    public class DatabaseManager
    {
        /// <summary>
        /// Only the default database is kept here; the Dialogue System's DatabaseManager also holds
        /// the merged master database and adds, removes and resets loaded databases.
        /// </summary>
        public DialogueDatabase defaultDatabase;
    }
}
