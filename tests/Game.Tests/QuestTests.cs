/*
 * Tests quest components that run Lua, change quest variables and give rewards, and the Dialogue
 * System commands that lock the player, all against a Text-based quest tracker on the player's UI
 * root. LoadPlayer resets the dialogue data, builds the UI root and the player in one load with an
 * optional extra build step, then steps a frame. The tests then run Lua or the components and
 * check the tracker text, Lua variables, experience and logged messages.
 */
using Beldavik.Tests;
using Beldavik.UI;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QuestTests : SceneTest
{
    PlayerController m_player;
    Text m_tracker;

    // The player with its UI root: the HUD, its quest tracker and the tracker's message receiver.
    void LoadPlayer(System.Action build = null)
    {
        // Resets the Dialogue System's persistent data (keeping loaded databases), so no quest
        // from an earlier test appears in the tracker.
        PersistentDataManager.Reset(DatabaseResetOptions.KeepAllLoaded);
        Host.Load(() =>
        {
            var ui = new GameObject("UI");
            // The tracker writes into this Text, which the tests read through m_tracker.
            m_tracker = ui.AddComponent<Text>();
            var tracker = ui.AddComponent<QuestTracker>();
            Host.Set(tracker, "m_text", m_tracker);
            Host.Set(ui.AddComponent<UIInterface>(), "m_questTracker", tracker);
            ui.AddComponent<UpdateQuestTracker>();
            m_player = new GameObject("Player").AddComponent<PlayerController>();
            Host.Set(m_player, "m_ui", ui);
            if (build != null) build();
        });
        Host.Step();
    }

    [Fact]
    public void QuestVariableClampsAlertsAndRunsLuaAtItsLimitsOnChangeAndLuaCodeUpdatesTheTracker()
    {
        var giver = new GameObject("Hunter");
        var run = giver.AddComponent<RunLuaCode>();
        // Running this code makes Wolves an active quest with its description.
        Host.Set(run, "m_luaCode", "Item[\"Wolves\"] = { State = \"active\", Description = \"Slay the wolves\" }");
        var count = giver.AddComponent<IncrementQuestVariable>();
        count.variableName = "wolves";
        count.increment = 2;
        count.runLua = true;
        count.maxValue = 3;
        count.alertMessageOnMax = "The wolves are slain";
        count.luaCodeOnMax = "Item[\"Wolves\"].State = \"success\"";
        count.alertMessageOnMin = "The pack is back";
        count.luaCodeOnMin = "Variable[\"packBack\"] = 1";
        LoadPlayer();
        Assert.Equal("", m_tracker.text);

        run.RunLua();
        // The tracker shows each active quest as its title, a newline, then its description.
        Assert.Equal("Wolves\nSlay the wolves", m_tracker.text);
        // wolves is still 0, so the condition fails and the assignment of 9 is skipped.
        Host.Set(run, "m_condition", new Condition { luaConditions = new[] { "Variable[\"wolves\"] > 0" } });
        Host.Set(run, "m_luaCode", "Variable[\"wolves\"] = 9");
        run.RunLua();
        Assert.Equal(0, DialogueLua.GetVariable("wolves").AsInt);

        count.Increment();
        Assert.Equal(2, DialogueLua.GetVariable("wolves").AsInt);
        Assert.Equal("Wolves\nSlay the wolves", m_tracker.text);
        // 2 + 2 = 4 is clamped to the maximum of 3, which logs the alert and runs luaCodeOnMax, so
        // Wolves succeeds and leaves the tracker. The next increment stays at 3.
        count.Increment();
        count.Increment();
        Assert.Equal(3, DialogueLua.GetVariable("wolves").AsInt);
        Assert.Equal("", m_tracker.text);
        // One log only: the alert came when the value reached the maximum, not again while it
        // stayed there.
        Assert.Single(Host.Logs, l => l.Contains("The wolves are slain"));

        count.increment = -5;
        // 3 − 5 is clamped to 0, which logs the minimum alert and runs its Lua, setting packBack;
        // the second decrement stays at 0.
        count.Increment();
        count.Increment();
        Assert.Equal(0, DialogueLua.GetVariable("wolves").AsInt);
        Assert.Single(Host.Logs, l => l.Contains("The pack is back"));
        Assert.Equal(1, DialogueLua.GetVariable("packBack").AsInt);
    }

    [Fact]
    public void QuestRewardGoesToThePlayerAndTheQuestsTrackerEntryIsUpdated()
    {
        GiveQuestRewardToPlayer reward = null;
        LoadPlayer(() =>
        {
            m_player.gameObject.AddComponent<PlayerCharacter>();
            // A 150-experience reward is listed for the Wolves quest.
            Host.Set(m_player.UI.AddComponent<QuestLogWindow>(), "m_rewards", new[] { new QuestLogWindow.QuestReward { questTitle = "Wolves", experience = 150 } });
            reward = new GameObject("Reward").AddComponent<GiveQuestRewardToPlayer>();
        });
        // Creating the component logs a deprecation warning.
        Assert.Contains(Host.Logs, l => l.Contains("GiveQuestRewardToPlayer script is deprecated"));
        Lua.Run("Item[\"Wolves\"] = { State = \"active\", Description = \"Slay the wolves\" }", false);
        // Updated by hand so the tracker shows Wolves as active before the quest succeeds.
        m_player.UI.GetComponent<QuestTracker>().UpdateTracker();
        Lua.Run("Item[\"Wolves\"].State = \"success\"", false);

        // Gives the listed experience and refreshes the tracker, which drops the finished quest.
        reward.GiveReward("Wolves");
        Assert.Equal(150, m_player.Character.Experience);
        Assert.Equal("", m_tracker.text);
    }

    [Fact]
    public void LockAndUnlockPlayerTakeAndGiveBackControlAndHUDAndTheMobileUIHidesDuringAConversation()
    {
        Sequencer sequencer = null;
        GameObject mobileUI = null;
        var mobilePrefab = Host.Prefab("Mobile_UI", null);
        LoadPlayer(() =>
        {
            sequencer = new GameObject("Dialogue Manager").AddComponent<Sequencer>();
            mobileUI = Object.Instantiate(mobilePrefab);
        });
        // Added after the load, yet it responds to the conversation messages sent below.
        m_player.gameObject.AddComponent<DisableUIDuringConversation>();
        var npc = new GameObject("Hunter").transform;

        m_player.SendMessage("OnConversationStart", npc);
        Assert.False(mobileUI.activeSelf);
        sequencer.PlaySequence("LockPlayer()");
        // The sequencer commands take effect after a step.
        Host.Step();
        Assert.False(m_player.IsControllable || m_player.UI.activeSelf);
        sequencer.PlaySequence("UnlockPlayer()");
        Host.Step();
        Assert.True(m_player.IsControllable && m_player.UI.activeSelf);
        m_player.SendMessage("OnConversationEnd", npc);
        Assert.True(mobileUI.activeSelf);

        // With the player destroyed, LockPlayer logs that it found no player, and the sequence
        // ends within two steps.
        Object.Destroy(m_player.gameObject);
        Host.Step();
        sequencer.PlaySequence("LockPlayer()");
        Host.Step();
        Host.Step();
        Assert.False(sequencer.IsPlaying);
        Assert.Contains(Host.Logs, l => l.Contains("Player wasn't found"));
    }
}
