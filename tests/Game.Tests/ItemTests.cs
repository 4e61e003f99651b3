/*
 * Tests the game's item systems through a scripted Unity host: the bag's stacking and use rules,
 * equipping, loot drops, chest and shop screens, doors, harvestables and start kits. Each test
 * first calls Player, which loads a scene holding the save system, the item and skill databases, a
 * wired HUD and a player with three classes. The tests then reach that player's inventory and
 * warrior class through the static Bag and Warrior properties. Add, Set and Wire build components
 * and fill their fields by name, and Screen builds the menu prefab that chests and shops open. The
 * constructor points persistent data at a fresh temporary folder, and Dispose disconnects the
 * cloud service and removes that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Beldavik.Saving;
using Beldavik.Tests;
using Beldavik.UI;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ItemTests : SceneTest
{
    /// <summary>
    /// A folder unique to this instance, named with a new Guid in its 32-digit form, so tests do
    /// not share saved files; Dispose deletes it.
    /// </summary>
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "beldavik-items-" + Guid.NewGuid().ToString("N"));

    public ItemTests()
    {
        // Set on here and turned back off in Dispose, so the setting does not outlive the test.
        Host.ThrowExceptions = true;
        // Saves go to the temporary folder, and the Dialogue System's persistent data is reset
        // while keeping its loaded databases.
        Host.SetPersistentDataPath(m_dir);
        PersistentDataManager.Reset(DatabaseResetOptions.KeepAllLoaded);
    }

    public override void Dispose()
    {
        Host.ThrowExceptions = false;
        // The cloud connection is static state that the bag test opens; it is closed here so a
        // later test starts disconnected.
        if (Beldavik.GooglePlayService.IsConnected) Beldavik.GooglePlayService.Disconnect();
        base.Dispose();
        // The folder is removed last, with its contents, and only if it exists.
        if (Directory.Exists(m_dir)) Directory.Delete(m_dir, true);
    }

    /// <summary>
    /// Adds a component of type T to the object and passes it with the name and value pairs to Set.
    /// </summary>
    internal static T Add<T>(GameObject go, params object[] fields) where T : Component { return Set(go.AddComponent<T>(), fields); }

    /// <summary>
    /// fields alternates a field name and its value, and each pair goes to Host.Set on target. An
    /// odd count makes fields[i + 1] throw, and a name that is not a string fails the cast.
    /// Returning target lets calls nest, as in Player, where a stats object that has just been set
    /// is itself a value.
    /// </summary>
    internal static T Set<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2) Host.Set(target, (string)fields[i], fields[i + 1]);
        return target;
    }

    /// <summary>Gives each unset widget field of the component an object of its own under it, as its prefab would
    /// (a button with its label); the component's own object is made under the parent.</summary>
    internal static T Wire<T>(T c, Transform parent = null) where T : Component
    {
        // Passing false keeps the component's local position and scale under the new parent.
        if (parent != null) c.transform.SetParent(parent, false);
        // Walks the component's class and each base class up to, but not including, MonoBehaviour.
        // DeclaredOnly makes each level report only its own fields, so no field is seen twice.
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                // Skips a field that already holds a value, so anything set before Wire is kept.
                // It also skips a field whose type is neither GameObject nor a Component, or whose
                // type comes from a different assembly than Component's.
                if (f.GetValue(c) != null || f.FieldType.Assembly != typeof(Component).Assembly
                    || !(f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))) continue;
                // The new object takes the field's name and carries a RectTransform, the transform
                // UI widgets lay out with.
                var go = new GameObject(f.Name, typeof(RectTransform));
                go.transform.SetParent(c.transform, false);
                // A GameObject field gets the object itself; a component field gets a new
                // component of exactly the field's type.
                f.SetValue(c, f.FieldType == typeof(GameObject) ? (object)go : go.AddComponent(f.FieldType));
                // A button also gets a child object with a Text component as its label.
                if (f.FieldType == typeof(Button)) new GameObject("Label").AddComponent<Text>().transform.SetParent(go.transform, false);
            }
        }
        return c;
    }

    /// <summary>
    /// Set runs after the initializer, so fields can override the stack size of 5 and the price of
    /// 10 gold.
    /// </summary>
    static UsableItem Usable(int id, UsableType type, params object[] fields) { return Set(new UsableItem { id = id, type = type, maxStackSize = 5, goldPrice = 10 }, fields); }

    /// <summary>
    /// An equipable open to every class, with two empty weapon sockets; fields may override
    /// restrictByClass and the rest.
    /// </summary>
    static EquipableItem Equipable(int id, EquipableType type, params object[] fields)
    {
        return Set(new EquipableItem { id = id, type = type, restrictByClass = false, primaryHandSocket = new WeaponSocket(), secondaryHandSocket = new WeaponSocket() }, fields);
    }

    /// <summary>
    /// The world of items: the save system, the item and skill databases (every class has the skills given), the HUD
    /// and the player, whose classes have 100 health and energy and whose bag has 2 pages of 4 slots. Usables (5 to a stack, 10 gold): 0 health potion
    /// (+30 health, +20 energy, cooldown 1 s), 1 energy potion, 2 strength potion (+5 attack power), 3 air potion (+40),
    /// 4 gold, 5 the crypt's key, 6 the northern map, 7 fortune (double gold), 8 the ranger's tonic. Equipables:
    /// 0 fists, 1 the warrior's sword (+10 attack power, +20 health, 100 gold), 2 a crown from level 5, 3 the ranger's bow.
    /// </summary>
    internal static PlayerController Player(params Skill[] skillList)
    {
        // The databases are built as in-memory assets before the scene loads, and each is handed
        // to its database component by field.
        var items = ScriptableObject.CreateInstance<ItemDatabaseAsset>();
        items.usableItems = new List<UsableItem> {
            Usable(0, UsableType.HealthPotion, "health", 30, "energy", 20, "cooldown", 1), Usable(1, UsableType.HealthPotion, "energy", 30),
            Usable(2, UsableType.BuffPotion, "buffAttackPower", 5, "buffDuration", 60f), Usable(3, UsableType.AirPotion, "airRestore", 40),
            Usable(4, UsableType.Gold), Usable(5, UsableType.QuestItem, "actorName", "Player", "actorField", "HasCryptKey"),
            Usable(6, UsableType.WorldMapKey, "worldMapKeyID", "North"), Usable(7, UsableType.DoubleGold),
            Usable(8, UsableType.HealthPotion, "restrictByClass", true, "requiredClass", PlayerClassType.Ranger) };
        items.equipableItems = new List<EquipableItem> {
            Equipable(0, EquipableType.Fists),
            Equipable(1, EquipableType.Sword, "restrictByClass", true, "attackPower", 10, "healthBonus", 20, "goldPrice", 100, "weaponModelPath", "Models/Sword"),
            Equipable(2, EquipableType.Helmet, "requiredLevel", 5), Equipable(3, EquipableType.Bow, "restrictByClass", true, "requiredClass", PlayerClassType.Ranger) };
        // Usable 1, a health-potion type carrying only 30 energy, is named as the database's
        // energy potion.
        items.energyPotionItemID = 1;
        var skills = ScriptableObject.CreateInstance<SkillDatabaseAsset>();
        // Each class gets its own list, but all three lists hold the same Skill objects.
        skills.warriorSkills = new List<Skill>(skillList);
        skills.rangerSkills = new List<Skill>(skillList);
        skills.mageSkills = new List<Skill>(skillList);
        // Registered before loading so that the path the sword names as its weapon model can be
        // resolved.
        Host.RegisterResource("Models/Sword", Host.Prefab("SwordModel", null));
        // The loot bag prefab is a container of 4 slots a page with a collider, and it reaches the
        // inventory as m_lootBagPrefab.
        var bag = Host.Prefab("LootBag", go => Add<ItemContainer>(go, "m_slotsPerPage", 4).gameObject.AddComponent<BoxCollider>());

        PlayerController player = null;
        // Objects are created inside Host.Load, and player is taken out through the closure; it
        // stays null until Load runs the callback.
        Host.Load(() =>
        {
            new GameObject("SaveSystem").AddComponent<SaveSystem>();
            Add<ItemDatabase>(new GameObject("Items"), "m_databaseAsset", items);
            Add<SkillDatabase>(new GameObject("Skills"), "m_databaseAsset", skills);
            var go = new GameObject("Player") { tag = "Player" };
            go.AddComponent<BoxCollider>();
            // The HUD is a wired UIInterface, and its object, not the component, goes into m_ui.
            player = Add<PlayerController>(go, "m_ui", Wire(new GameObject("HUD").AddComponent<UIInterface>()).gameObject);
            var classes = new List<PlayerClass>();
            foreach (PlayerClassType type in new[] { PlayerClassType.Warrior, PlayerClassType.Ranger, PlayerClassType.Mage })
            {
                var stats = new CharacterStats();
                stats.Reset();
                classes.Add(Set(new PlayerClass(), "m_type", type, "m_stats", Set(stats, "m_maxHealth", 100, "m_maxEnergy", 100)));
                // Each class gets its own model object under the player; the equipment test later
                // checks that weapon models are parented to it.
                classes[classes.Count - 1].model = new GameObject(type + "Model");
                classes[classes.Count - 1].model.transform.SetParent(go.transform, false);
                classes[classes.Count - 1].model.AddComponent<RuntimeAvatarGenerator>();
            }
            // The manager takes the classes in the order they were built: index 0 warrior, 1
            // ranger, 2 mage.
            Add<PlayerClassManager>(go, "m_warrior", classes[0], "m_ranger", classes[1], "m_mage", classes[2]);
            Add<PlayerCharacter>(go, "m_faction", Faction.Player);
            go.AddComponent<PlayerBreathController>();
            // Two starting pages of 4 slots give the 8 slots that the tests below fill.
            Add<Inventory>(go, "m_startPageCount", 2, "m_maxSlotsPerPage", 4, "m_lootBagPrefab", bag);
            go.AddComponent<SkillManager>();
        });
        // One step after loading runs the new components before the player is returned.
        Host.Step();
        return player;
    }

    /// <summary>
    /// Both read through PlayerController.GetInstance on each access, so they follow whichever
    /// player the current test loaded.
    /// </summary>
    static Inventory Bag { get { return PlayerController.GetInstance().Inventory; } }

    static PlayerClass Warrior { get { return PlayerController.GetInstance().GetComponent<PlayerClassManager>().Warrior; } }

    /// <summary>
    /// Returns a slot as {id, stack size}; the tests read an empty slot as {-1, 0}.
    /// </summary>
    static int[] Slot(ItemType type, int page, int slot) { return new[] { Bag.GetSlotID(type, page, slot), Bag.GetSlotStackSize(type, page, slot) }; }

    [Fact]
    public void TheBagStacksRefusesSwapsSplitsDestroysAndUsesItemsUnderTheirRules()
    {
        Player();
        // Seven health potions with a stack limit of 5 fill slot 0 with 5 and slot 1 with 2; the 0
        // returned means none were left over.
        Assert.Equal(0, Bag.AddUsableItem(0, 7));
        Assert.Equal(new[] { 0, 5 }, Slot(ItemType.Usable, 0, 0));
        Assert.Equal(new[] { 0, 2 }, Slot(ItemType.Usable, 0, 1));
        // Nine bows against 8 slots leave 1 unplaced, and that count is returned.
        Assert.Equal(1, Bag.AddEquipableItem(3, 9));
        // After the swap, slot 0 holds the stack of 2 and slot 1 the stack of 5.
        Bag.SwapSlots(ItemType.Usable, 0, 0, 1);
        Bag.ChangeUsableItemStackSize(1, 0, 0);
        // Placing into page 0 slot 2 directly puts a single potion there.
        Assert.Equal(0, Bag.AddUsableItem(0, 1, 0, 2));
        Assert.Equal(new[] { 0, 1 }, Slot(ItemType.Usable, 0, 2));
        // Destroying 2 potions empties slot 0 and leaves 5 potions in all.
        Bag.DestroyUsableItems(0, 2);
        Assert.Equal(new[] { -1, 0 }, Slot(ItemType.Usable, 0, 0));
        Assert.Equal(5, Bag.GetNumberOfItems(ItemType.Usable, 0));

        // gold is doubled while the fortune's buff lasts; the map is unlocked in the cloud storage
        Bag.AddUsableItem(4, 15);
        Bag.AddUsableItem(7, 1);
        Assert.True(Bag.UseItem(PlayerClassType.Warrior, 0, 0));
        Bag.AddGold(10);
        Bag.RemoveGold(5);
        // The expected 30 fits 15 from the gold items, plus the 10 added counted twice as 20, less
        // the 5 removed.
        Assert.Equal(30, Bag.Gold);
        // The service's product id asset is registered before its object loads.
        Host.RegisterResource("Data/online_product_id", ScriptableObject.CreateInstance<Beldavik.OnlineProductID>());
        Host.Load(() => new GameObject("GooglePlay").AddComponent<Beldavik.GooglePlayService>());
        Beldavik.GooglePlayService.Connect();
        // The test waits at most 5 seconds of host time for the connection.
        Assert.True(Host.RunUntil(() => Beldavik.GooglePlayService.IsConnected, 5f));
        // The map is added only after connecting, and its key, North, is then read back from cloud
        // storage.
        Bag.AddUsableItem(6, 1);
        Assert.True(SaveSystem.CloudStorage.GetBool("North"));

        // a potion restores health and energy once its cooldown allows; the tonic is the ranger's alone
        Warrior.Health = 50;
        Warrior.Energy = 50;
        Host.Run(1f);
        Assert.True(Bag.UseEquippedItem(PlayerClassType.Warrior, PlayerEquipSlotType.PrimaryUsable));
        // The second use right after the first is refused within the 1 s cooldown.
        Assert.False(Bag.UseEquippedItem(PlayerClassType.Warrior, PlayerEquipSlotType.PrimaryUsable));
        // 50 + 30 health gives 80 and 50 + 20 energy gives 70, and the potions drop from 5 to 4.
        Assert.Equal((80, 70, 4), (Warrior.Health, Warrior.Energy, Bag.GetNumberOfItems(ItemType.Usable, 0)));
        // Page 1 slot 0 holds the ranger's tonic, which its class restriction refuses to the
        // warrior.
        Bag.AddUsableItem(8, 1, 1, 0);
        Assert.False(Bag.UseItem(PlayerClassType.Warrior, 1, 0));
        Bag.AddUsableItem(2, 1, 1, 1);
        Bag.AddUsableItem(3, 1, 1, 2);
        // Air is lowered to 20 through the private field, so the air potion's +40 reads as 60.
        Host.Set(PlayerController.GetInstance().GetComponent<PlayerBreathController>(), "m_airSupply", 20f);
        Assert.True(Bag.UseItem(PlayerClassType.Warrior, 1, 1) && Bag.UseItem(PlayerClassType.Warrior, 1, 2));
        // 5 is the strength potion's +5 buff on the warrior's attack power.
        Assert.Equal(5, Warrior.Stats.AttackPower);
        Assert.Equal(60f, Host.Get<float>(PlayerController.GetInstance().GetComponent<PlayerBreathController>(), "m_airSupply"));
    }

    [Fact]
    public void EquippingTakesTheClassAndLevelRulesChangesStatsAndModelAndUnequipsBackIntoTheBag()
    {
        Player();
        // The sword lands in page 0 slot 0 of the equipables.
        Bag.AddEquipableItem(1, 1);
        // The sword is restricted by class with requiredClass left at its default, and the ranger
        // is refused it.
        Assert.False(Bag.EquipItem(PlayerClassType.Ranger, PlayerEquipSlotType.Weapon, 0, 0));
        // The crown needs level 5, so the newly loaded warrior is refused.
        Assert.False(Bag.EquipItem(PlayerClassType.Warrior, PlayerEquipSlotType.Helmet, 2));
        Assert.True(Bag.EquipItem(PlayerClassType.Warrior, PlayerEquipSlotType.Weapon, 0, 0));
        // 10 and 120 are the sword's +10 attack power and +20 health on the class's 100 health.
        Assert.Equal((1, 10, 120), (Warrior.GetEquippedItem(PlayerEquipSlotType.Weapon).id, Warrior.Stats.AttackPower, Warrior.Stats.MaxHealth));
        // The model loaded from Models/Sword is parented to the warrior's class model.
        Assert.Equal(Warrior.model.transform, Warrior.weaponModels[0].transform.parent);
        // Equipping takes the sword out of its bag slot.
        Assert.Equal(-1, Bag.GetSlotID(ItemType.Equipable, 0, 0));
        // the sword is a weapon; a shield, with its own slot, is not
        Assert.True(Warrior.GetEquippedItem(PlayerEquipSlotType.Weapon).IsWeapon);
        Assert.False(new EquipableItem { type = EquipableType.Shield }.IsWeapon);

        // Unequipping puts the sword into page 0 slot 3.
        Assert.True(Bag.UnequipItem(PlayerClassType.Warrior, PlayerEquipSlotType.Weapon, 0, 3));
        // A step runs before checking that the weapon model list is empty and attack power is back
        // to 0.
        Host.Step();
        Assert.Equal((1, 0, 0), (Bag.GetSlotID(ItemType.Equipable, 0, 3), Warrior.Stats.AttackPower, Warrior.weaponModels.Count));

        // a quick slot takes a usable not in the other one
        Assert.False(Bag.EquipUsableItem(PlayerClassType.Warrior, PlayerEquipSlotType.PrimaryUsable, 1));
        // Usable 2, the strength potion, is accepted and becomes primaryUsable.
        Assert.True(Bag.EquipUsableItem(PlayerClassType.Warrior, PlayerEquipSlotType.PrimaryUsable, 2));
        Assert.Equal(2, Warrior.primaryUsable.id);
    }

    [Fact]
    public void ADeadCharacterDropsItsLootInBagsByChanceAndQuantityAndGivesGold()
    {
        Player();
        Character bandit = null;
        Host.Load(() =>
        {
            var go = new GameObject("Bandit");
            var stats = new CharacterStats();
            // 10 health, so the 100 damage below kills the bandit.
            Set(stats, "m_maxHealth", 10);
            bandit = Add<Character>(go, "m_stats", stats);
            // Fixed loot: 3 health potions and one sword.
            Add<DropLoot>(go, "m_entries", new List<DropLoot.LootEntry> {
                new DropLoot.LootEntry { itemType = ItemType.Usable, itemID = 0, quantity = 3 }, new DropLoot.LootEntry { itemType = ItemType.Equipable, itemID = 1 } });
            // A budget of 2 and a cost of 1 allow two picks: chance 100 takes item 3 twice and
            // chance 0 is not picked, so 2 + 2 = 4 of item 3. No itemType is given, and the result
            // reads as Usable 3.
            Add<DropRandomLoot>(go, "m_selectionBudget", 2, "m_entries", new List<DropRandomLoot.LootEntry> {
                new DropRandomLoot.LootEntry { itemID = 3, minQuantity = 2, maxQuantity = 2, selectionCost = 1, chance = 100 },
                new DropRandomLoot.LootEntry { itemID = 2, minQuantity = 1, maxQuantity = 1, selectionCost = 1, chance = 0 } });
            // Gold ranges over 5 and 6, and the test expects exactly 5.
            Add<DropGold>(go, "m_minGold", 5, "m_maxGold", 6);
        });
        Host.Step();
        bandit.TakeDamage(null, 100);

        var stacks = new List<string>();
        // Every item container in the scene is read, page 0 only, and each non-empty stack becomes
        // text; sorting makes the check independent of the bags' order.
        foreach (ItemContainer bag in UnityEngine.Object.FindObjectsOfType<ItemContainer>())
        {
            foreach (ItemStack stack in bag.Pages[0].items) if (stack.id >= 0) stacks.Add(stack.itemType + " " + stack.id + " x" + stack.stackSize);
        }
        stacks.Sort();
        Assert.Equal(new[] { "Equipable 1 x1", "Usable 0 x3", "Usable 3 x4" }, stacks.ToArray());
        Assert.Equal(5, Bag.Gold);
        // The gold gained also shows as the HUD's notification text.
        Assert.Equal("+5 Gold", Host.Get<Text>(UIInterface.Instance, "m_notification").text);
    }

    /// <summary>A container's or a shop's screen: its state machine, the screen with its widgets wired and the given
    /// fields, and a dialog box and a quantity popup (the screen takes the one its field names).</summary>
    static GameObject Screen<T>(string popupField, Func<GameObject, object[]> fields) where T : MenuState
    {
        return Host.Prefab("Screen", root =>
        {
            // One state machine drives three states; the screen is the start state, with the
            // dialog box and the quantity popup beside it.
            var machine = root.AddComponent<MenuStateMachine>();
            var dialog = Set(Wire(new GameObject("Dialog").AddComponent<UIDialogBox>(), root.transform), "m_id", "Dialog", "m_stateMachine", machine);
            var popup = Set(Wire(new GameObject("Quantity").AddComponent<UIQuantityPopup>(), root.transform), "m_id", "Quantity", "m_stateMachine", machine);
            // popupField decides which of the two the screen is given: m_dialogBox gets the
            // dialog, and any other name gets the quantity popup.
            var screen = Set(new GameObject("Screen").AddComponent<T>(), "m_id", "Screen", "m_numberOfSlots", 4, popupField, popupField == "m_dialogBox" ? (object)dialog : popup);
            // The canvas group is set before Wire, which leaves set fields alone, so Wire does not
            // replace it.
            Set(screen, "m_canvasGroup", screen.gameObject.AddComponent<CanvasGroup>());
            // fields receives the screen's object so that slot templates can be created under it.
            Set(Wire(screen, root.transform), fields(screen.gameObject));
            // The start state is named by the m_id that was given to the screen.
            Set(machine, "m_startState", "Screen", "m_states", new MenuState[] { screen, dialog, popup });
        });
    }

    [Fact]
    public void AChestPromptsOpensAndItsScreenMovesItemsBothWaysOneOrAllWithQuantities()
    {
        Player();
        var screen = Screen<UIItemContainerScreen>("m_quantityPopup", go => new object[] {
            "m_itemSlotTemplate", Wire(new GameObject("Slot").AddComponent<UIItemContainerSlot>(), go.transform).gameObject,
            "m_tabs", new[] { Set(new GameObject("Take").AddComponent<UIItemContainerTab>(), "m_mode", ItemContainerMode.Take),
                Set(new GameObject("Give").AddComponent<UIItemContainerTab>(), "m_mode", ItemContainerMode.Give) } });
        // Tabs are moved under the Screen object so that Transform.Find by name, which looks at
        // direct children, reaches them later.
        foreach (UIItemContainerTab tab in Host.Get<UIItemContainerTab[]>(screen.GetComponentInChildren<UIItemContainerScreen>(), "m_tabs")) tab.transform.SetParent(screen.transform.Find("Screen"), false);
        Chest chest = null;
        Host.Load(() =>
        {
            var go = new GameObject("Chest");
            // The chest sits at z 5 with a trigger collider; moving the player there brings up the
            // prompt.
            go.transform.position = new Vector3(0f, 0f, 5f);
            go.AddComponent<BoxCollider>().isTrigger = true;
            Add<ItemContainer>(go, "m_startItems", new[] { new ItemStack { itemType = ItemType.Usable, id = 0, stackSize = 3 }, new ItemStack { itemType = ItemType.Equipable, id = 1 } });
            var lid = new GameObject("Lid");
            lid.transform.SetParent(go.transform, false);
            var animator = lid.AddComponent<Animator>();
            // The lid's animator: Open and Close run 1 s each, with events at 0.5 s calling the
            // chest's handlers through ChestAnimEventHelper.
            Host.AddState(animator, "Closed");
            Host.AddState(animator, "Open", 1f);
            Host.AddAnimationEvent(animator, "Open", 0.5f, "OnChestOpened");
            Host.AddState(animator, "Close", 1f);
            Host.AddAnimationEvent(animator, "Close", 0.5f, "OnChestClosed");
            Host.AddTransition(animator, null, "Open", trigger: "Open");
            Host.AddTransition(animator, null, "Close", trigger: "Close");
            chest = Add<Chest>(go, "m_animator", animator, "m_containerUIPrefab", screen);
            Add<ChestAnimEventHelper>(lid, "m_chest", chest);
        });
        Host.Step();
        // Moving into the trigger and stepping lets the chest show its Search prompt.
        PlayerController.GetInstance().transform.position = new Vector3(0f, 0f, 5f);
        Host.Step();
        Assert.True(Host.Get<GameObject>(UIInterface.Instance, "m_interactPrompt").activeSelf);
        Assert.Equal("Search", Host.Get<Text>(UIInterface.Instance, "m_interactMessage").text);

        MobileInputAdapter.Interact();
        // One second covers the Open clip and its event at 0.5 s, after which the window exists.
        Host.Run(1f);
        var window = UnityEngine.Object.FindObjectOfType<UIItemContainerScreen>();
        var slots = Host.Get<UIItemContainerSlot[]>(window, "m_slots");
        // Slot 0 holds the chest's 3 potions; transferring opens the quantity popup, and a slider
        // value of 2 moves 2 into the bag.
        slots[0].OnPointerDown(null);
        window.TransferSelectedItem();
        var popup = UnityEngine.Object.FindObjectOfType<UIQuantityPopup>();
        Host.Get<Slider>(popup, "m_quantitySlider").value = 2;
        Host.Click(Host.Get<Button>(popup, "m_acceptButton").gameObject);
        Host.Step();
        Assert.Equal(2, Bag.GetNumberOfItems(ItemType.Usable, 0));

        // Transferring all moves the remaining potion and the sword, for 3 potions and 1 sword.
        window.TransferAll();
        Assert.Equal((3, 1), (Bag.GetNumberOfItems(ItemType.Usable, 0), Bag.GetNumberOfItems(ItemType.Equipable, 1)));
        // On the Give tab, slot 0 lists the bag's potions; giving 1 of them leaves 2.
        Host.PointerDown(window.transform.Find("Give").gameObject, Vector2.zero);
        slots[0].OnPointerDown(null);
        window.TransferSelectedItem();
        Host.Get<Slider>(popup, "m_quantitySlider").value = 1;
        Host.Click(Host.Get<Button>(popup, "m_acceptButton").gameObject);
        Host.Step();
        Assert.Equal(2, Bag.GetNumberOfItems(ItemType.Usable, 0));

        // After closing and a second for the clip, the prompt reads Search again and the lid rests
        // in Close.
        window.Close();
        Host.Run(1f);
        Assert.Equal("Search", Host.Get<Text>(UIInterface.Instance, "m_interactMessage").text);
        Assert.Equal("Close", Host.CurrentState(chest.GetComponentInChildren<Animator>()));
    }

    [Fact]
    public void TheShopSellsAtItsBuyValueAndBuysAtItsSellValueRefusingWithoutGoldOrRoom()
    {
        Player();
        var screen = Screen<UIItemShopScreen>("m_dialogBox", go => new object[] {
            "m_itemSlotTemplate", Wire(new GameObject("Slot").AddComponent<UIItemShopSlot>(), go.transform).gameObject,
            "m_tabs", new[] { Set(new GameObject("Buy").AddComponent<UIItemShopTab>(), "m_mode", UIItemShopMode.Buy),
                Set(new GameObject("Sell").AddComponent<UIItemShopTab>(), "m_mode", UIItemShopMode.Sell) } });
        foreach (UIItemShopTab tab in Host.Get<UIItemShopTab[]>(screen.GetComponentInChildren<UIItemShopScreen>(), "m_tabs")) tab.transform.SetParent(screen.transform.Find("Screen"), false);
        ItemShop shop = null;
        // Buying costs goldPrice × 1.5 and selling pays goldPrice × 0.5; the shop has one page of
        // 2 slots and starts with the sword.
        Host.Load(() => shop = Add<ItemShop>(new GameObject("Merchant"), "m_pageCount", 1, "m_slotsPerPage", 2, "m_buyValue", 1.5f, "m_sellValue", 0.5f,
            "m_screenPrefab", screen, "m_startItems", new[] { new ItemStack { itemType = ItemType.Equipable, id = 1, stackSize = 1 } }));
        shop.Open();
        Host.Step();
        var window = UnityEngine.Object.FindObjectOfType<UIItemShopScreen>();
        var slots = Host.Get<UIItemShopSlot[]>(window, "m_slots");
        var dialog = UnityEngine.Object.FindObjectOfType<UIDialogBox>();

        // With no gold, buying the 150-gold sword opens the dialog, which is then closed with its
        // OK button.
        slots[0].OnPointerDown(null);
        window.MakeTransaction();
        Assert.True(dialog.IsOpen);
        Host.Click(Host.Get<Button>(dialog, "m_okButton").gameObject);
        Bag.AddGold(200);
        slots[0].OnPointerDown(null);
        // With 200 gold the purchase goes through, leaving 200 − 150 = 50.
        window.MakeTransaction();
        Assert.Equal((50, 1), (Bag.Gold, Bag.GetNumberOfItems(ItemType.Equipable, 1)));

        // the shop takes the potions at half their price until its two slots are full
        Bag.AddUsableItem(0, 5);
        Bag.AddEquipableItem(3, 1);
        Host.PointerDown(window.transform.Find("Sell").gameObject, Vector2.zero);
        slots[0].OnPointerDown(null);
        window.MakeTransaction();
        slots[1].OnPointerDown(null);
        window.MakeTransaction();
        slots[1].OnPointerDown(null);
        window.MakeTransaction();
        Assert.True(dialog.IsOpen);
        // 105 fits 50, plus 5 for a potion (10 × 0.5), plus 50 for the sword (100 × 0.5); the
        // third sale finds both shop slots full and opens the dialog.
        Assert.Equal((105, 4, 1), (Bag.Gold, Bag.GetNumberOfItems(ItemType.Usable, 0), shop.Pages[0].items[1].id));
        Host.Click(Host.Get<Button>(dialog, "m_okButton").gameObject);
        window.Close();
    }

    [Fact]
    public void DoorsOpenWithTheirKeyAndKeepTheLockPlantsAndPickupsAreHarvestedOnceAndPromptsFollowThePlayer()
    {
        Player();
        DungeonDoor door = null;
        HealingPlant plant = null;
        GameObjectPickup pickup = null;
        Host.Load(() =>
        {
            var go = new GameObject("Door");
            go.AddComponent<BoxCollider>().isTrigger = true;
            var animator = go.AddComponent<Animator>();
            Host.AddState(animator, "Closed");
            Host.AddState(animator, "Opening");
            Host.AddTransition(animator, null, "Opening", trigger: "Open");
            // The door wants usable 5, the crypt key, and stays in Closed until its Open trigger
            // moves it to Opening.
            door = Add<DungeonDoor>(go, "m_keyID", 5, "m_requireKey", true, "m_animator", animator);
            // The plant at z 10 and the pickup at z 20 each get a trigger; the pickup's Lua
            // condition tests the Quest variable.
            plant = Add<HealingPlant>(new GameObject("Plant"), "m_onHarvest", new UnityEngine.Events.UnityEvent());
            plant.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            plant.transform.position = new Vector3(0f, 0f, 10f);
            pickup = Add<GameObjectPickup>(new GameObject("Pickup"), "m_onHarvest", new UnityEngine.Events.UnityEvent(), "condition", new Condition { luaConditions = new[] { "Variable[\"Quest\"] == 1" } });
            pickup.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            pickup.transform.position = new Vector3(0f, 0f, 20f);
        });
        Func<int> harvests = Count(plant, "m_onHarvest");
        Func<int> pickups = Count(pickup, "m_onHarvest");
        GameObject prompt = Host.Get<GameObject>(UIInterface.Instance, "m_interactPrompt");
        Text message = Host.Get<Text>(UIInterface.Instance, "m_interactMessage");
        Transform player = PlayerController.GetInstance().transform;
        Host.Step();

        // The door and the player both start at the origin, and without the key the door shows
        // Locked.
        Assert.Equal("*Locked*", message.text);
        // Interacting without the key leaves the animator in Closed and the save data locked.
        MobileInputAdapter.Interact();
        Assert.Equal("Closed", Host.CurrentState(door.GetComponent<Animator>()));
        Assert.True(((LockedDoorSaveData)door.Save(SavePass.Active)).isLocked);
        // At z 40 the player is outside every trigger, and the prompt hides.
        player.position = new Vector3(0f, 0f, 40f);
        Host.Step();
        Assert.False(prompt.activeSelf);
        // With the key in the bag the door offers Unlock; opening it uses up the key and hides the
        // prompt.
        Bag.AddUsableItem(5, 1);
        player.position = Vector3.zero;
        Host.Step();
        Assert.Equal("Unlock", message.text);
        MobileInputAdapter.Interact();
        Host.Step();
        Assert.Equal(("Opening", false, false), (Host.CurrentState(door.GetComponent<Animator>()), Bag.HasUsableItem(5), prompt.activeSelf));
        Assert.False(((LockedDoorSaveData)door.Save(SavePass.Active)).isLocked);
        // Loading save data with isLocked true locks the door again.
        door.Load(new LockedDoorSaveData { isLocked = true });
        Assert.True(((LockedDoorSaveData)door.Save(SavePass.Active)).isLocked);

        player.position = new Vector3(0f, 0f, 10f);
        Host.Step();
        Assert.Equal("Harvest", message.text);
        // The second interact is not counted: the plant is harvested once and its prompt goes
        // away.
        MobileInputAdapter.Interact();
        MobileInputAdapter.Interact();
        Assert.Equal((1, false), (harvests(), prompt.activeSelf));

        // the pickup prompts only while its condition holds
        player.position = new Vector3(0f, 0f, 20f);
        Host.Step();
        Assert.False(prompt.activeSelf);
        // After Quest is set, the player leaves the trigger and enters it again, and the prompt
        // then reads Take.
        DialogueLua.SetVariable("Quest", 1);
        player.position = new Vector3(0f, 0f, 30f);
        Host.Step();
        player.position = new Vector3(0f, 0f, 20f);
        Host.Step();
        Assert.Equal("Take", message.text);
        MobileInputAdapter.Interact();
        Assert.Equal(1, pickups());
    }

    [Fact]
    public void StartKitsFillThePlayersBagEquipmentAndPurse()
    {
        Player();
        GameObject player = PlayerController.GetGameObject();
        // mountID is -1, and the ranger and mage lists are empty, so only the warrior is given a
        // weapon.
        var kit = Add<AssignStartInventoryToPlayer>(player, "mountID", -1, "equipableItems", new[] { 2, 3 },
            "usableItems", new[] { new AssignStartInventoryToPlayer.UsableItem { id = 0, stackSize = 3 } },
            "warriorEquipment", new[] { new AssignStartInventoryToPlayer.EquipableItem { equipSlot = PlayerEquipSlotType.Weapon, id = 1 } },
            "rangerEquipment", new AssignStartInventoryToPlayer.EquipableItem[0], "mageEquipment", new AssignStartInventoryToPlayer.EquipableItem[0]);
        // The purse is a scene object of its own, and its 250 shows in the bag after the step.
        Host.Load(() => Add<AssignStartGoldToPlayer>(new GameObject("Purse"), "gold", 250));
        // FillInventory puts the crown and the bow in the bag, three health potions in one stack,
        // and the sword in the warrior's weapon slot.
        kit.FillInventory();
        Host.Step();
        Assert.Equal((3, 1, 1, 1), (Bag.GetNumberOfItems(ItemType.Usable, 0), Bag.GetNumberOfItems(ItemType.Equipable, 2), Bag.GetNumberOfItems(ItemType.Equipable, 3),
            Warrior.GetEquippedItem(PlayerEquipSlotType.Weapon).id));
        Assert.Equal(250, Bag.Gold);
    }
}
