/*
 * Tests the sea scene by starting chapter 1 at sea and then moving the ship, advancing engine time
 * and pressing keys or buttons. StartAtSea clicks New Game, calls InitNewGame(1) and steps two
 * frames before returning the ShipController singleton, and SailInto teleports the ship onto a
 * named port or event object and steps once so that its entry checks run. Time-based checks run
 * for whole days through WorldFlowManager.secondsPerDay, and dialogue is advanced with Return
 * presses counted to the lines each event shows.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The sea: sailing, time and sanity, waypoints, sea events, pirates, ports at sea (area D).</summary>
public class SeaTests : TestWorld
{
    /// <summary>Starts chapter 1 as the chapter select screen does, with one schooner and a full crew.</summary>
    private static ShipController StartAtSea()
    {
        StartHost();
        Do("click newGameButton");
        GameManager.Instance.InitNewGame(1);
        EngineHost.Step();
        EngineHost.Step();
        return ShipController.Instance;
    }

    /// <summary>
    /// GameObject.Find matches by object name, so a port's position is that of the scene object
    /// named by its key.
    /// </summary>
    private static Vector3 PortPosition(string key) => GameObject.Find(key).transform.position;

    /// <summary>Puts the ship at the centre of a port or sea event area, as sailing there would, and runs a frame.</summary>
    private static void SailInto(ShipController ship, string name)
    {
        ship.transform.position = GameObject.Find(name).transform.position;
        EngineHost.Step();
    }

    private static void PressReturn(int times)
    {
        // Each Return advances one dialogue line, so each count in the tests matches the lines
        // that step shows.
        for (int i = 0; i < times; i++) Do("key Return");
    }

    [Fact]
    public void ShipSailsTowardAClickedPointAndStopsWhenMovementIsDisabled()
    {
        var ship = StartAtSea();
        Vector3 target = ship.transform.position + new Vector3(0f, 5f, 0f);
        // The mouse command gets the world coordinates of a point 5 units above the ship.
        Do($"mouse {target.x} {target.y}");
        EngineHost.Run(1f);
        float halfway = Vector3.Distance(ship.transform.position, target);
        // After one second the ship must have moved but not arrived: between 0.5 and 4.9 of the 5
        // units remain.
        Assert.InRange(halfway, 0.5f, 4.9f);

        ship.DisableMovement();
        Vector3 stopped = ship.transform.position;
        EngineHost.Run(1f);
        // After DisableMovement the position must stay exactly the same through another second.
        Assert.Equal(stopped, ship.transform.position);
    }

    [Fact]
    public void ADayAtSeaEatsSupplyAndLowersSanityButNotWhileDecayIsLocked()
    {
        StartAtSea();
        var gm = GameManager.Instance;
        gm.supply = 10;
        EngineHost.Run(WorldFlowManager.Instance.secondsPerDay);
        // One day at sea takes supply from 10 to 8, lowers sanity to 98 and counts one day.
        Assert.Equal((8, 98f, 1), (gm.supply, gm.sanValue, gm.daysAtSea));

        WorldFlowManager.Instance.LockSanDecay(true);
        EngineHost.Run(WorldFlowManager.Instance.secondsPerDay);
        // With decay locked the next day still eats 2 supply and counts a day, but sanity stays at
        // 98.
        Assert.Equal((6, 98f, 2), (gm.supply, gm.sanValue, gm.daysAtSea));
    }

    [Fact]
    public void SanityAtZeroGoesToTheDuel()
    {
        StartAtSea();
        GameManager.Instance.sanValue = 1f;
        // A little over one day makes sure the daily drop is applied, taking sanity from 1 to zero
        // or below, which sets mutinyTriggered and loads DuelScene.
        EngineHost.Run(WorldFlowManager.Instance.secondsPerDay + 0.1f);
        Assert.True(GameManager.Instance.mutinyTriggered);
        Assert.Equal("DuelScene", Scene);
    }

    [Fact]
    public void NavigateToPortFindsThePathAndCallsBackOnArrival()
    {
        var ship = StartAtSea();
        bool arrived = false;
        ShipAutoNavigator.Instance.NavigateToPort("LasPalmas", () => arrived = true);
        Assert.True(ship.autoSailing);
        EngineHost.Run(20f);
        Assert.True(arrived);
        // Arrival counts within 0.6 units of the port object, and the port panel must be open.
        Assert.True(Vector3.Distance(ship.transform.position, PortPosition("LasPalmas")) <= 0.6f);
        Assert.True(PortUI.Instance.panel.activeSelf);
    }

    [Fact]
    public void AnExclusiveEventBlocksAnotherUntilItCompletesAndAOnceOnlyEventNeverFiresTwice()
    {
        var ship = StartAtSea();
        Do("wait 2", "key Return", "wait 2", "key Return");
        var manager = GameObject.Find("SystemDialogueEvent").GetComponent<SeaEventManager>();
        // The first event is made exclusive, and a second exclusive, once-only event is added
        // after it on the same manager.
        var madeira = (SystemDialogueEvent)manager.events[0];
        madeira.eventType = SeaEventType.Exclusive;
        var second = manager.gameObject.AddComponent<SystemDialogueEvent>();
        second.eventType = SeaEventType.Exclusive;
        second.triggerOnceImmediately = true;
        second.message = "second";
        manager.events.Add(second);

        SailInto(ship, "SystemDialogueEvent");
        // Entering the area fires only the first exclusive event, while the second waits.
        Assert.True(madeira.IsTriggered);
        Assert.False(second.IsTriggered);

        PressReturn(2);
        // Two Returns finish the first event, and only then does the second fire.
        Assert.False(madeira.IsTriggered);
        Assert.True(second.IsTriggered);
        PressReturn(2);
        EngineHost.Run(1f);
        Assert.False(DialogueManager.Instance.dialoguePanel.activeSelf);
        // Only MadeiraSighted is recorded, and the panel stays closed a second later, so the
        // second event did not fire again.
        Assert.Equal(new List<string> { "MadeiraSighted" }, GameManager.Instance.triggeredSeaEvents);
    }

    [Fact]
    public void CapeBojadorWithExploreNWCoastAfrica1CompletesItAndBringsTheShipToLisbon()
    {
        var ship = StartAtSea();
        GoalManager.Instance.SetCurrentGoal("ExploreNWCoastAfrica1");
        SailInto(ship, "CapeBojadorEvent");
        // Half a second lets the event's dialogue start; six Returns read it through, completing
        // the goal and setting ReportCapeBojador1.
        EngineHost.Run(0.5f);
        PressReturn(6);
        Assert.Contains("ExploreNWCoastAfrica1", GoalManager.Instance.achievedGoals);
        Assert.Equal("ReportCapeBojador1", GoalManager.Instance.GetCurrentGoalId());

        // The event then sails the ship home; 40 seconds is allowed for the trip, and arrival
        // counts within 0.6 units of Lisbon.
        EngineHost.Run(40f);
        Assert.True(Vector3.Distance(ship.transform.position, PortPosition("Lisbon")) <= 0.6f);
        PressReturn(4);
        Assert.False(GameObject.Find("CapeBojadorEvent").GetComponent<CapeBojadorEvent>().IsTriggered);
    }

    [Fact]
    public void PayingAPirateRansomTakesTheMoneyAndFightingLoadsTheBattleWithThePirateFleet()
    {
        var ship = StartAtSea();
        GameManager.Instance.money = 1000;
        var manager = GameObject.Find("PirateEvent").GetComponent<SeaEventManager>();
        SailInto(ship, "PirateEvent");
        // Trigger is called directly on the first pirate event, and the look output must list the
        // pirates' two LightSchooners.
        manager.events[0].Trigger(manager);
        Assert.Contains("LightSchooner × 2", Do("look"));

        Do("click payButton", "click confirmButton");
        PressReturn(2);
        // The ransom must leave between 200 and 700 of the 1000, so it cost from 300 to 800.
        Assert.InRange(GameManager.Instance.money, 200, 700);
        Assert.DoesNotContain("payButton", Do("look"));

        manager.events[0].Trigger(manager);
        Do("click fightButton");
        PressReturn(4);
        Assert.Equal("BattleScene", Scene);
        // Fighting hands the battle its enemies through the static enemyFleetComposition: two
        // LightSchooners and one CombatCaravel.
        Assert.Equal(new Dictionary<string, int> { ["LightSchooner"] = 2, ["CombatCaravel"] = 1 }, BattleManager.enemyFleetComposition);
    }

    [Fact]
    public void EscapingThePiratesBattleLandsBackInTheGulfWithNoPiratePanel()
    {
        var ship = StartAtSea();
        SailInto(ship, "PirateEvent");
        var manager = GameObject.Find("PirateEvent").GetComponent<SeaEventManager>();
        manager.events[0].Trigger(manager);
        Do("click fightButton");
        PressReturn(4);
        Do("click allRetreatButton");
        // After the retreat the battle runs in one-second slices for up to 60 seconds until the
        // scene is SeaScene again; one more second lets the return settle.
        for (int i = 0; i < 60 && Scene != "SeaScene"; i++) EngineHost.Run(1f);

        EngineHost.Run(1f);
        // The ship must come back within 1 unit of the pirate area, with the pirate panel's fight
        // button gone.
        Assert.True(Vector2.Distance(ShipController.Instance.transform.position, GameObject.Find("PirateEvent").transform.position) < 1f);
        Assert.DoesNotContain("fightButton", Do("look"));
    }

    [Fact]
    public void RecruitingSailorsTakes100EachAndRefusesWhenMoneyIsShort()
    {
        var ship = StartAtSea();
        var gm = GameManager.Instance;
        gm.currentSailors = 10;
        gm.money = 500;
        SailInto(ship, "Lisbon");

        Do("click recruitButton", "type recruitInput 6", "click recruitConfirmButton");
        // Six recruits at 100 each cost 600, more than the 500 held, so money and crew stay
        // unchanged.
        Assert.Equal((500, 10), (gm.money, gm.currentSailors));

        gm.money = 1000;
        Do("click recruitConfirmButton");
        // With 1000 the same input hires 6 for 600, leaving 400 and 16 sailors.
        Assert.Equal((400, 16), (gm.money, gm.currentSailors));
    }

    [Fact]
    public void ARecruitAmountAboveAMinimumOfThirtyCanBeTypedDigitByDigit()
    {
        var ship = StartAtSea();
        var gm = GameManager.Instance;
        gm.ownedShips.Add(new ShipInstance(Resources.Load<ShipData>("Data/Ships/Carrack")));
        gm.currentSailors = 10; // 90 short of the fleet's 100, so at least 30 are hired
        gm.money = 10000;
        SailInto(ship, "Lisbon");

        Do("click recruitButton", "type recruitInput 4");
        // Appends 5 to whatever the field holds after typing 4; ending at 55 sailors means 45 were
        // hired, so the lone 4 was not forced up to the minimum of 30 while typing.
        Do("type recruitInput " + Object.FindObjectOfType<RecruitPopup>().inputField.text + "5", "click recruitConfirmButton");
        Assert.Equal(55, gm.currentSailors);
    }

    [Fact]
    public void DockingLoadsThePortSceneWithThatPortCurrent()
    {
        var ship = StartAtSea();
        SailInto(ship, "LasPalmas");
        Do("click dockButton");
        Assert.Equal("PortScene", Scene);
        // Docking makes the port sailed into the current port.
        Assert.Equal("LasPalmas", GameManager.Instance.currentPort);
    }

    [Fact]
    public void CapeTownStaysShutUntilTheCapeOfGoodHopeUnlocksIt()
    {
        var ship = StartAtSea();
        // CapeTown starts among the save's locked ports, and sailing onto it shows no port panel.
        Assert.Contains("CapeTown", GameManager.Instance.GetSaveData().lockedPorts);
        SailInto(ship, "CapeTown");
        Assert.False(PortUI.Instance.panel.activeSelf);

        // The unlock event opens the panel one frame later while the ship is still on the port,
        // without sailing in again.
        StoryEventManager.Instance.TriggerEvent("UnlockPort:CapeTown");
        EngineHost.Step();
        Assert.True(PortUI.Instance.panel.activeSelf);
    }
}
