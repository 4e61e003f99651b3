// The start, items: the player walks up to a chest, opens it and takes all it holds through the chest's screen,
// then kills a dummy that drops a loot bag and gold.
using System;
using System.Collections.Generic;
using System.Reflection;
using Beldavik.UI;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class ItemScene
{
    /// <summary>Gives each unset widget field of a screen component an object under it, as its prefab holds them.</summary>
    internal static T Widgets<T>(T c, Transform parent) where T : Component
    {
        c.transform.SetParent(parent, false);
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.GetValue(c) != null || !(f.FieldType == typeof(GameObject) || f.FieldType == typeof(Text) || f.FieldType == typeof(Image)
                    || f.FieldType == typeof(Button) || f.FieldType == typeof(Slider) || f.FieldType == typeof(RectTransform))) continue;
                var go = new GameObject(f.Name, typeof(RectTransform));
                go.transform.SetParent(c.transform, false);
                f.SetValue(c, f.FieldType == typeof(GameObject) ? (object)go : go.AddComponent(f.FieldType));
            }
        }
        return c;
    }

    static void Print(Inventory bag, string when)
    {
        Console.WriteLine($"{when}: {bag.GetNumberOfItems(ItemType.Usable, 0)} health potions, {bag.GetNumberOfItems(ItemType.Equipable, 1)} sword, {bag.Gold} gold");
    }

    public static void Run()
    {
        Console.WriteLine("== Items ==");
        Host.Reset();
        var items = ScriptableObject.CreateInstance<ItemDatabaseAsset>();
        items.usableItems = new List<UsableItem> { new UsableItem { id = 0, name = "Health Potion", health = 30 } };
        items.equipableItems = new List<EquipableItem> { new EquipableItem { id = 0, type = EquipableType.Fists },
            new EquipableItem { id = 1, type = EquipableType.Sword, name = "Sword", attackPower = 10 } };
        var bag = Host.Prefab("LootBag", go => { go.AddComponent<BoxCollider>(); go.AddComponent<ItemContainer>(); });
        // The chest's screen: a menu state machine starting on the container screen, and the quantity popup.
        var screen = Host.Prefab("ChestScreen", root =>
        {
            var machine = root.AddComponent<MenuStateMachine>();
            var popup = Widgets(Add<UIQuantityPopup>(new GameObject("Quantity"), "m_id", "Quantity", "m_stateMachine", machine), root.transform);
            var slot = Widgets(new GameObject("Slot").AddComponent<UIItemContainerSlot>(), root.transform);
            var container = Widgets(Add<UIItemContainerScreen>(new GameObject("Screen"), "m_id", "Container", "m_quantityPopup", popup,
                "m_itemSlotTemplate", slot.gameObject, "m_numberOfSlots", 4, "m_tabs", new UIItemContainerTab[0]), root.transform);
            Host.Set(machine, "m_startState", "Container");
            Host.Set(machine, "m_states", new MenuState[] { container, popup });
        });

        Inventory inventory = null;
        UIInterface hud = null;
        Character dummy = null;
        Host.Load(() =>
        {
            new GameObject("MasterAudio").AddComponent<DarkTonic.MasterAudio.MasterAudio>();
            Add<ItemDatabase>(new GameObject("Items"), "m_databaseAsset", items);
            hud = Widgets(new GameObject("HUD").AddComponent<UIInterface>(), null);
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<BoxCollider>();
            Add<PlayerController>(player, "m_ui", hud.gameObject);
            var warrior = new PlayerClass();
            var stats = new CharacterStats();
            stats.MaxHealth = 100;
            Host.Set(warrior, "m_stats", stats);
            Add<PlayerClassManager>(player, "m_warrior", warrior);
            player.AddComponent<PlayerCharacter>();
            inventory = Add<Inventory>(player, "m_startPageCount", 1, "m_maxSlotsPerPage", 8, "m_lootBagPrefab", bag);

            var chest = new GameObject("Chest");
            chest.transform.position = new Vector3(0f, 0f, 3f);
            chest.AddComponent<BoxCollider>().isTrigger = true;
            Add<ItemContainer>(chest, "m_startItems", new[] { new ItemStack { id = 0, stackSize = 3 }, new ItemStack { itemType = ItemType.Equipable, id = 1 } });
            // The lid's animator: its open clip tells the chest it is open halfway through.
            var lid = new GameObject("Lid");
            lid.transform.SetParent(chest.transform, false);
            var animator = lid.AddComponent<Animator>();
            Host.AddState(animator, "Closed");
            Host.AddState(animator, "Open", 1f);
            Host.AddAnimationEvent(animator, "Open", 0.5f, "OnChestOpened");
            Host.AddTransition(animator, null, "Open", trigger: "Open");
            Add<ChestAnimEventHelper>(lid, "m_chest", Add<Chest>(chest, "m_animator", animator, "m_containerUIPrefab", screen));

            dummy = Add<Character>(new GameObject("Dummy"), "m_stats", new CharacterStats { MaxHealth = 50 });
            Add<DropLoot>(dummy.gameObject, "m_entries", new List<DropLoot.LootEntry> { new DropLoot.LootEntry { itemType = ItemType.Usable, itemID = 0, quantity = 2 } });
            Add<DropGold>(dummy.gameObject, "m_minGold", 10, "m_maxGold", 20);
        });
        Host.Step();
        Print(inventory, "At the start");

        inventory.transform.position = new Vector3(0f, 0f, 3f);
        Host.Step();
        Console.WriteLine($"At the chest the prompt says \"{Host.Get<Text>(hud, "m_interactMessage").text}\"");
        MobileInputAdapter.Interact();
        Host.Run(1f);
        var window = UnityEngine.Object.FindObjectOfType<UIItemContainerScreen>();
        Console.WriteLine($"The chest's screen is open: {window != null}");
        window.TransferAll();
        window.Close();
        Print(inventory, "After taking all");

        dummy.TakeDamage(null, 100);
        Host.Step();
        ItemContainer loot = null;
        foreach (ItemContainer c in UnityEngine.Object.FindObjectsOfType<ItemContainer>()) if (c.name.StartsWith("LootBag")) loot = c;
        Console.WriteLine($"The dummy falls and drops a loot bag with {loot.Pages[0].items[0].stackSize} health potions; the HUD shows \"{Host.Get<Text>(hud, "m_notification").text}\"");
        Print(inventory, "After the fight");
    }
}
