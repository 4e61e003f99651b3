/*
 * A screen for converting gems into gold. ExchangeGems checks the gem balance, adds the gold
 * amount that CurrencyService.ExchangeGemsToGold returns, writes the reduced gem count back and
 * refreshes both labels. It flags an auto-save instead of saving at once, and OnExit pushes cloud
 * storage.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Beldavik.Saving;

namespace Beldavik.UI {
    public class UIGoldExchangeScreen : MenuState {
        [Header("Parameters")]
        [SerializeField] private UIDialogBox m_dialogBox;
        [SerializeField] private Text m_goldLabel;
        [SerializeField] private Text m_gemsLabel;

        [Header("Transitions")]
        [SerializeField] private UnityEvent m_onGoBack;

        private Inventory m_inventory;

        public void ExchangeGems(int gemsToExchange) {
            int playerGems = CurrencyService.Gems;
            // An exact balance is allowed: with 10 gems, exchanging 10 leaves 0.
            if (playerGems >= gemsToExchange) {
                m_inventory.AddGold(CurrencyService.ExchangeGemsToGold(gemsToExchange));
                playerGems -= gemsToExchange;

                CurrencyService.Gems = playerGems;
                m_goldLabel.text = m_inventory.Gold.ToString();
                m_gemsLabel.text = playerGems.ToString();

                // This flag is consumed by UIGemShopScreen.OnExit, which runs the auto-save.
                SaveSystem.IsAutoSaveRequired = true;
            }
            else {
                m_dialogBox.Open("You don't have enough gems to exchange for gold!", UIDialogBox.ButtonLayout.OK);
            }
        }

        public void GoBack() {
            m_onGoBack.Invoke();
        }

        public override void OnEnter() {
            base.OnEnter();
            m_goldLabel.text = m_inventory.Gold.ToString();
            m_gemsLabel.text = CurrencyService.Gems.ToString();
        }

        public override void OnExit() {
            base.OnExit();
            SaveSystem.CloudStorage.Save();
        }

        protected override void Awake() {
            base.Awake();

            PlayerController playerController = PlayerController.GetInstance();
            // The inventory is cached here; OnEnter and ExchangeGems depend on it being set.
            m_inventory = playerController.GetComponent<Inventory>();
        }

        private void Reset() {
            ID = "UIGoldExchangeScreen";
        }
    }
}
