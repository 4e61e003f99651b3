/*
 * Keeps an ordered stack of menu screens, top last, chosen by ID from a serialized list.
 * ChangeState replaces the whole stack with one screen, PushState adds one on top and PopState
 * removes the top. Each adjusts focus and visibility of the screens below according to the flags
 * of the screen being added or removed. CalculateUpdateOrder then sets where the per-frame
 * OnUpdate pass begins, so only the topmost non-DrawOnly screen and the DrawOnly screens above it
 * are updated.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Beldavik.UI {
    public class MenuStateMachine : MonoBehaviour {

        [SerializeField]
        private string m_startState;
        [SerializeField]
        private MenuState[] m_states;

        private List<MenuState> m_stateStack;
        private int m_updateOrderStart;

        public string StartState {
            get { return m_startState; }
            set { m_startState = value; }
        }

        /// <summary>
        /// The stack is cleared before the lookup result is checked, so an unknown ID leaves the
        /// stack empty; with one screen, the start index 0 set by ClearAll is already right.
        /// </summary>
        public void ChangeState(string stateID) {
            MenuState state = FindState(stateID);
            ClearAll();

            if (state != null) {
                state.OnEnter();
                state.OnFocusEnter();
                m_stateStack.Add(state);
            }
            else {
                Debug.LogErrorFormat(gameObject, "Could not find menu state with ID {0}", stateID);
            }
        }

        public void PushState(string stateID) {
            MenuState state = FindState(stateID);
            if (state != null) {
                switch (state.StackFlags) {
                    case MenuStackFlags.DrawOnly:
                        // Removes focus from the top only: the states below a DrawOnly top lost
                        // it when that top was pushed, and those below any other state keep it.
                        if (m_stateStack.Count > 0) {
                            m_stateStack[m_stateStack.Count - 1].OnFocusExit();
                        }
                        break;

                    // Example: stack [A HideAndDontUpdate, B Blocked, C DrawOnly] with D pushed:
                    // the first loop unfocuses C and then B, stopping at B; the second hides C, B
                    // and A, stopping at A, the first HideAndDontUpdate screen from the top.
                    case MenuStackFlags.HideAndDontUpdate:
                        for (int i = m_stateStack.Count - 1; i >= 0; i--) {
                            m_stateStack[i].OnFocusExit();
                            if (m_stateStack[i].StackFlags != MenuStackFlags.DrawOnly) {
                                break;
                            }
                        }
                        for (int i = m_stateStack.Count - 1; i >= 0; i--) {
                            m_stateStack[i].OnHide();
                            if (m_stateStack[i].StackFlags == MenuStackFlags.HideAndDontUpdate) {
                                break;
                            }
                        }
                        break;

                    // Blocked leaves the screens below shown and focused; only the update order
                    // changes.
                    default:
                        break;
                }

                state.OnEnter();
                state.OnFocusEnter();
                m_stateStack.Add(state);

                CalculateUpdateOrder();
            }
            else {
                Debug.LogErrorFormat(gameObject, "Could not find menu state with ID {0}", stateID);
            }
        }

        /// <summary>
        /// Does nothing on an empty stack; the removed screen's flags pick which push-side changes
        /// to undo, using the same loop bounds as PushState.
        /// </summary>
        public void PopState() {
            if (m_stateStack.Count > 0) {
                MenuState state = m_stateStack[m_stateStack.Count - 1];
                state.OnExit();
                m_stateStack.RemoveAt(m_stateStack.Count - 1);

                switch (state.StackFlags) {
                    case MenuStackFlags.DrawOnly:
                        if (m_stateStack.Count > 0) {
                            m_stateStack[m_stateStack.Count - 1].OnFocusEnter();
                        }
                        break;

                    case MenuStackFlags.HideAndDontUpdate:
                        for (int i = m_stateStack.Count - 1; i >= 0; i--) {
                            m_stateStack[i].OnFocusEnter();
                            if (m_stateStack[i].StackFlags != MenuStackFlags.DrawOnly) {
                                break;
                            }
                        }
                        for (int i = m_stateStack.Count - 1; i >= 0; i--) {
                            m_stateStack[i].OnShow();
                            if (m_stateStack[i].StackFlags == MenuStackFlags.HideAndDontUpdate) {
                                break;
                            }
                        }
                        break;

                    default:
                        break;
                }

                CalculateUpdateOrder();
            }
        }

        /// <summary>
        /// Exits bottom to top; the base OnExit only hides each screen and leaves its focus flags
        /// as they were.
        /// </summary>
        public void ClearAll() {
            for (int i = 0; i < m_stateStack.Count; i++) {
                m_stateStack[i].OnExit();
            }
            m_stateStack.Clear();
            m_updateOrderStart = 0;
        }

        /// <summary>
        /// An empty or null start ID, such as one cleared by another component's Awake, skips
        /// opening an initial screen.
        /// </summary>
        private void Start() {
            m_updateOrderStart = 0;
            m_stateStack = new List<MenuState>();

            if (!string.IsNullOrEmpty(m_startState)) {
                ChangeState(m_startState);
            }
        }

        private void Update() {
            for (int i = m_updateOrderStart; i < m_stateStack.Count; i++) {
                m_stateStack[i].OnUpdate();
            }
        }

        /// <summary>
        /// Scans from the top for the first non-DrawOnly screen. Example: [A Blocked, B
        /// HideAndDontUpdate, C DrawOnly] gives 1, so B and C update; if every screen is DrawOnly
        /// the start stays 0 and all of them update.
        /// </summary>
        private void CalculateUpdateOrder() {
            m_updateOrderStart = 0;
            for (int i = m_stateStack.Count - 1; i >= 0; i--) {
                if (m_stateStack[i].StackFlags != MenuStackFlags.DrawOnly) {
                    m_updateOrderStart = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Linear search: with duplicate IDs the first in the array wins, and a null or empty ID
        /// returns null.
        /// </summary>
        private MenuState FindState(string stateID) {
            if (!string.IsNullOrEmpty(stateID)) {
                for (int i = 0; i < m_states.Length; i++) {
                    if (m_states[i].ID == stateID) {
                        return m_states[i];
                    }
                }
            }
            return null;
        }

    }

}
