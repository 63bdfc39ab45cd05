using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Dialogue, stories, story events, supply task and noble visits (area C).</summary>
public class StoryTests : TestWorld
{
    private static DialogueManager Dialogue => DialogueManager.Instance;
    private static GameManager Game => GameManager.Instance;
    private static GoalManager Goals => GoalManager.Instance;

    /// <summary>Lets the typewriter finish the line, then presses Return to go on.</summary>
    private static void Next() => Do("wait 4", "key Return");

    /// <summary>Starts the host and clicks New Game, which brings up the dialogue box and the other global UI.</summary>
    private static void StartNewGame()
    {
        StartHost();
        Do("click newGameButton");
    }

    /// <summary>A new game of that chapter, started as the chapter select screen would.</summary>
    private static void StartChapter(int chapter)
    {
        StartNewGame();
        Game.InitNewGame(chapter);
        EngineHost.Step();
    }

    private static void EnterNobleDistrict(string port)
    {
        Game.currentPort = port;
        SceneManager.LoadScene("NobleDistrictScene");
        EngineHost.Step();
    }

    [Fact]
    public void TwoLineDialogueAdvancesOnClickAndEndsOnce()
    {
        StartNewGame();
        int ends = 0;
        Dialogue.StartDialogue(null, new List<(string, string)> { ("A", "First line."), ("B", "Second line.") }, onComplete: () => ends++);

        Do("mouse 0 0");
        Assert.Equal("First line.", Dialogue.dialogueText.text);
        Do("mouse 0 0");
        Do("wait 2");
        Assert.Equal("Second line.", Dialogue.dialogueText.text);
        Assert.Equal(0, ends);
        Do("mouse 0 0", "mouse 0 0", "mouse 0 0");
        Assert.Equal(1, ends);
        Assert.False(Dialogue.dialoguePanel.activeSelf);
    }

    [Fact]
    public void StoryChoiceStaysOpenOnReturnAndTakesTheBranchChosen()
    {
        StartNewGame();
        StoryExecutor.Instance.StartStory(new List<StoryStep>
        {
            new StoryStep { type = "choice", text = "Ask", choices = new List<string> { "Yes", "No" } },
            new StoryStep { type = "yes", command = "SetCurrentGoal", param = "Accepted" },
            new StoryStep { type = "no", command = "SetCurrentGoal", param = "Declined" },
        });
        Do("wait 1", "key Return");
        Assert.True(Dialogue.cancelButton.gameObject.activeInHierarchy);

        // A message that takes the choice's place closes on Return, and the choice comes back after it.
        Dialogue.ShowSystemMessage("Hint");
        Do("wait 1", "key Return", "wait 1");
        Assert.Equal("Ask", Dialogue.dialogueText.text);
        Do("click CancelButton");
        Assert.Equal("Declined", Goals.currentGoalId);

        // A plain yes/no choice after the story's own button texts shows the buttons' usual texts.
        Dialogue.ShowSystemChoice("Sure?", null, null);
        Assert.Equal("确定", Dialogue.confirmButton.GetComponentInChildren<TMPro.TMP_Text>().text);
        Assert.Equal("取消", Dialogue.cancelButton.GetComponentInChildren<TMPro.TMP_Text>().text);
    }

    [Fact]
    public void LisbonTutorialWaitsForThePurchaseThenGivesTheLetter()
    {
        StartChapter(1);
        Assert.Equal("FirstReturnToLisbon", Goals.currentGoalId);
        Next(); Next();

        PortEntryHandler.HandlePortEntry("Lisbon");
        Next(); Do("wait 4");
        Assert.Equal("FollowNewManInstructions", Goals.currentGoalId);
        Assert.True(Game.marketItemRestrictionActive);

        // The market's trend hint takes the place of 「进入市场，买入葡萄酒。」, and the wine is bought before either is read;
        // the line comes back after the hint.
        Assert.Equal("进入市场，买入葡萄酒。", Dialogue.dialogueText.text);
        Dialogue.ShowSystemMessage("今天市面冷清，货卖不上价。");
        StoryEventManager.Instance.TriggerEvent("BuyItem:Wine");
        Next(); Do("wait 4");
        Assert.Equal("进入市场，买入葡萄酒。", Dialogue.dialogueText.text);
        Next(); Next();
        Assert.True(Game.HasItem("LetterFromFather"));
        Assert.False(Game.marketItemRestrictionActive);
        Assert.Equal("ReadFathersLetter", Goals.currentGoalId);

        // The letter read while 「在物品页打开父亲的信。」 is still up: the line comes back after it, and the chain goes on.
        Do("wait 4");
        Assert.Equal("在物品页打开父亲的信。", Dialogue.dialogueText.text);
        Do("click itemsButton", "click LetterFromFather", "wait 4");
        for (int i = 0; i < 10 && Dialogue.dialogueText.text != "在物品页打开父亲的信。"; i++) Do("key Return", "wait 4");
        Next();
        Assert.False(Dialogue.dialoguePanel.activeSelf);
        Assert.Equal("SaveMoney100000", Goals.currentGoalId);
    }

    [Fact]
    public void VisitingPrinceHenryWithReportAzoresCompletesIt()
    {
        StartChapter(1);
        Next(); Next();
        Goals.SetCurrentGoal("ReportAzores");
        EnterNobleDistrict("Lisbon");
        int visitEvents = 0;
        StoryEventManager.Instance.OnEvent += e => { if (e == "VisitNoble_PrinceHenry") visitEvents++; };

        Do("click NobleCard(Clone)#2");
        Assert.Equal(1, visitEvents);
        Next(); Next();
        Assert.Contains("ReportAzores", Goals.achievedGoals);
        Assert.Equal("CrossCapeBojador1", Goals.currentGoalId);
        Assert.Equal(10, Game.Reputation);
    }

    [Fact]
    public void IbrahimRihliTeachesSailControlFor500000AndRefusesWhenMoneyIsShort()
    {
        StartChapter(1);
        EnterNobleDistrict("Algiers");

        void VisitAndAgreeToPay(int money)
        {
            Game.money = money;
            Do("click NobleCard(Clone)#1");
            Next(); Next(); Next(); Next();
            Do("click ConfirmButton");
        }

        VisitAndAgreeToPay(499999);
        Assert.False(Game.HasSkill("SailControl"));
        Assert.Equal(499999, Game.money);
        Next();

        VisitAndAgreeToPay(500000);
        Assert.True(Game.HasSkill("SailControl"));
        Assert.Equal(0, Game.money);
    }

    [Fact]
    public void DeliveringIcelandSuppliesInTwoVisitsCompletesHelpIcelandTransport()
    {
        StartChapter(2);
        Next(); Next();
        EngineHost.Step();
        Assert.Equal("SeaScene", Scene);

        // GoIceland's end offers the task; accept it.
        Goals.SetCurrentGoal("GoIceland");
        Goals.CompleteGoal("GoIceland");
        Do("click ConfirmButton");
        Next();
        Assert.Equal("HelpIcelandTransport", Goals.currentGoalId);

        // Each arrival at Hofn comes from the sea; the port scene hands the arrival to PortEntryHandler.
        void ArriveAtHofnAndSubmit()
        {
            SceneManager.LoadScene("SeaScene");
            EngineHost.Step();
            SceneManager.LoadScene("DialogScene");
            EngineHost.Step();
            PortEntryHandler.HandlePortEntry("Hofn");
            Do("click ConfirmButton");
        }

        Game.AddCargo("Cheese", 60, 10);
        Game.AddCargo("Beer", 40, 10);
        Game.AddCargo("Oats", 30, 10);
        ArriveAtHofnAndSubmit();
        Assert.Equal("HelpIcelandTransport", Goals.currentGoalId);
        Assert.Equal(30, Game.GetTask("HelpIcelandTransport").requirements.Find(r => r.itemKey == "Oats").delivered);

        Game.AddCargo("Oats", 60, 10);
        Game.AddCargo("Whisky", 50, 10);
        Game.AddCargo("Coal", 40, 10);
        ArriveAtHofnAndSubmit();
        // The story's line waits for the five progress lines shown in the same frame.
        for (int i = 0; i < 5; i++) Next();
        Do("wait 4");
        Assert.Equal("物资都送到了。他们送了我一本古老的造船书。", Dialogue.dialogueText.text);
        Assert.Contains("HelpIcelandTransport", Goals.achievedGoals);
        Assert.Equal("ReportToToscanelli", Goals.currentGoalId);
        Assert.Equal(10, Game.GetCargoCount("Oats"));
        Assert.True(Game.HasItem("AncientArcticShipbuildingBook"));
        Assert.Single(Game.GetSaveData().supplyTasks);
    }

    [Fact]
    public void TheIcelandBookGivesSevilleOneCarrackHoweverOftenThePlayerArrives()
    {
        StartChapter(2);
        Goals.SetCurrentGoal("DepartFromPalos");
        Game.AddItem("AncientArcticShipbuildingBook", 1);

        PortEntryHandler.HandlePortEntry("Seville");
        Next();
        PortEntryHandler.HandlePortEntry("Seville");
        Assert.Single(PortShipyardManager.Instance.GetShipsForPort("Seville"), s => s.ship.name == "Carrack");
    }

    [Fact]
    public void NobleAboveThePlayersReputationIsRefused()
    {
        StartChapter(1);
        Goals.SetCurrentGoal("ReportGoldCoast");
        EnterNobleDistrict("Lisbon");

        Do("click NobleCard(Clone)#3", "wait 4");
        Assert.Equal("你的声望不足，无法拜访此人。", Dialogue.dialogueText.text);
        Next();
        Assert.Equal("ReportGoldCoast", Goals.currentGoalId);
    }
}
