/*
 * Builds the sea scene at runtime. Build turns each PortData asset under Data/Ports into a
 * clickable port and adds the fixed sea waypoints. It joins ports and waypoints into one neighbor
 * graph, then creates the player ship, the camera, the Canvas UI and the sea event areas. Every
 * position goes through At, so ports, waypoints and event centers share one mapping from degrees
 * to world units. Ports and waypoints must be registered before Links is walked, because each link
 * looks up both of its ends in the same dictionary. The floating text, recruit and supply prefabs
 * sit in static fields, made on first need and reused afterwards.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// SeaScene (area D): the player's ship, the camera, the Canvas with PortUI, PirateEventUI, UI_SailingHUD
    /// and ImageHelper, the ports laid from their PortData (2 world units a degree: x longitude, y latitude),
    /// the waypoint graph and one SeaEventManager per SeaEvent class. Also the supply and recruit prefabs.
    /// </summary>
    public static class SeaScene
    {
        /// <summary>
        /// Prefabs cached for the life of the static class; each is set by its builder the first
        /// time it is null and handed out again from then on rather than rebuilt.
        /// </summary>
        private static GameObject supplyPrefab, recruitPrefab, floatingTextPrefab;

        /// <summary>
        /// Converts degrees to world units at 2 per degree, with longitude on x and latitude on y;
        /// the Gibraltar waypoint at 35.9, -5.7 lands at (-11.4, 71.8, 0).
        /// </summary>
        public static Vector3 At(float latitude, float longitude) => new Vector3(longitude * 2f, latitude * 2f, 0f);

        // Sea waypoints (name, latitude, longitude); ports are waypoints too, named by their key.
        private static readonly (string name, float lat, float lon)[] Waypoints =
        {
            ("CapeStVincent", 36.5f, -9.5f), ("Gibraltar", 35.9f, -5.7f), ("Alboran", 36.5f, -2.0f),
            ("Balearic", 39.0f, 3.5f), ("LigurianSea", 43.0f, 8.5f), ("Tyrrhenian", 40.0f, 12.0f),
            ("SicilyChannel", 37.5f, 11.5f), ("Ionian", 38.0f, 18.0f), ("Otranto", 40.5f, 19.0f),
            ("Adriatic", 43.5f, 14.5f), ("Biscay", 45.0f, -10.0f), ("Channel", 49.8f, -3.0f),
            ("DoverStrait", 51.0f, 1.5f), ("NorthSea", 55.0f, 3.0f), ("Faroes", 62.0f, -7.0f),
            ("Madeira", 33.0f, -14.0f), ("Canaries", 28.6f, -16.0f), ("Azores", 38.5f, -28.0f), ("Bojador", 26.0f, -16.0f),
            ("CapeBlanc", 20.5f, -17.5f), ("CapVert", 14.7f, -18.0f), ("CaboVerdeOut", 15.5f, -23.5f),
            ("SierraLeoneSea", 7.5f, -14.5f), ("GuineaGulf", 3.0f, -2.0f), ("CongoSea", -7.0f, 11.0f),
            ("SouthAtlantic", -22.0f, 11.0f), ("CapeTownOuter", -34.5f, 17.8f), ("Agulhas", -36.0f, 22.0f),
            ("IndianOcean", -15.0f, 55.0f), ("Ceylon", 5.0f, 80.0f), ("Malacca", 3.0f, 101.0f),
            ("SouthChinaSea", 15.0f, 113.0f), ("MidAtlantic", 26.0f, -45.0f), ("Antilles", 17.5f, -63.0f),
            ("Bahamas", 24.0f, -74.0f), ("WindwardPassage", 20.0f, -73.8f), ("CaribbeanSea", 14.0f, -74.0f),
        };

        // Two-way links of the waypoint graph. A port links to one sea point only, so a route never passes through a port.
        private static readonly string[] Links =
        {
            "Lisbon-CapeStVincent", "CapeStVincent-Biscay", "Palos-Gibraltar", "CapeStVincent-Gibraltar",
            "Seville-Gibraltar", "Gibraltar-Alboran", "Alboran-Balearic",
            "Balearic-Valencia", "Balearic-Algiers", "Balearic-LigurianSea", "LigurianSea-Genoa", "LigurianSea-Tyrrhenian",
            "Tyrrhenian-Naples", "Tyrrhenian-SicilyChannel", "SicilyChannel-Tunis",
            "SicilyChannel-Ionian", "Ionian-Otranto", "Otranto-Adriatic", "Adriatic-Venice",
            "Biscay-Channel", "Channel-DoverStrait", "DoverStrait-London", "DoverStrait-Rotterdam",
            "DoverStrait-NorthSea", "NorthSea-Faroes", "Faroes-Hofn",
            "CapeStVincent-Madeira", "Madeira-Canaries", "Canaries-LasPalmas", "Madeira-Azores", "Azores-Biscay", "Azores-MidAtlantic",
            "Madeira-MidAtlantic", "Canaries-MidAtlantic", "Canaries-Bojador", "Bojador-CapeBlanc",
            "CapeBlanc-CapVert", "CapeBlanc-CaboVerdeOut", "CapVert-CaboVerdeOut", "CaboVerdeOut-MidAtlantic",
            "CapVert-SierraLeoneSea", "SierraLeoneSea-GuineaGulf", "GuineaGulf-CongoSea", "CongoSea-SouthAtlantic",
            "SouthAtlantic-CapeTownOuter", "CapeTownOuter-CapeTown", "CapeTownOuter-Agulhas", "Agulhas-IndianOcean",
            "IndianOcean-Ceylon", "Ceylon-Malacca", "Malacca-SouthChinaSea", "SouthChinaSea-ChinaPort",
            "MidAtlantic-Antilles", "MidAtlantic-Bahamas", "Antilles-SanJuan", "Antilles-CaribbeanSea",
            "Bahamas-Nassau", "Bahamas-Havana", "Bahamas-WindwardPassage", "WindwardPassage-MontegoBay",
            "WindwardPassage-SantoDomingo", "WindwardPassage-CaribbeanSea",
            "CaribbeanSea-Cartagena", "CaribbeanSea-PanamaCity",
        };

        public static void Build()
        {
            // One lookup for both ports and sea points, keyed by name, so a link string can name
            // either kind; a sea point with the same name as a port key would replace that port's
            // entry here.
            var waypoints = new Dictionary<string, SeaWaypoint>();
            // Common parent for every port and sea point object, so the whole chart sits under one
            // hierarchy node.
            var map = Make.Obj("CityPorts").transform;
            // Each PortData asset becomes a port object with a sprite, a click collider of radius
            // 0.6 world units, a Port component holding its data, and a SeaWaypoint registered
            // under its portKey.
            foreach (var portData in Resources.LoadAll<PortData>("Data/Ports"))
            {
                var go = Make.Obj(portData.portKey, map);
                go.transform.position = At(portData.latitude, portData.longitude);
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<CircleCollider2D>().radius = 0.6f;
                go.AddComponent<Port>().portData = portData;
                waypoints[portData.portKey] = go.AddComponent<SeaWaypoint>();
                // The port's name on the chart, with where to click to sail there.
                Vector3 p = go.transform.position;
                // Prints x and y with at most one decimal: an x of -11.44 shows as -11.4 and an x
                // of 10 as 10.
                Make.Text("PortLabel", go.transform, $"{portData.portName.GetLocalizedString()} ({p.x:0.#} {p.y:0.#})");
            }
            // Sea points get only a SeaWaypoint, with no sprite, collider or label, so they take
            // part in routing but cannot be clicked.
            foreach (var (name, lat, lon) in Waypoints)
            {
                var go = Make.Obj(name, map);
                go.transform.position = At(lat, lon);
                waypoints[name] = go.AddComponent<SeaWaypoint>();
            }
            foreach (var link in Links)
            {
                // Each link splits on its one hyphen into two names, and neither waypoint name nor
                // port key may contain a hyphen for this to work.
                var ends = link.Split('-');
                // Each end is added to the other's neighbors, so the graph is undirected; both
                // names must already be in the dictionary or the indexer throws
                // KeyNotFoundException.
                waypoints[ends[0]].neighbors.Add(waypoints[ends[1]]);
                waypoints[ends[1]].neighbors.Add(waypoints[ends[0]]);
            }

            var ship = Make.Add<ShipController>("PlayerShip");
            ship.gameObject.AddComponent<ShipAutoNavigator>();
            // The ship starts at the seaSpawnPosition stored in Lisbon's PortData asset, not at
            // Lisbon's chart position from At.
            ship.transform.position = Resources.Load<PortData>("Data/Ports/PortLisbon").seaSpawnPosition;
            // An empty child of the ship, assigned as the transform the ship's popup text is
            // spawned from.
            ship.textSpawnPoint = Make.Obj("TextSpawnPoint", ship.transform).transform;
            // Built on the first Build only; later calls reuse the cached prefab.
            if (floatingTextPrefab == null) floatingTextPrefab = FloatingTextPrefab();
            ship.expUpTextPrefab = floatingTextPrefab;

            // The Camera, a Cinemachine virtual camera and CameraFollowShip all sit on this one
            // MainCamera object.
            var camera = Make.Add<Camera>("MainCamera");
            camera.gameObject.AddComponent<CinemachineVirtualCamera>();
            camera.gameObject.AddComponent<CameraFollowShip>();

            // All four UI builders parent to this one Canvas; the event managers come last and are
            // created at scene root, outside it.
            var canvas = Make.Canvas();
            BuildHud(canvas);
            BuildPortUI(canvas);
            BuildPirateUI(canvas);
            BuildImageHelper(canvas);
            BuildEvents();
        }

        private static void BuildHud(Transform canvas)
        {
            // The HUD's slider and text are children of the HUD object and are wired into its san
            // fields.
            var hud = Make.Add<UI_SailingHUD>("SailingHUD", canvas);
            hud.sanBar = Make.Add<Slider>("SanBar", hud.transform);
            hud.sanText = Make.Text("SanText", hud.transform);
        }

        private static void BuildPortUI(Transform canvas)
        {
            var ui = Make.Add<PortUI>("PortUI", canvas);
            ui.backgroundMask = Make.Image("BackgroundMask", ui.transform).gameObject;
            ui.panel = Make.Obj("PortPanel", ui.transform);
            var panel = ui.panel.transform;
            ui.portNameText = Make.Text("PortNameText", panel);
            ui.prosperityText = Make.Text("ProsperityText", panel);
            ui.dockButton = Make.Button("dockButton", panel);
            ui.supplyButton = Make.Button("supplyButton", panel);
            ui.recruitButton = Make.Button("recruitButton", panel);
            ui.sailButton = Make.Button("sailButton", panel);
            ui.tradingCenterButton = Make.Button("tradingCenterButton", panel);
            // The recruit popup is cached in this file's field, while the supply panel is fetched
            // through the public SupplyConfirmPanel, which caches it the same way.
            if (recruitPrefab == null) recruitPrefab = RecruitPopup();
            ui.supplyConfirmPrefab = SupplyConfirmPanel();
            ui.recruitPopupPrefab = recruitPrefab;
        }

        private static void BuildPirateUI(Transform canvas)
        {
            var ui = Make.Add<PirateEventUI>("PirateEventUI", canvas);
            ui.panel = Make.Obj("PiratePanel", ui.transform);
            var panel = ui.panel.transform;
            ui.descriptionText = Make.Text("PirateDescription", panel);
            // The three options map in fixed order: run to option1, pay to option2, fight to
            // option3.
            ui.option1 = Option("runButton", panel);
            ui.option2 = Option("payButton", panel);
            ui.option3 = Option("fightButton", panel);
            ui.fleetPanel = Make.Obj("FleetPanel", panel);
            ui.fleetText = Make.Text("FleetText", ui.fleetPanel.transform);
            // The confirm dialog is the shared prefab from Host, not one built in this file.
            ui.confirmDialogPrefab = Host.ConfirmDialogPrefab;
        }

        private static Button Option(string name, Transform parent)
        {
            // Each option is a button with a child text object named Label.
            var button = Make.Button(name, parent);
            Make.Text("Label", button.transform);
            return button;
        }

        private static void BuildImageHelper(Transform canvas)
        {
            var helper = Make.Add<ImageHelper>("ImageHelper", canvas);
            helper.panel = Make.Obj("ImagePanel", helper.transform);
            helper.image = Make.Image("Image", helper.panel.transform);
            helper.closeButton = Make.Button("closeImageButton", helper.panel.transform);
            // The children are wired while the panel is active, then the panel is hidden so the
            // helper starts closed.
            helper.panel.SetActive(false);
        }

        /// <summary>One SeaEventManager per SeaEvent class, over a circle of the given radius in degrees.</summary>
        private static void BuildEvents()
        {
            // The three scripted chapter-one events share this condition and the settings from
            // Scripted; the others appear by current goal id, and an empty condition always holds.
            const string ch1 = "Chapter:1";
            Event<CapeBojadorEvent>(26.1f, -14.5f, 1.5f, ch1, Scripted);
            Event<CaboVerdeWindEvent>(14.7f, -17.5f, 1f, ch1, Scripted);
            Event<CapeOfGoodHopeEvent>(-30f, 13f, 2f, ch1, Scripted);
            Event<ArguinEvent>(20.6f, -16.5f, 0.8f, "Goal:ExploreNWCoastAfrica_Arguin");
            Event<AzoresEvent>(38.5f, -28f, 2f, "Goal:ExploreAtlanticIslands");
            Event<SenegalEvent>(15.9f, -16.6f, 0.6f, "Goal:ExploreNWCoastAfrica_Senegal");
            Event<GambiaRiverEvent>(13.4f, -16.8f, 0.6f, "Goal:ExploreNWCoastAfrica_Gambia");
            Event<GuineaBissauIslandsEvent>(11.3f, -16.2f, 0.8f, "Goal:ExploreNWCoastAfrica_GuineaBissau");
            Event<SierraLeoneEvent>(8.4f, -13.4f, 0.8f, "Goal:ExploreNWCoastAfrica_SierraLeone");
            Event<GoldCoastEvent>(5f, -1.5f, 1f, "Goal:ExploreNWCoastAfrica_GoldCoast");
            Event<CongoRiverEvent>(-6f, 12f, 1f, "Goal:ExploreSWCoastAfrica_CongoRiver");
            Event<LuandaEvent>(-8.8f, 13f, 0.8f, "Goal:ExploreSWCoastAfrica_Angola");
            // Chapter 2: due west from the Canaries the crew, the mirage and the calm come one after another;
            // the ghost ship off Iceland on the way from the North Sea to Hofn; John II's storm on the way home from the west.
            Event<CalmTheCrew>(28f, -25f, 3f, "Goal:CalmTheCrew");
            Event<MirageOfAtlantic>(28f, -38f, 3f, "Goal:AtlanticHeart");
            Event<SeaWithoutWind>(28f, -52f, 3f, "Goal:SailSouthwest");
            Event<GhostShip>(63f, -12f, 2.5f, "Goal:GoIceland");
            Event<MeetJohnIIFromCarib>(37f, -14f, 3f, "Goal:ReturnToOldWorld");
            Event<EnteringNorthSeaEvent>(54f, 3f, 2f, "Goal:GoNorthEuropeClue");
            // Centered just west of the CapeStVincent waypoint and set to fire only once, showing
            // the SeaChart sprite loaded from Resources; the empty condition lets it appear
            // whatever the chapter or goal.
            Event<ShowImageEvent>(36.5f, -10.4f, 1f, "", e =>
            {
                e.eventName = "SeaChartShown";
                e.triggerOnlyOnce = true;
                e.image = Resources.Load<Sprite>("Images/SeaChart");
            });
            // Centered between the CapeStVincent and Gibraltar waypoints; the enemy fleet is three
            // ships, two LightSchooner and one CombatCaravel, and each loot entry has its own
            // maximum quantity and probability.
            Event<PirateEvent>(36.7f, -7.4f, 1.5f, "", e =>
            {
                e.eventName = "MoorishPirates";
                e.description = "一支摩尔海盗船队拦住了去路！";
                e.eventType = SeaEventType.Exclusive;
                // No encounter on entering: an even chance every 10 seconds in the gulf, so none on coming back from a battle.
                e.triggerOnceImmediately = false;
                e.triggerInterval = 10f;
                e.probabilityMultiplier = 0.5f;
                e.minRansom = 300;
                e.maxRansom = 800;
                e.fleet.Add(new PirateEvent.FleetEntry { shipId = "LightSchooner", count = 2 });
                e.fleet.Add(new PirateEvent.FleetEntry { shipId = "CombatCaravel", count = 1 });
                e.tradeItemLoots.Add(new TradeItemLoot { id = "Wine", maxQuantity = 40, probability = 0.8f });
                e.tradeItemLoots.Add(new TradeItemLoot { id = "Carpet", maxQuantity = 10, probability = 0.5f });
                e.itemLoots.Add(new ItemLoot { id = "BrassAstrolabe", maxQuantity = 1, probability = 0.5f });
            });
            // A one-time message centered near the Madeira waypoint at 33, -14, with no chapter or
            // goal condition.
            Event<SystemDialogueEvent>(33f, -13.5f, 1.5f, "", e =>
            {
                e.eventName = "MadeiraSighted";
                e.triggerOnlyOnce = true;
                e.message = "远方出现了马德拉群岛的轮廓，离加那利群岛不远了。";
            });
        }

        // The scripted events fire on entering their area, then again every 10 seconds in it, one at a time.
        private static void Scripted(SeaEvent e)
        {
            e.eventType = SeaEventType.Exclusive;
            e.triggerInterval = 10f;
        }

        private static void Event<T>(float lat, float lon, float radius, string condition, Action<T> setup = null) where T : SeaEvent
        {
            // A scene-root object named after the event class; since each call builds a new
            // manager, each event is the only entry in its manager's events list.
            var manager = Make.Add<SeaEventManager>(typeof(T).Name, null);
            manager.transform.position = At(lat, lon);
            manager.triggerArea = TriggerAreaType.Circle;
            manager.circleArea = manager.gameObject.AddComponent<CircleCollider2D>();
            // The collider radius is in world units, so the radius in degrees is doubled to match
            // At: 1.5 degrees for CapeBojadorEvent becomes 3 units.
            manager.circleArea.radius = radius * 2f;
            var e = manager.gameObject.AddComponent<T>();
            e.eventName = typeof(T).Name;
            e.appearCondition = condition;
            // Set before setup runs so that setup can override it, as the pirate event does by
            // turning it off.
            e.triggerOnceImmediately = true;
            // Setup may be null, as for the goal events, which keep the defaults set above.
            setup?.Invoke(e);
            // Added only after setup, so the manager receives the fully configured event.
            manager.events.Add(e);
        }

        private static GameObject FloatingTextPrefab()
        {
            // A prefab whose root carries both TextMeshProUGUI and FloatingText, with no children;
            // it becomes the ship's expUpTextPrefab.
            var root = EngineHost.CreatePrefab("FloatingText");
            root.AddComponent<TextMeshProUGUI>();
            root.AddComponent<FloatingText>();
            return root;
        }

        /// <summary>The supply panel PortUI (and the port's back button) instantiate under the Canvas, made once.</summary>
        public static GameObject SupplyConfirmPanel()
        {
            // Built on the first call and then returned from the cache, so every caller shares one
            // prefab.
            if (supplyPrefab == null) supplyPrefab = BuildSupplyConfirmPanel();
            return supplyPrefab;
        }

        /// <summary>
        /// Wires a tip text, a TMP input field, and confirm and cancel buttons, all direct children
        /// of the prefab root.
        /// </summary>
        private static GameObject BuildSupplyConfirmPanel() => Popup<SupplyConfirmPanel>("SupplyConfirmPanel", (panel, root) =>
        {
            panel.tipText = Make.Text("SupplyTip", root);
            panel.inputField = Make.Add<TMP_InputField>("supplyInput", root);
            panel.confirmButton = Make.Button("supplyConfirmButton", root);
            panel.cancelButton = Make.Button("supplyCancelButton", root);
        });

        /// <summary>
        /// Like the supply panel, with min and max buttons added beside confirm and cancel.
        /// </summary>
        private static GameObject RecruitPopup() => Popup<RecruitPopup>("RecruitPopup", (popup, root) =>
        {
            popup.tipText = Make.Text("RecruitTip", root);
            popup.inputField = Make.Add<TMP_InputField>("recruitInput", root);
            popup.minButton = Make.Button("recruitMinButton", root);
            popup.maxButton = Make.Button("recruitMaxButton", root);
            popup.confirmButton = Make.Button("recruitConfirmButton", root);
            popup.cancelButton = Make.Button("recruitCancelButton", root);
        });

        /// <summary>
        /// Creates a prefab root, adds component T and passes it with the root transform to wire,
        /// which fills T's fields with children of that root; the root object is returned, not the
        /// component.
        /// </summary>
        private static GameObject Popup<T>(string name, Action<T, Transform> wire) where T : Component
        {
            var root = EngineHost.CreatePrefab(name);
            wire(root.AddComponent<T>(), root.transform);
            return root;
        }
    }
}
