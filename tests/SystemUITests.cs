/*
 * Tests the system UI by driving the host with typed commands ("click", "look", "key", "type") and
 * reading back the text lines that "look" prints or the components the pages hold. Each test
 * except the dropdown one begins with StartGame, then edits GameManager state directly before
 * opening a page. Expected strings come from the localization tables through L, so the checks
 * follow whichever locale is active. Timed behaviour such as hints and music fades is checked by
 * advancing the engine with EngineHost.Run.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The system pages, items, language, hints, audio and the dropdown sample (area G).</summary>
public class SystemUITests : TestWorld
{
    /// <summary>New game from the title (which spawns the system UI), then chapter 1's state as the chapter select screen's start gives it.</summary>
    private static GameManager StartGame()
    {
        StartHost();
        Do("click newGameButton");
        // Overwrites the fresh new-game state with a chapter-1 save whose hero comes from
        // ChapterDatabase.Meta[1].
        GameManager.Instance.LoadFromSaveData(new SaveData { currentChapterIndex = 1, heroId = ChapterDatabase.Meta[1].heroId });
        return GameManager.Instance;
    }

    /// <summary>
    /// Passes the format arguments through, so the expected text is built from the same numbers the
    /// page should print.
    /// </summary>
    private static string L(string table, string key, params object[] args) =>
        LocalizationSettings.StringDatabase.GetLocalizedString(table, key, args);

    /// <summary>
    /// The true argument includes inactive children, so a page's component is found even while its
    /// object is hidden.
    /// </summary>
    private static T Page<T>() where T : Component => SystemUIManager.Instance.GetComponentInChildren<T>(true);

    [Fact]
    public void FleetPageListsEachOwnedShipAndTheFleetTotals()
    {
        var gm = StartGame();
        gm.ownedShips.Add(new ShipInstance(Resources.Load<ShipData>("Data/Ships/LightSchooner")) { assignedSailors = 12 });
        gm.ownedShips.Add(new ShipInstance(Resources.Load<ShipData>("Data/Ships/Carrack")) { assignedSailors = 40 });
        gm.currentSailors = 52;

        // Do concatenates the output of each command, so page holds whatever "look" printed after
        // the fleet page opened.
        string page = Do("click fleetButton", "look");

        Assert.Contains("text Name: " + L("Ships", "LightSchooner"), page);
        Assert.Contains("text Name: " + L("Ships", "Carrack"), page);
        // The second argument of each total is written as a sum of one figure per owned ship: 150
        // + 500 for cargo and 20 + 80 for sailors.
        Assert.Contains("text Sailors: " + L("UITexts", "Label_Sailors", 40, 80), page);
        Assert.Contains("text TotalCargoText: " + L("UITexts", "Label_TotalCargo", 150 + 500), page);
        Assert.Contains("text TotalSailorsText: " + L("UITexts", "Label_TotalSailors", 52, 20 + 80), page);
        Assert.Contains("text FleetCountText: " + L("UITexts", "Label_FleetCount", 2, 5), page);
    }

    [Fact]
    public void CargoPageShowsAveragePriceAndTotals()
    {
        var gm = StartGame();
        gm.ownedShips.Add(new ShipInstance(Resources.Load<ShipData>("Data/Ships/LightSchooner")));
        // Two purchases: 10 at 30 (300) plus 5 at 36 (180) give 15 units costing 480, so the
        // average is 480 / 15 = 32.
        gm.AddCargo("Cheese", 10, 30);
        gm.AddCargo("Cheese", 5, 36);

        string page = Do("click cargoButton", "look");

        Assert.Contains("text Quantity: 15", page);
        Assert.Contains("text AvgPrice: 32", page);
        Assert.Contains("text Total: 480", page);
        // The 150 is the same schooner figure that the fleet test sums as cargo; it is the only
        // ship added here.
        Assert.Contains("text TotalQuantityText: " + L("UITexts", "Cargo_TotalQuantity", 15, 150), page);
        Assert.Contains("text TotalCostText: " + L("UITexts", "Cargo_TotalCost", 480), page);
    }

    [Fact]
    public void CharacterPagePutsEachLearnedSkillUnderItsType()
    {
        var gm = StartGame();
        gm.LearnSkill("ExpandProcurement");
        // Learning the same skill twice is expected to raise it to Lv.2, not to add a second slot.
        gm.LearnSkill("ExpandProcurement");
        gm.LearnSkill("SailControl");

        Do("click characterButton");
        var page = Page<CharacterPageManager>();

        // Joins the name and level of every SkillSlot under a container; an empty container yields
        // "".
        string Slots(Transform container) => string.Join(",", container.gameObject.GetComponentsInChildren<SkillSlot>().Select(s => s.nameText.text + " " + s.levelText.text));
        Assert.Equal(L("UITexts", "Skill_SailControl") + " Lv.1", Slots(page.adventureSkillContainer));
        Assert.Equal(L("UITexts", "Skill_ExpandProcurement") + " Lv.2", Slots(page.tradeSkillContainer));
        Assert.Equal("", Slots(page.battleSkillContainer));
    }

    [Fact]
    public void ReadingTheLetterFirstCompletesItsGoalThenOnlyOpensTheDetailPanel()
    {
        var gm = StartGame();
        GoalManager.Instance.SetCurrentGoal("ReadFathersLetter");
        gm.AddItem("LetterFromFather", 1);   // as the story that hands it over does

        // On the first read the letter opens a dialogue instead of the detail panel.
        Do("click itemsButton", "click LetterFromFather");
        var detail = ItemDetailPanel.Instance;
        Assert.True(DialogueManager.Instance.dialoguePanel.activeSelf);
        Assert.False(detail.panel.activeSelf);
        Do("key Return", "key Return");   // finish the line, then close it

        Assert.Contains("ReadFathersLetter", GoalManager.Instance.achievedGoals);
        // Completing the letter goal moves the current goal on to SaveMoney100000 and sets the
        // long-term goal.
        Assert.Equal("SaveMoney100000", GoalManager.Instance.currentGoalId);
        Assert.Equal("FindChina", GoalManager.Instance.longTermGoalId);
        Assert.True(detail.panel.activeSelf);
        Assert.Equal(L("Items", "LetterFromFather_Name"), detail.nameText.text);
        Assert.Contains(L("UITexts", "Log_ReadFathersLetter"), Do("click logButton", "look"));

        // On the second read the dialogue is skipped and only the detail panel opens.
        Do("click itemsButton", "click LetterFromFather");
        Assert.False(DialogueManager.Instance.dialoguePanel.activeSelf);
        Assert.True(ItemDetailPanel.Instance.panel.activeSelf);
        // Only one log entry exists, so the second read did not log again.
        Assert.Single(gm.eventLogs);
    }

    [Fact]
    public void SwitchingToEnglishChangesALocalizedText()
    {
        StartGame();
        Assert.Contains("text MoneyText: 金钱：0", Do("click characterButton", "look"));
        // The character page is clicked again after switching so its money text is redrawn in
        // English.
        Assert.Contains("text MoneyText: Gold: 0", Do("click englishButton", "click characterButton", "look"));
    }

    [Fact]
    public void TwoHintsQueueAndShowOneAfterTheOther()
    {
        StartGame();
        GlobalHintManager.Instance.ShowHint("Chapter2End");
        GlobalHintManager.Instance.ShowHint("WestIndiesTavernOpened");
        var text = GlobalHintManager.Instance.GetComponentInChildren<TMP_Text>();

        // After 3 seconds the first hint is on screen; one more second later the queued hint has
        // replaced it.
        EngineHost.Run(3f);
        Assert.Equal(L("SystemHints", "Chapter2End"), text.text);
        EngineHost.Run(1f);
        Assert.Equal(L("SystemHints", "WestIndiesTavernOpened"), text.text);
    }

    [Fact]
    public void BgmChangesWithTheSceneAndASavedVolumeComesBackOnStart()
    {
        StartGame();
        // 2.5 seconds lets the scene music start before its clip is checked.
        EngineHost.Run(2.5f);
        Assert.Equal("BGM_Title", AudioManager.Instance.bgmSource.clip.name);

        SceneManager.LoadScene("PortScene");
        EngineHost.Run(2.5f);
        Assert.Equal("BGM_Port", AudioManager.Instance.bgmSource.clip.name);
        Assert.True(AudioManager.Instance.bgmSource.isPlaying);

        Do("click volumeDownButton", "click volumeDownButton", "click saveButton");
        // Starting the host again reads the settings saved in the same SaveFolder, so the volumes
        // lowered by the two clicks come back as 0.8.
        StartHost();
        Assert.Equal(0.8f, AudioManager.Instance.bgmVolume, 3);
        Assert.Equal(0.8f, AudioManager.Instance.sfxVolume, 3);
    }

    [Fact]
    public void ASceneBgmFadesInToItsOwnVolume()
    {
        StartGame();
        var audio = AudioManager.Instance;
        int port = audio.sceneBGMs.FindIndex(e => e.sceneName == "PortScene");
        var entry = audio.sceneBGMs[port];
        entry.volume = 0.5f;
        // The edited entry is written back into the list so the change holds even if entries are
        // value types.
        audio.sceneBGMs[port] = entry;

        SceneManager.LoadScene("PortScene");
        EngineHost.Run(2.5f);
        // After 2.5 seconds the fade has ended at the entry's own 0.5, not at the global volume.
        Assert.Equal(0.5f, audio.bgmSource.volume, 3);
    }

    [Fact]
    public void DropdownSampleReportsNoSelectionUntilOneIsMade()
    {
        // Only the title is needed, since the sample is reached from there.
        StartHost();
        Assert.Contains("Error: Please make a selection", Do("click dropdownSampleButton", "look"));

        // After choosing option 2, the sample reports that selection instead of the error.
        Assert.Contains("Selected values: / 0 - 2", Do("type DropdownWithPlaceholder 2", "click dropdownSampleButton", "look"));
    }
}
