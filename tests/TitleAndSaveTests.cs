/*
 * Tests the title menu and the single save slot: new game with and without an existing save, when
 * the continue button appears, and that saving writes a file only in savable scenes. Each test's
 * save folder is new and empty, so a test starts with no save unless it writes one through
 * SaveInPortThenReturnToTitle.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The title menu and the single save slot (area A).</summary>
public class TitleAndSaveTests : TestWorld
{
    private string SaveFile => Path.Combine(SaveFolder, "savegame.json");

    /// <summary>Saves through SaveManager in a savable scene, then goes back to the title.</summary>
    private static void SaveInPortThenReturnToTitle()
    {
        SceneManager.LoadScene("PortScene");
        // One step lets the loaded scene become active before saving.
        EngineHost.Step();
        SaveManager.SaveGame();
        SceneManager.LoadScene("BootScene");
        EngineHost.Step();
        // Two steps after returning to BootScene before the title menu is used.
        EngineHost.Step();
    }

    [Fact]
    public void NewGameWithoutSaveGoesToChapterSelect()
    {
        StartHost();
        Do("click newGameButton");
        Assert.Equal("ChapterSelectScene", Scene);
    }

    [Fact]
    public void NewGameWithSaveAsksToOverwriteAndCancelKeepsTheSave()
    {
        StartHost();
        SaveInPortThenReturnToTitle();
        Assert.True(File.Exists(SaveFile));

        Do("click newGameButton");
        var dialog = Object.FindObjectOfType<ConfirmDialog>();
        // The table stores line breaks as a literal backslash and n, so they are turned into real
        // newlines to match the dialog text.
        Assert.Equal(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "NewGame_OverwriteConfirm").Replace("\\n", "\n"),
            dialog.messageText.text);
        Do("click cancelButton");

        Assert.Equal("BootScene", Scene);
        Assert.True(File.Exists(SaveFile));
    }

    [Fact]
    public void ContinueShowsOnlyWithASave()
    {
        StartHost();
        Assert.DoesNotContain("continueButton", Do("look"));
        SaveInPortThenReturnToTitle();
        Assert.Contains("continueButton", Do("look"));
    }

    [Fact]
    public void SaveWritesOnlyInSavableScenes()
    {
        StartHost();
        Do("click newGameButton", "click saveButton");
        Assert.Equal("ChapterSelectScene", Scene);
        // ChapterSelectScene is not savable, so pressing save there writes no file.
        Assert.False(File.Exists(SaveFile));

        SceneManager.LoadScene("PortScene");
        EngineHost.Step();
        Do("click saveButton");
        Assert.True(File.Exists(SaveFile));
    }
}
