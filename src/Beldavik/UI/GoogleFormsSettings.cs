using System;
using UnityEngine;

namespace Beldavik.UI
{
    /// <summary>
    /// The form that feedback is posted to: its address and the ids of its e-mail, subject and
    /// content fields, set in the inspector.
    /// </summary>
    [Serializable]
    public class GoogleFormsSettings
    {
        [SerializeField] private string m_formURL           = null;
        [SerializeField] private string m_emailFieldID      = null;
        [SerializeField] private string m_subjectFieldID    = null;
        [SerializeField] private string m_contentFieldID    = null;

        public string FormURL           { get { return m_formURL; } }
        public string EmailFieldID      { get { return m_emailFieldID; } }
        public string SubjectFieldID    { get { return m_subjectFieldID; } }
        public string ContentFieldID    { get { return m_contentFieldID; } }
    }
}
