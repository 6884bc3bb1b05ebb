// Stand-in for the PixelCrushers Dialogue System QuestLog and PersistentDataManager: quest states live in the Lua
// Item table ("State" field); save data is Lua code that restores the Variable and Item tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    [Flags]
    public enum QuestState
    {
        Unassigned = 1,
        Active = 2,
        Success = 4,
        Failure = 8,
        Abandoned = 16,
        Grantable = 32,
        ReturnToNPC = 64,
    }

    public static class QuestLog
    {
        private static readonly string[] stateNames = { "unassigned", "active", "success", "failure", "abandoned", "grantable", "returnToNPC" };

        private static string StateToString(QuestState state)
        {
            for (int i = 0; i < stateNames.Length; i++)
                if (state == (QuestState)(1 << i)) return stateNames[i];
            return stateNames[0];
        }

        private static QuestState StringToState(string s)
        {
            for (int i = 0; i < stateNames.Length; i++)
                if (string.Equals(s, stateNames[i], StringComparison.OrdinalIgnoreCase)) return (QuestState)(1 << i);
            return QuestState.Unassigned;
        }

        public static QuestState GetQuestState(string questName)
        {
            return StringToState(DialogueLua.GetTableField(DialogueLua.ItemTable, questName, "State").asString);
        }

        /// <summary>Sets the state and sends OnQuestStateChange(questName) to the Dialogue Manager object.</summary>
        public static void SetQuestState(string questName, QuestState state)
        {
            DialogueLua.SetTableField(DialogueLua.ItemTable, questName, "State", StateToString(state));
            if (DialogueManager.hasInstance)
                DialogueManager.instance.gameObject.SendMessage("OnQuestStateChange", questName, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Registers the quest functions that dialogue scripts call: SetQuestState(questName, state) and CurrentQuestState(questName).</summary>
        internal static void RegisterQuestLogFunctions()
        {
            Lua.RegisterFunction("SetQuestState", null, SymbolExtensions.GetMethodInfo(() => SetQuestState(string.Empty, string.Empty)));
            Lua.RegisterFunction("CurrentQuestState", null, SymbolExtensions.GetMethodInfo(() => CurrentQuestState(string.Empty)));
        }

        private static void SetQuestState(string questName, string state) => SetQuestState(questName, StringToState(state));

        private static string CurrentQuestState(string questName) => StateToString(GetQuestState(questName));

        /// <summary>Names of the quests (items that are not "Is Item") whose state is in flags, sorted by name.</summary>
        public static string[] GetAllQuests(QuestState flags)
        {
            var names = new List<string>();
            foreach (var pair in DialogueLua.ItemTable.Pairs)
            {
                if (pair.Value.Type != DataType.Table) continue;
                var row = pair.Value.Table;
                if (row.Get("Is_Item").CastToBool()) continue;
                if ((StringToState(row.Get("State").CastToString()) & flags) == 0) continue;
                var name = row.Get("Name");
                names.Add(name.IsNil() ? pair.Key.CastToString() : name.CastToString());
            }
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }
    }

    /// <summary>Save data: Lua assignments for every Variable and every Item (quest) field.</summary>
    public static class PersistentDataManager
    {
        /// <summary>
        /// Only the Variable and Item tables are written here, while the Dialogue System's own save
        /// data also records the Actor table by default.
        /// </summary>
        public static string GetSaveData()
        {
            var sb = new StringBuilder();
            foreach (var pair in DialogueLua.VariableTable.Pairs)
                sb.Append("Variable[").Append(Literal(pair.Key)).Append("]=").Append(Literal(pair.Value)).Append("; ");
            foreach (var pair in DialogueLua.ItemTable.Pairs)
            {
                if (pair.Value.Type != DataType.Table) continue;
                sb.Append("Item[").Append(Literal(pair.Key)).Append("]={");
                foreach (var field in pair.Value.Table.Pairs)
                    sb.Append('[').Append(Literal(field.Key)).Append("]=").Append(Literal(field.Value)).Append(", ");
                sb.Append("}; ");
            }
            return sb.ToString();
        }

        /// <summary>Resets the Lua tables to the database (per options), then runs the save data.</summary>
        public static void ApplySaveData(string saveData, DatabaseResetOptions databaseResetOptions = DatabaseResetOptions.RevertToDefault)
        {
            if (DialogueManager.hasInstance) DialogueManager.instance.ResetDatabase(databaseResetOptions);
            if (!string.IsNullOrEmpty(saveData)) Lua.Run(saveData);
        }

        private static string Literal(DynValue value)
        {
            switch (value.Type)
            {
                case DataType.Boolean: return value.Boolean ? "true" : "false";
                case DataType.Number: return value.Number.ToString("R", CultureInfo.InvariantCulture);
                case DataType.String:
                    return "\"" + value.String.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\"";
                default: return "nil";
            }
        }
    }
}
