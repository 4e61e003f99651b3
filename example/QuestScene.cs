// The start, quests and conversations: the hunter's conversation locks the player and hides the mobile UI,
// starts the wolf quest through its Lua code and gives the player back; each wolf slain counts the quest's
// variable up, and the last one ends the quest, which leaves the tracker.
using System;
using Beldavik.Tests;
using Beldavik.UI;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class QuestScene
{
    public static void Run()
    {
        Console.WriteLine("== Quests and conversations ==");
        Host.Reset();
        PersistentDataManager.Reset(DatabaseResetOptions.KeepAllLoaded);
        var mobilePrefab = Host.Prefab("Mobile_UI", null);
        Text tracker = null;
        PlayerController player = null;
        GameObject mobileUI = null, hunter = null;
        Sequencer sequencer = null;
        Host.Load(() =>
        {
            var ui = new GameObject("UI");
            tracker = ui.AddComponent<Text>();
            Add<UIInterface>(ui, "m_questTracker", Add<QuestTracker>(ui, "m_text", tracker));
            ui.AddComponent<UpdateQuestTracker>();
            player = Add<PlayerController>(new GameObject("Player"), "m_ui", ui);
            player.gameObject.AddComponent<DisableUIDuringConversation>();
            mobileUI = UnityEngine.Object.Instantiate(mobilePrefab);
            sequencer = new GameObject("Dialogue Manager").AddComponent<Sequencer>();
            hunter = new GameObject("Hunter");
            Add<RunLuaCode>(hunter, "m_luaCode", "Item[\"Wolves\"] = { State = \"active\", Description = \"Slay 2 wolves for the hunter\" }");
            Add<IncrementQuestVariable>(hunter, "variableName", "wolvesSlain", "increment", 1, "maxValue", 2,
                "alertMessageOnMax", "The wolves are slain: back to the hunter", "luaCodeOnMax", "Item[\"Wolves\"].State = \"success\"");
        });
        Host.Step();
        Action show = () => Console.WriteLine($"[{Time.time:0.00}s] player controllable {player.IsControllable}, HUD shown {player.UI.activeSelf}, mobile UI shown {mobileUI.activeSelf}; tracker: '{tracker.text.Replace("\n", " / ")}'");

        // The Dialogue System tells the participants the conversation starts; its entries play their
        // sequences, and the last one gives the quest through its Lua.
        player.SendMessage("OnConversationStart", hunter.transform);
        sequencer.PlaySequence("LockPlayer()");
        Host.Step();
        show();
        sequencer.PlaySequence("UnlockPlayer()");
        Host.Step();
        hunter.GetComponent<RunLuaCode>().RunLua();
        player.SendMessage("OnConversationEnd", hunter.transform);
        show();

        // A wolf's death counts it, as its death event calls the hunter's counter.
        for (int i = 0; i < 2; i++)
        {
            hunter.GetComponent<IncrementQuestVariable>().Increment();
            Console.WriteLine($"[{Time.time:0.00}s] wolves slain: {DialogueLua.GetVariable("wolvesSlain").AsInt}");
            show();
        }
    }
}
