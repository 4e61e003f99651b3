// Replacement for the Dialogue System library (PixelCrushers.DialogueSystem): the sequencer and its commands,
// with only the members the game's files call. A sequence is text such as
// "MAFadePlaylist(0.5, 2, all); MAChangePlaylist(Combat)": for each command the sequencer adds the component
// SequencerCommand<Name> with its parameters, and the engine runs it (Start); a command ends with Stop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class Sequencer : MonoBehaviour
    {
        private static readonly Dictionary<string, Type> s_commandTypes = new Dictionary<string, Type>();
        private static bool s_allAssembliesLoaded;

        [NonSerialized] private readonly List<SequencerCommand> m_commands = new List<SequencerCommand>();

        /// <summary>True while a command of its sequences has not ended.</summary>
        public bool IsPlaying
        {
            get
            {
                m_commands.RemoveAll(c => c == null);
                return m_commands.Count > 0;
            }
        }

        public void PlaySequence(string sequence)
        {
            foreach (string entry in (sequence ?? "").Split(';'))
            {
                string text = entry.Trim();
                if (text.Length == 0) continue;
                int open = text.IndexOf('(');
                int close = text.LastIndexOf(')');
                string commandName = (open < 0 ? text : text.Substring(0, open)).Trim();
                string arguments = open < 0 || close < open ? "" : text.Substring(open + 1, close - open - 1).Trim();
                Type type = FindCommand(commandName);
                if (type == null)
                {
                    if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: Can't find sequencer command {1}", DialogueDebug.Prefix, commandName));
                    continue;
                }
                var command = (SequencerCommand)gameObject.AddComponent(type);
                command.m_parameters = arguments.Length == 0 ? new string[0] : Array.ConvertAll(arguments.Split(','), p => p.Trim());
                m_commands.Add(command);
            }
        }

        /// <summary>The class SequencerCommand&lt;name&gt; in the program's assemblies; the ones beside it are
        /// loaded the first time one is missing, as the engine has every script assembly loaded.</summary>
        private static Type FindCommand(string commandName)
        {
            Type type;
            if (s_commandTypes.TryGetValue(commandName, out type)) return type;
            type = FindLoaded("SequencerCommand" + commandName);
            if (type == null && !s_allAssembliesLoaded)
            {
                s_allAssembliesLoaded = true;
                foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try { Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                    catch (Exception) { }
                }
                type = FindLoaded("SequencerCommand" + commandName);
            }
            if (type != null) s_commandTypes[commandName] = type;
            return type;
        }

        private static Type FindLoaded(string className)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                {
                    if (t != null && t.Name == className && typeof(SequencerCommand).IsAssignableFrom(t) && !t.IsAbstract) return t;
                }
            }
            return null;
        }
    }

    /// <summary>A command of a sequence: a component that does its work from Start and ends with Stop.</summary>
    public class SequencerCommand : MonoBehaviour
    {
        [NonSerialized] internal string[] m_parameters = new string[0];

        /// <summary>The parameter at the index, or the default when there are fewer.</summary>
        protected string GetParameter(int i, string defaultValue)
        {
            return i >= 0 && i < m_parameters.Length ? m_parameters[i] : defaultValue;
        }

        /// <summary>The parameter at the index as a number, or the default when it is missing or no number.</summary>
        protected float GetParameterAsFloat(int i, float defaultValue)
        {
            float value;
            return float.TryParse(GetParameter(i, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>Ends the command: it is destroyed at the end of the frame.</summary>
        protected void Stop()
        {
            Destroy(this);
        }
    }
}

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>The base of the Master Audio commands.</summary>
    public class BaseMasterAudioSequencerCommand : SequencerCommand
    {
        /// <summary>The parameter that names every playlist controller.</summary>
        public const string AllKeyword = "all";
    }
}
