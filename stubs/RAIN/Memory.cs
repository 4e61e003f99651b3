// Replacement for the RAIN AI library: RAIN.Memory, the AI's working memory, and RAIN.Representation, the
// expressions that the behaviour tree's nodes read their parameters from.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace RAIN.Memory
{
    /// <summary>
    /// Named values of any type. An unset name reads as the type's default; so does a value stored as one type
    /// and read as another, except that a Transform reads as its GameObject and a GameObject as its Transform.
    /// </summary>
    [Serializable]
    public class RAINMemory
    {
        [SerializeField] private List<string> m_names = new List<string>();
        [SerializeField] private List<object> m_values = new List<object>();

        public void SetItem<T>(string name, T value)
        {
            int index = m_names.IndexOf(name);
            if (index < 0)
            {
                m_names.Add(name);
                m_values.Add(value);
            }
            else
            {
                m_values[index] = value;
            }
        }

        public T GetItem<T>(string name)
        {
            int index = m_names.IndexOf(name);
            return index < 0 ? default(T) : As<T>(m_values[index]);
        }

        internal static T As<T>(object value)
        {
            if (value is T) return (T)value;
            if (typeof(T) == typeof(GameObject) && value is Transform && (Transform)value != null)
            {
                return (T)(object)((Transform)value).gameObject;
            }
            if (typeof(T) == typeof(Transform) && value is GameObject && (GameObject)value != null)
            {
                return (T)(object)((GameObject)value).transform;
            }
            return default(T);
        }
    }
}

namespace RAIN.Representation
{
    using RAIN.Memory;

    /// <summary>
    /// A node's parameter: a literal (a number, true or false, a quoted string) or the name of a memory
    /// variable. An empty expression is not valid and evaluates to the type's default. Numbers convert to the
    /// type asked for.
    /// </summary>
    [Serializable]
    public class Expression
    {
        [SerializeField] private string m_text = "";

        public Expression()
        {
        }

        /// <summary>Host side: the expression's text, as the tree asset holds it.</summary>
        public Expression(string text)
        {
            m_text = text;
        }

        public bool IsValid
        {
            get { return m_text != null && m_text.Trim().Length > 0; }
        }

        /// <summary>The memory variable the expression names, or "" for a literal.</summary>
        public string VariableName
        {
            get { return IsVariable(Text) ? Text : ""; }
        }

        private string Text
        {
            get { return m_text == null ? "" : m_text.Trim(); }
        }

        public T Evaluate<T>(float deltaTime, RAINMemory memory)
        {
            if (!IsValid) return default(T);
            object value = IsVariable(Text) ? memory.GetItem<object>(Text) : Literal(Text);
            if (value is IConvertible && !(value is T) && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                try
                {
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return default(T);
                }
            }
            return RAINMemory.As<T>(value);
        }

        private static bool IsVariable(string text)
        {
            if (text.Length == 0 || !(char.IsLetter(text[0]) || text[0] == '_')) return false;
            if (text == "true" || text == "false" || text == "null") return false;
            foreach (char c in text)
            {
                if (!char.IsLetterOrDigit(c) && c != '_') return false;
            }
            return true;
        }

        private static object Literal(string text)
        {
            if (text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[text.Length - 1] == text[0])
            {
                return text.Substring(1, text.Length - 2);
            }
            if (text == "true") return true;
            if (text == "false") return false;
            int i;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            float f;
            if (float.TryParse(text.TrimEnd('f'), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
            return null;
        }
    }
}
