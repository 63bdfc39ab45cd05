/*
 * Lays out the battle: a camera, the pause manager, BattleManager with spawn points and prefabs, a
 * Canvas carrying BattleUI whose order buttons call BattleUI's own handlers, and the loot popup
 * manager. Each Build call creates new prefab objects, since Ship, HPBar, ItemPopup and
 * VictoryLoot keep no cache. Children of a prefab root are made through Make, which places them in
 * prefab space under a prefab parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// BattleScene (area F): the camera, BattleManager with its spawn points and ship/HP-bar/loot prefabs,
    /// BattleUI with its order and skill buttons, BattlePauseManager, and LootPopupManager with its item popup.
    /// </summary>
    public static class BattleScene
    {
        public static void Build()
        {
            Make.Add<Camera>("MainCamera");
            Make.Add<BattlePauseManager>("BattlePauseManager");

            var manager = Make.Add<BattleManager>("BattleManager");
            manager.battleRadius = 20f;
            manager.playerSpawnPoint = Make.Obj("PlayerSpawnPoint", manager.transform).transform;
            // position sets the world position: the player point sits at y = -8 and the enemy
            // point at y = 8, 16 units apart vertically, both parented under BattleManager.
            manager.playerSpawnPoint.position = new Vector3(0f, -8f, 0f);
            manager.enemySpawnPoint = Make.Obj("EnemySpawnPoint", manager.transform).transform;
            manager.enemySpawnPoint.position = new Vector3(0f, 8f, 0f);
            manager.battleShipPrefab = Ship();
            manager.hpBarPrefab = HPBar();
            manager.victoryLootUIPrefab = VictoryLoot();

            var canvas = Make.Canvas();
            // BattleUI sits on the Canvas object itself, and each Make.Button below passes one of
            // its methods as the listener, so "click attackButton" calls ui.OnAttack directly.
            var ui = canvas.gameObject.AddComponent<BattleUI>();
            ui.battleManager = manager;
            ui.allRetreatButton = Make.Button("allRetreatButton", canvas, ui.OnAllRetreat);
            ui.allStopButton = Make.Button("allStopButton", canvas, ui.OnAllStop);
            ui.allAttackButton = Make.Button("allAttackButton", canvas, ui.OnAllAttack);
            ui.resetButton = Make.Button("resetButton", canvas, ui.OnReset);
            ui.retreatButton = Make.Button("retreatButton", canvas, ui.OnRetreat);
            ui.stopButton = Make.Button("stopButton", canvas, ui.OnStop);
            ui.attackButton = Make.Button("attackButton", canvas, ui.OnAttack);
            ui.focusButton = Make.Button("focusButton", canvas, ui.OnFocus);
            // The five skill slots get no click listener here; each is a Button with a SkillButton
            // on the same object.
            ui.formationSkill = Skill("formationSkill", canvas);
            ui.commanderSkill1 = Skill("commanderSkill1", canvas);
            ui.commanderSkill2 = Skill("commanderSkill2", canvas);
            ui.commanderSkill3 = Skill("commanderSkill3", canvas);
            ui.deputySkill = Skill("deputySkill", canvas);

            var loot = Make.Add<LootPopupManager>("LootPopupManager");
            loot.itemPopupPrefab = ItemPopup();
        }

        private static SkillButton Skill(string name, Transform parent)
        {
            // SkillButton is added to the Button's own GameObject, so the Icon and CooldownMask
            // images become children of that one object.
            var skill = Make.Button(name, parent).gameObject.AddComponent<SkillButton>();
            skill.icon = Make.Image("Icon", skill.transform);
            skill.cooldownMask = Make.Image("CooldownMask", skill.transform);
            return skill;
        }

        /// <summary>The battle ship: sprite, click collider, FirePoint child.</summary>
        private static GameObject Ship()
        {
            var root = EngineHost.CreatePrefab("BattleShip");
            root.AddComponent<SpriteRenderer>();
            root.AddComponent<BoxCollider2D>();
            root.AddComponent<BattleShipController>();
            // Made through Make.Obj under the prefab root, so FirePoint lands in prefab space as
            // the root's child; it is not stored in any field.
            Make.Obj("FirePoint", root.transform);
            return root;
        }

        private static GameObject HPBar()
        {
            var root = EngineHost.CreatePrefab("HPBar");
            // The HP bar prefab is a root with a Slider and no children.
            root.AddComponent<Slider>();
            return root;
        }

        private static GameObject ItemPopup()
        {
            var root = EngineHost.CreatePrefab("ItemLootPopup");
            root.AddComponent<RectTransform>();
            // The RectTransform goes on the root before ItemLootPopup, which then holds references
            // to its icon, name and quantity children.
            var popup = root.AddComponent<ItemLootPopup>();
            popup.iconImage = Make.Image("Icon", root.transform);
            popup.nameText = Make.Text("ItemName", root.transform);
            popup.qtyText = Make.Text("ItemQty", root.transform);
            return root;
        }

        private static GameObject VictoryLoot()
        {
            var root = EngineHost.CreatePrefab("VictoryLootUI");
            root.AddComponent<Canvas>();
            var ui = root.AddComponent<VictoryLootUI>();
            ui.existingCargoContainer = Make.Obj("ExistingCargo", root.transform).transform;
            ui.lootContainer = Make.Obj("Loot", root.transform).transform;
            ui.capacityText = Make.Text("CapacityText", root.transform);
            ui.confirmButton = Make.Button("confirmButton", root.transform);
            ui.takeAllButton = Make.Button("takeAllButton", root.transform);
            ui.discardAllButton = Make.Button("discardAllButton", root.transform);

            // The entry is a prefab root of its own, not a child of the loot UI, and reaches
            // VictoryLootUI only through lootEntryPrefab; its add and remove buttons get no
            // listeners here.
            var entryRoot = EngineHost.CreatePrefab("VictoryLootEntry");
            var entry = entryRoot.AddComponent<VictoryLootEntry>();
            entry.iconImage = Make.Image("Icon", entryRoot.transform);
            entry.nameText = Make.Text("NameText", entryRoot.transform);
            entry.qtyText = Make.Text("QtyText", entryRoot.transform);
            entry.addButton = Make.Button("addButton", entryRoot.transform);
            entry.removeButton = Make.Button("removeButton", entryRoot.transform);
            ui.lootEntryPrefab = entryRoot;
            return root;
        }
    }
}
