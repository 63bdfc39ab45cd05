/*
 * Builds the system menu prefab and the tooltip prefab in code. Create puts a Canvas and
 * SystemUIManager on one root and registers each page through AddPage. AddPage hides the page and
 * pairs it with a new bar button in manager.pages. Create then wires the log manager and the
 * close, language, save and volume controls. Each page builder makes its manager component, its
 * text and container children, and the entry prefab that manager clones. The log page must stay
 * the last one added, since its button is read back as the final element of pages.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// The SystemUI prefab: a Canvas with SystemUIManager, LanguageSwitcher and LogPageManager, the bar of
    /// buttons (a button per page, close, language, save, volume) and the character, fleet, cargo, items and
    /// log pages (inactive until opened), each with the entry prefab its manager instantiates. And the
    /// tooltip prefab (area G).
    /// </summary>
    public static class SystemUI
    {
        public static GameObject Create()
        {
            var root = EngineHost.CreatePrefab("SystemUI");
            root.AddComponent<Canvas>();
            var t = root.transform;   // the RectTransform the Canvas brings
            var manager = root.AddComponent<SystemUIManager>();
            manager.languageSwitcher = root.AddComponent<LanguageSwitcher>();

            // The order of these calls sets the order of manager.pages: character, fleet, cargo,
            // items, then log.
            AddPage(manager, "characterButton", CharacterPage(t));
            AddPage(manager, "fleetButton", FleetPage(t));
            AddPage(manager, "cargoButton", CargoPage(t));
            AddPage(manager, "itemsButton", ItemsPage(t));
            // The log page is a plain object with no page manager of its own; LogPageManager goes
            // on the root instead.
            var logPage = AddPage(manager, "logButton", Make.Obj("LogPage", t));
            var log = root.AddComponent<LogPageManager>();
            // ^1 is the PageButton that AddPage just appended for the log page, so the log manager
            // uses the same button as the page bar.
            log.openButton = manager.pages[^1].button;
            log.logListParent = Make.Obj("LogList", logPage.transform).transform;
            // The field holds the LogEntry text object, which is a child of the LogEntryPrefab
            // root, not that root itself.
            log.logEntryPrefab = Make.Text("LogEntry", EngineHost.CreatePrefab("LogEntryPrefab").transform).gameObject;

            // These controls are parented to the root directly, beside the page buttons.
            manager.closeButton = Make.Button("closeButton", t);
            manager.englishButton = Make.Button("englishButton", t);
            manager.chineseButton = Make.Button("chineseButton", t);
            manager.saveButton = Make.Button("saveButton", t);
            manager.volumeDownButton = Make.Button("volumeDownButton", t);
            manager.volumeUpButton = Make.Button("volumeUpButton", t);
            manager.volumeText = Make.Text("VolumeText", t);
            return root;
        }

        /// <summary>
        /// A prefab root holding only TooltipManager, with no children.
        /// </summary>
        public static GameObject Tooltip()
        {
            var root = EngineHost.CreatePrefab("TooltipManager");
            root.AddComponent<TooltipManager>();
            return root;
        }

        private static GameObject AddPage(SystemUIManager manager, string buttonName, GameObject page)
        {
            // Every page starts hidden; its bar button is created under the manager's root object
            // and stored with the page.
            page.SetActive(false);
            manager.pages.Add(new SystemUIManager.PageButton { button = Make.Button(buttonName, manager.transform), page = page });
            return page;
        }

        private static GameObject CharacterPage(Transform parent)
        {
            var page = Make.Obj("CharacterPage", parent);
            var p = page.transform;
            var c = page.AddComponent<CharacterPageManager>();
            c.portraitImage = Make.Image("Portrait", p);
            c.nameText = Make.Text("NameText", p);
            c.moneyText = Make.Text("MoneyText", p);
            c.reputationText = Make.Text("ReputationText", p);
            c.adventureExpText = Make.Text("AdventureExpText", p);
            c.tradeExpText = Make.Text("TradeExpText", p);
            c.battleExpText = Make.Text("BattleExpText", p);
            c.hpText = Make.Text("HPText", p);
            c.attackText = Make.Text("AttackText", p);
            c.defenseText = Make.Text("DefenseText", p);
            c.critText = Make.Text("CritText", p);
            c.adventureSkillContainer = Make.Obj("AdventureSkills", p).transform;
            c.tradeSkillContainer = Make.Obj("TradeSkills", p).transform;
            c.battleSkillContainer = Make.Obj("BattleSkills", p).transform;

            // A separate prefab root with icon, name and level children, assigned as the page's
            // single skillSlotPrefab.
            var slot = EngineHost.CreatePrefab("SkillSlot");
            var s = slot.AddComponent<SkillSlot>();
            s.icon = Make.Image("Icon", slot.transform);
            s.nameText = Make.Text("SkillName", slot.transform);
            s.levelText = Make.Text("SkillLevel", slot.transform);
            c.skillSlotPrefab = slot;
            return page;
        }

        private static GameObject FleetPage(Transform parent)
        {
            var f = Make.Add<FleetPageManager>("FleetPage", parent);
            f.fleetListParent = Make.Obj("FleetList", f.transform).transform;
            f.totalCargoText = Make.Text("TotalCargoText", f.transform);
            f.totalSailorsText = Make.Text("TotalSailorsText", f.transform);
            f.fleetCountText = Make.Text("FleetCountText", f.transform);
            f.fleetShipEntryPrefab = Entry("FleetShipEntry");
            // Fleet entries keep their four texts under a Details child, while cargo entries hold
            // theirs directly on the root beside Icon.
            Texts(Make.Obj("Details", f.fleetShipEntryPrefab.transform).transform, "Name", "Durability", "Cargo", "Sailors");
            return f.gameObject;
        }

        private static GameObject CargoPage(Transform parent)
        {
            var c = Make.Add<CargoPageManager>("CargoPage", parent);
            c.contentParent = Make.Obj("CargoList", c.transform).transform;
            c.totalQuantityText = Make.Text("TotalQuantityText", c.transform);
            c.totalCostText = Make.Text("TotalCostText", c.transform);
            c.cargoEntryPrefab = Entry("CargoEntry");
            Texts(c.cargoEntryPrefab.transform, "Name", "Quantity", "AvgPrice", "Total");
            return c.gameObject;
        }

        /// <summary>A list entry prefab with its Icon; the texts are added by the caller.</summary>
        private static GameObject Entry(string name)
        {
            var entry = EngineHost.CreatePrefab(name);
            Make.Image("Icon", entry.transform);
            return entry;
        }

        private static void Texts(Transform parent, params string[] names)
        {
            // One text child per name, created in the given order.
            foreach (var name in names) Make.Text(name, parent);
        }

        private static GameObject ItemsPage(Transform parent)
        {
            var page = Make.Obj("ItemsPage", parent);
            var items = page.AddComponent<ItemPageManager>();
            items.itemListParent = Make.Obj("ItemList", page.transform).transform;

            items.itemCardPrefab = Entry("ItemCard");
            // ItemCard sits on the card root, next to the Icon child and the Name and Quantity
            // texts added below.
            items.itemCardPrefab.AddComponent<ItemCard>();
            Texts(items.itemCardPrefab.transform, "Name", "Quantity");

            // The detail component is on the page object, but the panel it shows is a child that
            // starts hidden.
            var detail = page.AddComponent<ItemDetailPanel>();
            detail.panel = Make.Obj("DetailPanel", page.transform);
            detail.panel.SetActive(false);
            var d = detail.panel.transform;
            detail.icon = Make.Image("Icon", d);
            detail.nameText = Make.Text("ItemNameText", d);
            detail.descriptionText = Make.Text("DescriptionText", d);
            detail.quantityText = Make.Text("QuantityText", d);
            detail.closeButton = Make.Button("closeDetailButton", d);
            return page;
        }
    }
}
