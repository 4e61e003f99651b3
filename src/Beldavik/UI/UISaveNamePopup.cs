/*
 * Modal text-input popup that asks for a save name and reports it through a Task. Open pushes the
 * popup with an optional starting name. Accept finishes the task with the typed name and Abort
 * false, decline with a null name and Abort true, and both pop the state and clear the task.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI {

    public class UISaveNamePopup : MenuState {

        public class Task : AsyncTask {
            public bool Abort { get; set; }

            public string SaveName { get; set; }

            /// <summary>
            /// The defaults describe an aborted request, so a task read before Finish reports no
            /// name.
            /// </summary>
            public Task() {
                SaveName = null;
                Abort = true;
            }

            public void Finish(string saveName, bool abort) {
                SaveName = saveName;
                Abort = abort;
                IsRunning = false;
            }
        }

        [Header("Parameters")]
        [SerializeField] private MenuStateMachine m_stateMachine = null;
        [SerializeField] private Button m_acceptButton = null;
        [SerializeField] private Button m_declineButton = null;
        [SerializeField] private InputField m_inputField = null;

        private Task m_task;

        public Task Open() {
            return Open(string.Empty);
        }

        /// <summary>
        /// Returns null while a previous request is still unfinished.
        /// </summary>
        public Task Open(string currentName) {
            if (m_task == null) {
                m_task = new Task();
                m_inputField.text = currentName;
                m_stateMachine.PushState(ID);
                return m_task;
            }
            else
                return null;
        }

        private void Start() {
            m_acceptButton.onClick.AddListener(OnAccepted);
            m_declineButton.onClick.AddListener(OnDeclined);
            m_inputField.onValueChanged.AddListener(OnSaveNameChanged);
        }

        private void OnAccepted() {
            m_stateMachine.PopState();
            m_task.Finish(m_inputField.text, false);
            m_task = null;
        }

        private void OnDeclined() {
            m_stateMachine.PopState();
            m_task.Finish(null, true);
            m_task = null;
        }

        private void OnSaveNameChanged(string saveName) {
            // Accepting is possible only while the field holds at least one character.
            m_acceptButton.interactable = (saveName.Length > 0);
        }

        private void Reset() {
            ID = "UISaveNamePopup";
        }

    }

}
