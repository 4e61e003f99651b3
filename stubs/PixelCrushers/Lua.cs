// Replacement for the Dialogue System library (PixelCrushers.DialogueSystem): its Lua environment, run by
// the MoonSharp interpreter, and the persistent data kept in it, with only the members the game's files
// call. Variables, actor fields and quests are Lua tables (Variable[name], Actor[actor][field],
// Item[quest].State), so that Lua code and the calls see the same values. With no dialogue database, the
// defaults are empty tables. C# methods registered as Lua functions stay callable through a reset.
using System;
using System.Collections.Generic;
using System.Reflection;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Serialization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        /// <summary>A value Lua gave.</summary>
        public struct Result
        {
            private readonly DynValue m_value;

            internal Result(DynValue value) { m_value = value; }

            /// <summary>The value as an int; 0 when it is no number.</summary>
            public int AsInt
            {
                get
                {
                    double? number = m_value == null ? null : m_value.CastToNumber();
                    return number.HasValue ? (int)number.Value : 0;
                }
            }

            internal bool AsBool { get { return m_value != null && m_value.CastToBool(); } }
        }

        private static Script s_environment;

        internal static Script Environment
        {
            get
            {
                if (s_environment == null)
                {
                    s_environment = new Script(CoreModules.Preset_SoftSandbox);
                    s_environment.Globals["Variable"] = new Table(s_environment);
                    s_environment.Globals["Actor"] = new Table(s_environment);
                    s_environment.Globals["Item"] = new Table(s_environment);
                    foreach (KeyValuePair<string, Func<CallbackArguments, object>> function in s_functions) Define(function.Key, function.Value);
                }
                return s_environment;
            }
        }

        /// <summary>Back to the defaults: a new environment with empty tables.</summary>
        internal static void ResetEnvironment() { s_environment = null; }

        // C# functions registered by name; they stay through a reset of the environment.
        private static readonly Dictionary<string, Func<CallbackArguments, object>> s_functions = new Dictionary<string, Func<CallbackArguments, object>>();

        /// <summary>Makes the method callable from Lua under the name; a dotted name (module.function) puts it in
        /// that table. Lua's arguments are converted to the method's parameter types.</summary>
        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            ParameterInfo[] parameters = method.GetParameters();
            Func<CallbackArguments, object> function = args =>
            {
                var values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++) values[i] = args[i].ToObject(parameters[i].ParameterType);
                return method.Invoke(target, values);
            };
            s_functions[functionName] = function;
            if (s_environment != null) Define(functionName, function);
        }

        private static void Define(string functionName, Func<CallbackArguments, object> function)
        {
            string[] path = functionName.Split('.');
            Table table = s_environment.Globals;
            for (int i = 0; i < path.Length - 1; i++)
            {
                if (table.Get(path[i]).Type != DataType.Table) table[path[i]] = new Table(s_environment);
                table = table.Get(path[i]).Table;
            }
            table[path[path.Length - 1]] = DynValue.NewCallback((context, args) => DynValue.FromObject(context.GetScript(), function(args)));
        }

        /// <summary>Runs the code and gives what it returns; an error is logged and gives nil.</summary>
        public static Result Run(string luaCode, bool debug)
        {
            return Run(luaCode, debug, false);
        }

        /// <summary>As Run, but with allowExceptions an error is thrown on to the caller instead.</summary>
        public static Result Run(string luaCode, bool debug, bool allowExceptions)
        {
            if (debug) Debug.Log(string.Format("{0}: Lua({1})", DialogueDebug.Prefix, luaCode));
            if (string.IsNullOrEmpty(luaCode)) return new Result(DynValue.Nil);
            try
            {
                return new Result(Environment.DoString(luaCode));
            }
            catch (InterpreterException e)
            {
                if (allowExceptions) throw;
                if (DialogueDebug.LogWarnings) Debug.LogError(string.Format("{0}: Lua code '{1}' threw exception '{2}'", DialogueDebug.Prefix, luaCode, e.DecoratedMessage));
                return new Result(DynValue.Nil);
            }
        }

        internal static bool IsTrue(string luaCondition)
        {
            return Run("return " + luaCondition, false).AsBool;
        }
    }

    public static class DialogueLua
    {
        public static Lua.Result GetVariable(string variable)
        {
            return new Lua.Result(GlobalTable("Variable").Get(variable));
        }

        public static void SetVariable(string variable, int value)
        {
            GlobalTable("Variable").Set(variable, DynValue.NewNumber(value));
        }

        public static void SetActorField(string actor, string field, bool value)
        {
            Table actors = GlobalTable("Actor");
            if (actors.Get(actor).Type != DataType.Table) actors.Set(actor, DynValue.NewTable(Lua.Environment));
            actors.Get(actor).Table.Set(field, DynValue.NewBoolean(value));
        }

        /// <summary>The global table of that name, made anew when Lua code has taken it away.</summary>
        internal static Table GlobalTable(string name)
        {
            Table globals = Lua.Environment.Globals;
            if (globals.Get(name).Type != DataType.Table) globals[name] = new Table(Lua.Environment);
            return globals.Get(name).Table;
        }
    }

    /// <summary>The quests: the entries of the Lua table Item under their titles, each with its State
    /// ("active", "success", ...) and Description.</summary>
    public static class QuestLog
    {
        public const string ActiveStateString = "active";

        /// <summary>The titles of the active quests, in order.</summary>
        public static string[] GetAllQuests()
        {
            var titles = new List<string>();
            foreach (TablePair pair in DialogueLua.GlobalTable("Item").Pairs)
            {
                if (pair.Key.Type == DataType.String && GetQuestState(pair.Key.String) == ActiveStateString) titles.Add(pair.Key.String);
            }
            titles.Sort(StringComparer.Ordinal);
            return titles.ToArray();
        }

        /// <summary>The quest's state; "unassigned" for a quest with none.</summary>
        public static string GetQuestState(string questName)
        {
            return QuestField(questName, "State") ?? "unassigned";
        }

        public static string GetQuestDescription(string questName)
        {
            return QuestField(questName, "Description") ?? "";
        }

        private static string QuestField(string questName, string field)
        {
            DynValue quest = DialogueLua.GlobalTable("Item").Get(questName);
            return quest.Type == DataType.Table ? quest.Table.Get(field).CastToString() : null;
        }
    }

    /// <summary>Saves and restores the dialogue state: the variables, actor fields and quests.</summary>
    public static class PersistentDataManager
    {
        /// <summary>The state as Lua code that, run, sets it again.</summary>
        public static string GetSaveData()
        {
            return "Variable = " + Prime(DialogueLua.GlobalTable("Variable")).Serialize() + "\nActor = " + Prime(DialogueLua.GlobalTable("Actor")).Serialize() + "\nItem = " + Prime(DialogueLua.GlobalTable("Item")).Serialize();
        }

        /// <summary>A copy of the table's data (numbers, strings, booleans and tables of them) that the
        /// interpreter's serializer takes.</summary>
        private static Table Prime(Table table)
        {
            var copy = new Table(null);
            foreach (TablePair pair in table.Pairs)
            {
                DataType type = pair.Value.Type;
                if (type == DataType.Table) copy.Set(pair.Key, DynValue.NewTable(Prime(pair.Value.Table)));
                else if (type == DataType.Number || type == DataType.String || type == DataType.Boolean) copy.Set(pair.Key, pair.Value);
            }
            return copy;
        }

        /// <summary>Resets to the defaults, then restores the saved state over them.</summary>
        public static void ApplySaveData(string saveData, DatabaseResetOptions databaseResetOptions)
        {
            Reset(databaseResetOptions);
            Lua.Run(saveData, false);
        }

        /// <summary>Back to the database's defaults; with one database loaded both options do the same.</summary>
        public static void Reset(DatabaseResetOptions databaseResetOptions)
        {
            Lua.ResetEnvironment();
        }

        /// <summary>Tells every object of the scene that the level is about to be unloaded.</summary>
        public static void LevelWillBeUnloaded()
        {
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
            {
                if (go.transform.parent == null) go.BroadcastMessage("OnLevelWillBeUnloaded", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
