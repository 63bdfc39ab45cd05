/*
 * Each test drives the game through EngineHost and starts a fresh host with a chapter-1 game whose
 * fleet is replaced by ships from Data/Ships. A battle starts by setting BattleManager's static
 * enemy composition and pending loot and then loading BattleScene. The mutiny duel starts by
 * setting the mutiny flag and loading DuelScene. Frames advance with EngineHost.Step, and RunUntil
 * keeps stepping until a condition holds. The screens are worked through Do commands such as
 * "click", "mouse x y" and "look", and the tests search the text that "look" returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Fleet battle, loot, defeat and the mutiny duel (area F).</summary>
public class BattleDuelTests : TestWorld
{
    /// <summary>A new chapter-1 game at sea with the fleet given by ship ids.</summary>
    private static GameManager NewGameAtSea(params string[] ships)
    {
        // Runs a fresh host and clicks through the new-game button. InitNewGame(1) starts chapter
        // 1, and one Step then runs a frame, so a scene load that was queued has taken effect
        // before the fleet is replaced.
        StartHost();
        Do("click newGameButton");
        GameManager.Instance.InitNewGame(1);
        EngineHost.Step();
        var gm = GameManager.Instance;
        // The starting fleet is replaced outright. Resources.Load caches by path and type, so
        // ships given the same id share one ShipData asset but each gets its own ShipInstance.
        gm.ownedShips = ships.Select(id => new ShipInstance(Resources.Load<ShipData>("Data/Ships/" + id))).ToList();
        return gm;
    }

    /// <summary>What PirateEventUI sets before it loads the battle.</summary>
    private static void StartBattle(string enemyShip, int count, LootResult loot)
    {
        BattleManager.enemyFleetComposition = new Dictionary<string, int> { { enemyShip, count } };
        BattleManager.pendingLoot = loot;
        // LoadScene only records the pending scene, which is built at the start of the next frame.
        // The Step runs that frame, so the battle exists when this returns.
        SceneManager.LoadScene("BattleScene");
        EngineHost.Step();
    }

    private static void RunUntil(Func<bool> done, float seconds = 90f)
    {
        // Steps at 1/60 s per frame, so the default 90 seconds allows about 5400 frames. The
        // Assert after the loop fails the test if the condition never became true.
        for (float t = 0; t < seconds && !done(); t += 1f / 60f) EngineHost.Step();
        Assert.True(done());
    }

    /// <summary>
    /// The initializer adds to the goods dictionary that LootResult already holds rather than
    /// assigning a new one, so goods must not be null.
    /// </summary>
    private static LootResult Goods(string key, int qty) => new LootResult { goods = { [key] = qty } };

    [Fact]
    public void StrongShipBeatsWeakEnemyPaysExperienceAndOpensLoot()
    {
        var gm = NewGameAtSea("Carrack");
        StartBattle("LightSchooner", 1, Goods("Wine", 10));

        RunUntil(() => Object.FindObjectOfType<VictoryLootUI>() != null);
        Assert.InRange(HeroManager.Instance.battleExp, 30, 60);
        Assert.Single(gm.ownedShips);
        // The loot panel's quantity text starts at the full 10 bottles of Wine offered.
        Assert.Contains("text QtyText: 10", Do("look"));
    }

    [Fact]
    public void LootBeyondTheHoldTakesWhatFitsAndConfirmWritesCargo()
    {
        var gm = NewGameAtSea("Carrack");
        gm.AddCargo("Salt", 100, 5);
        StartBattle("LightSchooner", 1, Goods("Wine", 600));
        RunUntil(() => Object.FindObjectOfType<VictoryLootUI>() != null);

        // With 100 Salt aboard and the hold shown as 500, adding takes 400 of the 600 Wine offered
        // (100 + 400 = 500). Confirming then writes 400 Wine, keeps the Salt and returns to
        // SeaScene.
        Do("click addButton");
        Assert.Contains("容量：500/500", Do("look"));
        Do("click confirmButton");

        Assert.Equal("SeaScene", Scene);
        Assert.Equal(400, gm.GetCargoCount("Wine"));
        Assert.Equal(100, gm.GetCargoCount("Salt"));
    }

    [Fact]
    public void AllShipsRetreatingEndsInEscapeKeepingThem()
    {
        var gm = NewGameAtSea("CombatCaravel");
        var ship = gm.ownedShips[0];
        StartBattle("LightSchooner", 1, new LootResult());

        // With every ship retreating, the battle ends and the very same ShipInstance object is
        // still the only ship, with no loot panel.
        Do("click allRetreatButton");
        RunUntil(() => Scene == "SeaScene");
        Assert.Same(ship, gm.ownedShips.Single());
        Assert.Null(Object.FindObjectOfType<VictoryLootUI>());
    }

    /// <summary>The whole fleet holds fire, then the second ship is clicked and ordered to retreat.</summary>
    private static BattleManager RetreatSecondShip()
    {
        var manager = Object.FindObjectOfType<BattleManager>();
        var wing = manager.playerShips[1].transform.position;
        // The stub Camera maps world to screen one to one, so the ship's world x and y serve as
        // the pointer position. The click there selects the second ship for retreatButton. The
        // wait ends when playerShips has one entry, within 20 seconds.
        Do("click allStopButton", $"mouse {wing.x} {wing.y}", "click retreatButton");
        RunUntil(() => manager.playerShips.Count == 1, 20f);
        return manager;
    }

    [Fact]
    public void ShipRetreatedThenLastShipSunkEndsInEscapeKeepingTheRetreated()
    {
        var gm = NewGameAtSea("Carrack", "LightSchooner");
        var schooner = gm.ownedShips[1];
        StartBattle("LightSchooner", 1, new LootResult());
        RetreatSecondShip();

        // Either outcome ends the wait, so if the defeat screen opens instead, the following Equal
        // fails at once rather than after a timeout.
        RunUntil(() => Scene == "SeaScene" || Object.FindObjectOfType<DuelDefeatUI>() != null);
        Assert.Equal("SeaScene", Scene);
        Assert.Same(schooner, gm.ownedShips.Single());
    }

    [Fact]
    public void ShipRetreatedThenFleetWinsKeepsTheRetreated()
    {
        var gm = NewGameAtSea("Carrack", "LightSchooner");
        var ships = gm.ownedShips.ToList();
        StartBattle("LightSchooner", 1, new LootResult());
        // After the retreat, playerShips[0] is the ship left on the field. Its position is where
        // the pointer goes before attackButton.
        var flagship = RetreatSecondShip().playerShips[0].transform.position;

        Do($"mouse {flagship.x} {flagship.y}", "click attackButton");
        RunUntil(() => Object.FindObjectOfType<VictoryLootUI>() != null);
        // Assert.Equal on the lists compares element by element in order, so both ships must come
        // back in their original places.
        Assert.Equal(ships, gm.ownedShips);
    }

    [Fact]
    public void ArrowHeadGivesEveryShipItsOwnPlace()
    {
        NewGameAtSea("LightSchooner", "LightSchooner", "LightSchooner", "LightSchooner", "LightSchooner");
        StartBattle("LightSchooner", 1, new LootResult());
        var manager = Object.FindObjectOfType<BattleManager>();
        manager.playerFormation = BattleManager.FormationType.ArrowHead;

        // resetButton reassigns every ship's formationTarget for the ArrowHead set above. Five
        // distinct targets for five ships means no two share a slot.
        Do("click resetButton");
        Assert.Equal(5, manager.playerShips.Select(s => s.formationTarget).Distinct().Count());
    }

    [Fact]
    public void LosingEveryShipOpensTheDefeatScreenAndRestartStartsTheChapterAgain()
    {
        var gm = NewGameAtSea("LightSchooner");
        // Goal progress and money are changed first, so each assert after the restart shows that
        // it was put back.
        GoalManager.Instance.CompleteGoal("FirstReturnToLisbon");
        GoalManager.Instance.SetLongTermGoal("FindChina");
        gm.money = 1;
        StartBattle("Carrack", 2, new LootResult());

        RunUntil(() => Object.FindObjectOfType<DuelDefeatUI>() != null);
        Assert.Single(Object.FindObjectsOfType<DuelDefeatUI>());
        Assert.Contains("button restartButton", Do("look"));

        Do("click restartButton");
        Assert.Equal("FirstReturnToLisbon", GoalManager.Instance.GetCurrentGoalId());
        Assert.Null(GoalManager.Instance.longTermGoalId);
        Assert.Empty(GoalManager.Instance.achievedGoals);
        Assert.Equal(gm.startMoney, gm.money);
        // Restarting starts the chapter's days at sea afresh: the battle's freeze does not outlive it.
        EngineHost.Run(WorldFlowManager.Instance.secondsPerDay);
        Assert.Equal(("SeaScene", 1), (Scene, gm.daysAtSea));
    }

    /// <summary>The mutiny WorldFlowManager raises: the duel scene over the sea.</summary>
    private static (CharacterInfo hero, CharacterInfo leader) StartMutinyDuel(GameManager gm)
    {
        gm.mutinyTriggered = true;
        SceneManager.LoadScene("DuelScene");
        EngineHost.Step();
        var hero = HeroManager.Instance.info;
        var leader = DuelUiManager.Instance.enemyCharacter;
        // Zero crit chance on both sides leaves only the fixed damage in the table below.
        hero.critChance = leader.critChance = 0;
        return (hero, leader);
    }

    [Fact]
    public void DuelRoundResolvesByTheTableAndReachesTheBars()
    {
        var gm = NewGameAtSea("Carrack");
        var (hero, leader) = StartMutinyDuel(gm);
        var ui = DuelUiManager.Instance;

        Do("click startButton", "click defenseCounterButton");
        // The wait for the round ends when the first action button is interactable again, up to 10
        // seconds.
        RunUntil(() => ui.actionButtons[0].interactable, 10f);

        // Defence-counter against each of the leader's moves: (damage to hero, damage to leader).
        var table = new Dictionary<string, (int, int)>
        {
            // For example, a hero attack of 10 against a leader defence of 4 would cost the leader
            // 6 HP for 突刺.
            ["突刺"] = (1, hero.attack - leader.defense),
            ["防御反击"] = (1, 1),
            ["攻守兼备"] = (Mathf.RoundToInt(1.5f * (leader.attack - hero.defense)), 1),
        };
        // The leader's move is read back from the log line "<name> 出招：<move>". Single fails unless
        // exactly one table key appears there.
        string move = table.Keys.Single(k => ui.logText.text.Contains(leader.name.GetLocalizedString() + " 出招：" + k));
        var (toHero, toLeader) = table[move];
        // The bars are compared with maxHP minus one round's damage, so both fighters began at
        // full HP.
        Assert.Equal(hero.maxHP - toHero, ui.playerHPBar.value);
        Assert.Equal(leader.maxHP - toLeader, ui.enemyHPBar.value);
    }

    [Fact]
    public void WinningTheDuelClearsMutinyAndCostsAQuarterOfTheCrew()
    {
        var gm = NewGameAtSea("Carrack");
        gm.currentSailors = 60;
        gm.sanValue = 10f;
        var (_, leader) = StartMutinyDuel(gm);
        leader.maxHP = 1;

        Do("click startButton", "click balancedButton");
        RunUntil(() => Scene == "SeaScene", 10f);

        Assert.False(gm.mutinyTriggered);
        // The expected crew is 60 − 80 / 4 = 60 − 20 = 40 sailors.
        Assert.Equal(60 - 80 / 4, gm.currentSailors);
        // SAN rises from 10 by half of sanMax; for example, a sanMax of 100 would give 10 + 50 =
        // 60.
        Assert.Equal(10f + gm.sanMax / 2f, gm.sanValue);
    }
}
