/*
 * Exercises new games, saving and goals through a running engine: each test starts a host, drives
 * the UI with Do commands or sets manager fields directly, and then reads the singleton managers
 * for goals, hero, fleet, money, cargo, skills and port unlocks. NewGame clicks through to a
 * chapter, and LoadScene loads a scene and steps one frame so that the scene-entry goal checks run
 * before the asserts. The save test round-trips state through the save button, EngineHost.Reset
 * and the Continue button, so every value set before saving must reappear on a freshly started
 * host.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>New game and chapter select, save and continue, goals (area B).</summary>
public class GameStateTests : TestWorld
{
    private static void NewGame(int chapter)
    {
        StartHost();
        // Do runs its commands in order, and the chapter button's name is built from the number,
        // so NewGame(2) clicks chapter2Button after newGameButton.
        Do("click newGameButton", $"click chapter{chapter}Button");
    }

    private static void LoadScene(string scene)
    {
        SceneManager.LoadScene(scene);
        // Unity finishes LoadScene on the next frame, so this one step is what lets the new scene
        // start and run its goal checks.
        EngineHost.Step();
    }

    [Fact]
    public void ChoosingAChapterStartsItInItsFirstScene()
    {
        NewGame(2);
        Assert.Equal("DialogScene", Scene);
        Assert.Equal("PauloToscanelliLecture", GoalManager.Instance.GetCurrentGoalId());
        Assert.Equal("ChristopherColen", HeroManager.Instance.heroId);
        var gm = GameManager.Instance;
        Assert.Single(gm.ownedShips);
        // A new fleet starts fully crewed, with current sailors equal to the total maximum across
        // its ships, here the single ship.
        Assert.Equal(gm.GetTotalFleetMaxSailors(), gm.currentSailors);
        Assert.True(gm.money > 0);
    }

    [Fact]
    public void ContinueBringsBackTheGameSavedInPort()
    {
        NewGame(1);
        var gm = GameManager.Instance;
        // A second ship with 30 assigned sailors checks that the save keeps both ship order and
        // per-ship crew: LightSchooner, then Carrack with 30.
        gm.ownedShips.Add(new ShipInstance(Resources.Load<ShipData>("Data/Ships/Carrack")) { assignedSailors = 30 });
        // AddCargo takes the key, a count and a unit price, so 12 wine at 40 must come back with
        // an average price of 40.
        gm.AddCargo("Wine", 12, 40);
        gm.LearnSkill("ExpandProcurement");
        gm.money = 4321;
        GoalManager.Instance.CompleteGoal("FirstReturnToLisbon");
        PortUnlockManager.Instance.UnlockFeature("Lisbon", "Market");

        // Saves in port with the system UI's save button, quits, starts the program again and clicks Continue.
        LoadScene("PortScene");
        Do("click saveButton");
        // The host is rebuilt from scratch here, so only what the save file holds can reach the
        // asserts below.
        EngineHost.Reset();
        StartHost();
        Do("click continueButton");

        gm = GameManager.Instance;
        Assert.Equal("PortScene", Scene);
        Assert.Equal(4321, gm.money);
        Assert.Equal(new[] { "LightSchooner", "Carrack" }, gm.ownedShips.ConvertAll(s => s.data.name));
        Assert.Equal(30, gm.ownedShips[1].assignedSailors);
        Assert.Equal(12, gm.GetCargoCount("Wine"));
        Assert.Equal(40f, gm.cargo["Wine"].AveragePrice);
        Assert.Equal(1, gm.GetSkillLevel("ExpandProcurement"));
        Assert.Equal("FollowNewManInstructions", GoalManager.Instance.GetCurrentGoalId());
        Assert.Equal(new[] { "FirstReturnToLisbon" }, GoalManager.Instance.achievedGoals);
        Assert.Equal("GilDeAeolia", HeroManager.Instance.heroId);
        Assert.True(PortUnlockManager.Instance.IsFeatureUnlocked("Lisbon", "Market"));
        // Only the Market feature that was unlocked comes back, while Tavern stays locked.
        Assert.False(PortUnlockManager.Instance.IsFeatureUnlocked("Lisbon", "Tavern"));
    }

    [Fact]
    public void SaveMoney100000CompletesOnASceneCheckFromAHundredThousandUp()
    {
        NewGame(1);
        GoalManager.Instance.SetCurrentGoal("SaveMoney100000");
        // 99999 is one below the threshold, so loading PortScene must leave the goal current.
        GameManager.Instance.money = 99999;
        LoadScene("PortScene");
        Assert.Equal("SaveMoney100000", GoalManager.Instance.GetCurrentGoalId());

        // Any amount from 100000 up counts; the next scene load completes the goal, moves to
        // MeetLawrence1 and unlocks Lisbon's NobleDistrict.
        GameManager.Instance.money = 1000000;
        LoadScene("MarketScene");
        Assert.Equal("MeetLawrence1", GoalManager.Instance.GetCurrentGoalId());
        Assert.Contains("SaveMoney100000", GoalManager.Instance.achievedGoals);
        Assert.True(PortUnlockManager.Instance.IsFeatureUnlocked("Lisbon", "NobleDistrict"));
    }

    [Fact]
    public void SceneChecksCompleteTheLongTermGoalButNeverAGoalWithoutCondition()
    {
        NewGame(1);
        GoalManager.Instance.SetLongTermGoal("FindChina");
        // Setting currentPort to ChinaPort is enough for FindChina's check on the SeaScene load,
        // while FirstReturnToLisbon, which has no condition, must stay unachieved.
        GameManager.Instance.currentPort = "ChinaPort";
        LoadScene("SeaScene");
        Assert.Contains("FindChina", GoalManager.Instance.achievedGoals);
        Assert.DoesNotContain("FirstReturnToLisbon", GoalManager.Instance.achievedGoals);
    }

    [Fact]
    public void ANewGamesShipyardOffersNoShipAboveItsTechLevel()
    {
        NewGame(1);
        Assert.DoesNotContain(PortShipyardManager.Instance.GetShipsForPort("Seville"), s => s.ship.name == "Carrack");
    }
}
