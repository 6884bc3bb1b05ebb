// Stand-in for the PixelCrushers Dialogue System Lua layer (Lua, DialogueLua, SymbolExtensions, Lua observers):
// one MoonSharp script holds the Variable, Actor, Item (= Quest) tables and the quest functions; registered C# methods are callable from it.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class Lua
    {
        /// <summary>The value a Lua chunk returned.</summary>
        public struct Result
        {
            private readonly DynValue value;

            public Result(DynValue value) { this.value = value; }

            internal bool hasReturnValue => value != null && !value.IsNil();
            public bool isString => value != null && value.Type == DataType.String;
            public bool isNumber => value != null && value.Type == DataType.Number;
            internal bool isBool => value != null && value.Type == DataType.Boolean;

            public string asString
            {
                get
                {
                    if (value == null) return string.Empty;
                    if (value.IsNil()) return "nil";
                    if (isBool) return value.Boolean ? "true" : "false";
                    return value.CastToString() ?? value.ToPrintString();
                }
            }

            public bool asBool
            {
                get
                {
                    if (isBool) return value.Boolean;
                    if (isNumber) return value.Number != 0;
                    if (isString) return string.Equals(value.String, "true", StringComparison.OrdinalIgnoreCase);
                    return false;
                }
            }

            public float asFloat => (float)AsDouble();
            public int asInt => (int)AsDouble();

            public string AsString => asString;
            public bool AsBool => asBool;
            public float AsFloat => asFloat;
            public int AsInt => asInt;

            private double AsDouble()
            {
                if (isNumber) return value.Number;
                if (isBool) return value.Boolean ? 1 : 0;
                if (isString && double.TryParse(value.String, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d)) return d;
                return 0;
            }

            public override string ToString() => asString;
        }

        internal static readonly Result noResult = new Result(null);

        private static Script script;

        /// <summary>The MoonSharp script that holds every table and registered function.</summary>
        internal static Script Environment
        {
            get
            {
                if (script == null)
                {
                    // MoonSharp sees UnityEngine types in this process, tries its Unity resource loader and
                    // prints the failure; the loader is never used here (no require/dofile), so its output is muted.
                    var console = Console.Out;
                    Console.SetOut(System.IO.TextWriter.Null);
                    try { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Script).TypeHandle); }
                    finally { Console.SetOut(console); }
                    script = new Script(CoreModules.Preset_SoftSandbox);
                    script.Globals["Variable"] = new Table(script);
                    script.Globals["Actor"] = new Table(script);
                    var items = new Table(script);
                    script.Globals["Item"] = items;
                    script.Globals["Quest"] = items;
                    QuestLog.RegisterQuestLogFunctions();
                }
                return script;
            }
        }

        public static Result Run(string luaCode, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrEmpty(luaCode)) return noResult;
            try
            {
                if (debug) Debug.Log("Dialogue System: Lua(" + luaCode + ")");
                return new Result(Environment.DoString(luaCode));
            }
            catch (Exception e)
            {
                if (allowExceptions) throw;
                Debug.LogError("Dialogue System: Lua code '" + luaCode + "' threw exception '" + e.Message + "'");
                return noResult;
            }
        }

        /// <summary>An empty condition is true; otherwise the condition must evaluate to true.</summary>
        public static bool IsTrue(string luaCondition, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrEmpty(luaCondition) || luaCondition.Trim().Length == 0) return true;
            return Run("return " + luaCondition, debug, allowExceptions).asBool;
        }

        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            if (string.IsNullOrEmpty(functionName) || method == null) return;
            Environment.Globals[functionName] = DynValue.NewCallback((ctx, args) => Invoke(target, method, args), functionName);
        }

        public static void UnregisterFunction(string functionName)
        {
            if (string.IsNullOrEmpty(functionName) || script == null) return;
            script.Globals.Remove(functionName);
        }

        private static DynValue Invoke(object target, MethodInfo method, CallbackArguments args)
        {
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var arg = i < args.Count ? args[i] : DynValue.Nil;
                values[i] = arg.IsNil()
                    ? (parameters[i].HasDefaultValue ? parameters[i].DefaultValue : DefaultOf(parameters[i].ParameterType))
                    : Convert(arg, parameters[i].ParameterType);
            }
            var result = method.Invoke(method.IsStatic ? null : target, values);
            return method.ReturnType == typeof(void) ? DynValue.Nil : ToDynValue(result);
        }

        private static object Convert(DynValue arg, Type type)
        {
            if (type == typeof(string)) return arg.Type == DataType.Boolean ? (arg.Boolean ? "true" : "false") : arg.CastToString();
            if (type == typeof(bool)) return arg.Type == DataType.Number ? arg.Number != 0 : arg.CastToBool();
            if (type == typeof(object)) return arg.ToObject();
            if (type.IsEnum) return Enum.ToObject(type, (int)(arg.CastToNumber() ?? 0));
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(arg.CastToNumber() ?? 0, type, System.Globalization.CultureInfo.InvariantCulture);
            return arg.ToObject(type);
        }

        private static object DefaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        internal static DynValue ToDynValue(object value)
        {
            switch (value)
            {
                case null: return DynValue.Nil;
                case bool b: return DynValue.NewBoolean(b);
                case string s: return DynValue.NewString(s);
                case Enum e: return DynValue.NewNumber(System.Convert.ToDouble(e));
                case IConvertible c when !(value is char): return DynValue.NewNumber(c.ToDouble(System.Globalization.CultureInfo.InvariantCulture));
                default: return DynValue.NewString(value.ToString());
            }
        }
    }

    /// <summary>Reads and writes the dialogue tables in the Lua environment.</summary>
    public static class DialogueLua
    {
        public static Lua.Result GetVariable(string variable)
        {
            return new Lua.Result(VariableTable.Get(variable));
        }

        public static void SetVariable(string variable, object value)
        {
            VariableTable.Set(variable, Lua.ToDynValue(value));
        }

        public static bool DoesVariableExist(string variable)
        {
            return !VariableTable.Get(variable).IsNil();
        }

        /// <summary>Actor and Item keys use the name with spaces and hyphens replaced by underscores.</summary>
        internal static string StringToTableIndex(string s)
        {
            return string.IsNullOrEmpty(s) ? string.Empty : s.Replace(' ', '_').Replace('-', '_');
        }

        internal static Table VariableTable => Lua.Environment.Globals.Get("Variable").Table;
        internal static Table ItemTable => Lua.Environment.Globals.Get("Item").Table;
        internal static Table ActorTable => Lua.Environment.Globals.Get("Actor").Table;

        internal static Lua.Result GetTableField(Table table, string element, string field)
        {
            var row = table.Get(StringToTableIndex(element));
            return row.Type == DataType.Table ? new Lua.Result(row.Table.Get(StringToTableIndex(field))) : Lua.noResult;
        }

        internal static void SetTableField(Table table, string element, string field, object value)
        {
            var key = StringToTableIndex(element);
            var row = table.Get(key);
            if (row.Type != DataType.Table)
            {
                row = DynValue.NewTable(Lua.Environment);
                table.Set(key, row);
            }
            row.Table.Set(StringToTableIndex(field), Lua.ToDynValue(value));
        }

        /// <summary>Loads a database's actors, items/quests and variables into the Lua tables.</summary>
        internal static void AddToTables(DialogueDatabase database, bool overwrite)
        {
            if (database == null) return;
            foreach (var actor in database.actors) AddAsset(ActorTable, actor, overwrite);
            foreach (var item in database.items) AddAsset(ItemTable, item, overwrite);
            foreach (var variable in database.variables)
            {
                if (overwrite || VariableTable.Get(variable.Name).IsNil())
                    VariableTable.Set(variable.Name, Lua.ToDynValue(variable.InitialValue));
            }
        }

        private static void AddAsset(Table table, Asset asset, bool overwrite)
        {
            var key = StringToTableIndex(asset.Name);
            if (!overwrite && !table.Get(key).IsNil()) return;
            var row = new Table(Lua.Environment);
            foreach (var field in asset.fields) row.Set(StringToTableIndex(field.title), Lua.ToDynValue(field.TypedValue));
            table.Set(key, DynValue.NewTable(row));
        }

        internal static void ClearTables()
        {
            Lua.Environment.Globals["Variable"] = new Table(Lua.Environment);
            Lua.Environment.Globals["Actor"] = new Table(Lua.Environment);
            var items = new Table(Lua.Environment);
            Lua.Environment.Globals["Item"] = items;
            Lua.Environment.Globals["Quest"] = items;
        }
    }

    /// <summary>Gets the MethodInfo of the method a lambda calls, for Lua.RegisterFunction.</summary>
    public static class SymbolExtensions
    {
        public static MethodInfo GetMethodInfo(Expression<Action> expression)
        {
            return GetMethodInfo((LambdaExpression)expression);
        }

        private static MethodInfo GetMethodInfo(LambdaExpression expression)
        {
            if (expression.Body is MethodCallExpression call) return call.Method;
            throw new ArgumentException("Invalid expression: the body must be a method call.");
        }
    }

    public enum LuaWatchFrequency { EveryUpdate, EveryDialogueEntry, EndOfConversation }

    public delegate void LuaChangedDelegate(LuaWatchItem luaWatchItem, Lua.Result newValue);

    /// <summary>Watches a Lua expression and calls its handler when the expression's value changes.</summary>
    public class LuaWatchItem
    {
        public string luaExpression;
        internal LuaWatchFrequency frequency;
        internal LuaChangedDelegate luaChangedHandler;
        private string currentValue;

        internal LuaWatchItem(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate luaChangedHandler)
        {
            this.luaExpression = luaExpression;
            this.frequency = frequency;
            this.luaChangedHandler = luaChangedHandler;
            currentValue = Lua.Run(luaExpression).asString;
        }

        internal void Check()
        {
            var result = Lua.Run(luaExpression);
            if (result.asString == currentValue) return;
            currentValue = result.asString;
            luaChangedHandler?.Invoke(this, result);
        }
    }
}
