/*
 * Modal slider popup that asks for a whole-number quantity between a minimum and a maximum and
 * reports it through a Task object. Open sets up the slider and labels, pushes the popup onto the
 * state machine and returns the task; the accept button pops the state and finishes the task with
 * the slider's value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI {

    public class UIQuantityPopup : MenuState {

        /// <summary>
        /// Quantity starts at 1 and is overwritten by Finish, which also clears IsRunning so
        /// whoever waits on the task can read the result.
        /// </summary>
        public class Task : AsyncTask {
            public int Quantity { get; set; }

            public Task() {
                Quantity = 1;
            }

            public void Finish(int quantity) {
                Quantity = quantity;
                IsRunning = false;
            }
        }

        [Header("Parameters")]
        [SerializeField] private MenuStateMachine m_stateMachine = null;
        [SerializeField] private Button m_acceptButton = null;
        [SerializeField] private Slider m_quantitySlider = null;
        [SerializeField] private Text m_quantityLabel = null;
        [SerializeField] private Text m_minQuantityLabel = null;
        [SerializeField] private Text m_maxQuantityLabel = null;
        
        private Task m_task;

        /// <summary>
        /// Returns null while a previous task is unfinished. The slider starts at the maximum, so
        /// Open(1, 20) followed by an immediate accept gives Quantity 20.
        /// </summary>
        public Task Open(int minQuantity, int maxQuantity) {
            if (m_task == null) {
                m_task = new Task();
                m_minQuantityLabel.text = minQuantity.ToString();
                m_maxQuantityLabel.text = maxQuantity.ToString();
                m_quantitySlider.minValue = minQuantity;
                m_quantitySlider.maxValue = maxQuantity;
                m_quantitySlider.value = maxQuantity;
                m_stateMachine.PushState(ID);
                return m_task;
            }
            else
                return null;
        }

        private void Start() {
            m_acceptButton.onClick.AddListener(OnAccepted);
            m_quantitySlider.onValueChanged.AddListener(OnQuantityChanged);
        }

        private void OnAccepted() {
            m_stateMachine.PopState();
            m_task.Finish((int)m_quantitySlider.value);
            // Clearing the task is what lets the next Open succeed.
            m_task = null;
        }

        private void OnQuantityChanged(float value) {
            m_quantityLabel.text = ((int)value).ToString();
        }

        private void Reset() {
            ID = "UIQuantityPopup";
        }

    }

}
