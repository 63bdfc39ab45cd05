/*
 * Registers the ordered story goals for one chapter with the GoalManager singleton.
 * RegisterAllGoals checks that the manager exists and then runs the registration method for
 * chapter 1 or chapter 2. Each Goal carries an id, a lambda that looks up its description text, an
 * optional prerequisite id, the scenes it is checked in, an optional condition and an onComplete
 * callback. The goals form a chain: most onComplete callbacks name the next goal through
 * SetCurrentGoal and also log events, add reputation, unlock port features or start stories. The
 * callbacks read the manager singletons when a goal completes, not when it is registered, so those
 * managers must exist by then.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

/// <summary>
/// Holds no fields of its own; every piece of state it touches lives in the GoalManager,
/// GameManager and other manager singletons it calls.
/// </summary>
public static class GoalRegistry
{
    /// <summary>
    /// Entry point for one chapter, and it must run after GoalManager.Instance has been set. Only
    /// chapters 1 and 2 register anything. For example, chapterIndex 3 or 0 logs a warning and
    /// registers no goals.
    /// </summary>
    public static void RegisterAllGoals(int chapterIndex)
    {
        // Without this guard, the registration methods would dereference a null manager on their
        // first RegisterGoal call, so this logs an error and returns with nothing registered.
        if (GoalManager.Instance == null)
        {
            Debug.LogError("[GoalRegistry] GoalManager 未初始化！");
            return;
        }

        // Each case registers one whole chapter in a single call, so the dispatch never leaves a
        // chapter half-registered.
        switch (chapterIndex)
        {
            case 1:
                RegisterChapter1Goals();
                break;
            case 2:
                RegisterChapter2Goals();
                break;
            // An unknown chapter is treated as a warning, not an error, and the caller goes on
            // with an empty goal set.
            default:
                Debug.LogWarning($"[GoalRegistry] 当前章节 {chapterIndex} 没有定义任何目标！");
                break;
        }
    }

    /// <summary>
    /// Builds a linear chain of chapter 1 goals, each naming the one before it as
    /// prerequisiteGoalId. Prerequisites are always registered earlier in this method, and most
    /// onComplete callbacks move the manager on by naming the next id. FindChina, at the end,
    /// stands outside the chain.
    /// </summary>
    private static void RegisterChapter1Goals()
    {
        // The local gm is used only for registration; the callbacks below call
        // GoalManager.Instance again, so they use whatever instance exists when a goal completes.
        GoalManager gm = GoalManager.Instance;

        // The head of the chapter 1 chain has no prerequisite and no condition. descriptionFunc is
        // a lambda, so the text is looked up each time it is called rather than once here.
        gm.RegisterGoal(new Goal
        {
            id = "FirstReturnToLisbon",
            descriptionFunc = () => GetChapter1Text("Goal_FirstReturnToLisbon_Desc"),
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                // A goal id passed to SetCurrentGoal must match, character for character, an id
                // registered in this method; here it is the next goal below.
                GoalManager.Instance.SetCurrentGoal("FollowNewManInstructions");
            }
        });
        // Completing this goal makes the light schooner available in Lisbon before it moves to the
        // letter goal.
        gm.RegisterGoal(new Goal
        {
            id = "FollowNewManInstructions",
            descriptionFunc = () => GetChapter1Text("Goal_FollowNewManInstructions_Desc"),
            prerequisiteGoalId = "FirstReturnToLisbon",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                // Resources.Load takes a path relative to a Resources folder, without a file
                // extension, and loads the ShipData asset at the moment the goal completes.
                PortShipyardManager.Instance.AddShipForPort("Lisbon", Resources.Load<ShipData>("Data/Ships/LightSchooner"), 100);
                GoalManager.Instance.SetCurrentGoal("ReadFathersLetter");
            }
        });
        // Has no condition; it only moves on to the first saving goal.
        gm.RegisterGoal(new Goal
        {
            id = "ReadFathersLetter",
            descriptionFunc = () => GetChapter1Text("Goal_ReadFathersLetter_Desc"),
            prerequisiteGoalId = "FollowNewManInstructions",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GoalManager.Instance.SetCurrentGoal("SaveMoney100000");
            }
        });
        // One of only two chapter 1 chain goals with a condition, and checked only in the three
        // listed scenes. The comparison is inclusive: money 99,999 fails and 100,000 passes.
        gm.RegisterGoal(new Goal
        {
            id = "SaveMoney100000",
            descriptionFunc = () => GetChapter1Text("Goal_SaveMoney100000_Desc"),
            prerequisiteGoalId = "ReadFathersLetter",
            checkScenes = new[] { "SeaScene", "PortScene", "MarketScene" },
            condition = () => GameManager.Instance.money >= 100000,
            onComplete = () =>
            {
                // The next goal is set first. The rewards then unlock NobleDistrict in two ports,
                // Lisbon and Algiers, and finish with a hint and a localized system message.
                GoalManager.Instance.SetCurrentGoal("MeetLawrence1");
                GameManager.Instance.AddEventLog("Log_SaveMoney100000");
                PortUnlockManager.Instance.UnlockFeature("Lisbon", "NobleDistrict");
                PortUnlockManager.Instance.UnlockFeature("Algiers", "NobleDistrict");
                GlobalHintManager.Instance.ShowHint("UnlockFeatureLisbonNobleDistrict");
                DialogueManager.Instance.ShowSystemMessage(GetChapter1Text("Msg_SaveMoney100000"));
            }
        });
        // A plain step between the two saving goals; no condition and no rewards.
        gm.RegisterGoal(new Goal
        {
            id = "MeetLawrence1",
            descriptionFunc = () => GetChapter1Text("Goal_MeetLawrence1_Desc"),
            prerequisiteGoalId = "SaveMoney100000",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GoalManager.Instance.SetCurrentGoal("SaveMoney1000000");
            }
        });
        // Same pattern as SaveMoney100000, with a threshold ten times higher (1,000,000) and the
        // same three scenes.
        gm.RegisterGoal(new Goal
        {
            id = "SaveMoney1000000",
            descriptionFunc = () => GetChapter1Text("Goal_SaveMoney1000000_Desc"),
            prerequisiteGoalId = "MeetLawrence1",
            checkScenes = new[] { "SeaScene", "PortScene", "MarketScene" },
            condition = () => GameManager.Instance.money >= 1000000,
            onComplete = () =>
            {
                // Unlike the first saving goal, this reward unlocks nothing; it logs, shows a
                // message and moves on.
                GoalManager.Instance.SetCurrentGoal("MeetLawrence2");
                GameManager.Instance.AddEventLog("Log_SaveMoney1000000");
                DialogueManager.Instance.ShowSystemMessage(GetChapter1Text("Msg_SaveMoney1000000"));
            }
        });
        // Completing this goal stocks the Lisbon shipyard before the exploration part of the
        // chapter begins.
        gm.RegisterGoal(new Goal
        {
            id = "MeetLawrence2",
            descriptionFunc = () => GetChapter1Text("Goal_MeetLawrence2_Desc"),
            prerequisiteGoalId = "SaveMoney1000000",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                // Three caravel assets are added one after another with the same port and the same
                // trailing value; the hint follows only after all three.
                PortShipyardManager.Instance.AddShipForPort("Lisbon", Resources.Load<ShipData>("Data/Ships/CommercialCaravel"), 100);
                PortShipyardManager.Instance.AddShipForPort("Lisbon", Resources.Load<ShipData>("Data/Ships/AdventureCaravel"), 100);
                PortShipyardManager.Instance.AddShipForPort("Lisbon", Resources.Load<ShipData>("Data/Ships/CombatCaravel"), 100);
                GlobalHintManager.Instance.ShowHint("LisbonShipyardUpdated");
                GoalManager.Instance.SetCurrentGoal("ExploreNWCoastAfrica1");
            }
        });
        // The following goals alternate between an exploration goal, which logs a discovery, and a
        // report goal, which usually adds reputation. Each names the next goal in its onComplete.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreNWCoastAfrica1",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreNWCoastAfrica1_Desc"),
            prerequisiteGoalId = "MeetLawrence2",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GameManager.Instance.AddEventLog("Log_Discover_Bojador");
                GoalManager.Instance.SetCurrentGoal("ReportCapeBojador1");
            }
        });
        // This first report goal logs but gives no reputation, unlike the later report goals.
        gm.RegisterGoal(new Goal
        {
            id = "ReportCapeBojador1",
            descriptionFunc = () => GetChapter1Text("Goal_ReportCapeBojador1_Desc"),
            prerequisiteGoalId = "ExploreNWCoastAfrica1",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_Report_Bojador");
                GoalManager.Instance.SetCurrentGoal("ExploreAtlanticIslands");
            }
        });
        // Moves the route out to the Atlantic islands before the Bojador crossing.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreAtlanticIslands",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreAtlanticIslands_Desc"),
            prerequisiteGoalId = "ReportCapeBojador1",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_Discover_Azores");
                GoalManager.Instance.SetCurrentGoal("ReportAzores");
            }
        });
        // Reputation rewards in chapter 1 come only from report goals: 10 here and for
        // ReportCapeBojador2, ReportArguin and ReportCapeVerde, 40 each for ReportSierraLeone and
        // ReportGoldCoast, and 100 for ReportCapeOfGoodHope, 220 in all.
        gm.RegisterGoal(new Goal
        {
            id = "ReportAzores",
            descriptionFunc = () => GetChapter1Text("Goal_ReportAzores_Desc"),
            prerequisiteGoalId = "ExploreAtlanticIslands",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_Report_Azores");
                GoalManager.Instance.SetCurrentGoal("CrossCapeBojador1");
                // Reputation is added after the next goal is set, so the order here has the goal
                // switch happen first.
                GameManager.Instance.AddReputation(10);
            }
        });
        // The only goal in the chain whose onComplete sets no current goal. It only starts a
        // story, and CrossCapeBojador2 still lists this goal as its prerequisite.
        gm.RegisterGoal(new Goal
        {
            id = "CrossCapeBojador1",
            descriptionFunc = () => GetChapter1Text("Goal_CrossCapeBojador1_Desc"),
            prerequisiteGoalId = "ReportAzores",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                // The chapter comes from GameManager.currentChapterIndex when the goal completes,
                // not from the chapterIndex given to RegisterAllGoals. The chapterFolder then
                // picks which story folder GetStory reads from.
                ChapterMeta currentMeta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
   			    List<StoryStep> steps = StoryDatabase.GetStory("cross_cape_bojador", currentMeta.chapterFolder);
   			    // The story steps for the crossing are handed to the executor here; nothing in
   			    // this callback waits for them to finish.
   			    StoryExecutor.Instance.StartStory(steps);
            }
        });
        // Picks the chain up again after the crossing story, with a log, a system message and the
        // next report goal.
        gm.RegisterGoal(new Goal
        {
            id = "CrossCapeBojador2",
            descriptionFunc = () => GetChapter1Text("Goal_CrossCapeBojador2_Desc"),
            prerequisiteGoalId = "CrossCapeBojador1",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GameManager.Instance.AddEventLog("Log_Cross_Bojador");
                DialogueManager.Instance.ShowSystemMessage(GetChapter1Text("Msg_Cross_Bojador"));
                GoalManager.Instance.SetCurrentGoal("ReportCapeBojador2");
            }
        });
        // Gives 10 reputation and moves on to the run of exploration goals along the African
        // coast.
        gm.RegisterGoal(new Goal
        {
            id = "ReportCapeBojador2",
            descriptionFunc = () => GetChapter1Text("Goal_ReportCapeBojador2_Desc"),
            prerequisiteGoalId = "CrossCapeBojador2",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_Report_Cross_Bojador");
                DialogueManager.Instance.ShowSystemMessage(GetChapter1Text("Msg_Report_Cross_Bojador"));
                GoalManager.Instance.SetCurrentGoal("ExploreNWCoastAfrica_Arguin");
                GameManager.Instance.AddReputation(10);
            }
        });
        // First of the exploration goals that are named ExploreNWCoastAfrica_ plus a place.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreNWCoastAfrica_Arguin",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreNWCoastAfrica_Arguin_Desc"),
            prerequisiteGoalId = "ReportCapeBojador2",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_Discover_Arguin");
                GoalManager.Instance.SetCurrentGoal("ReportArguin");
            }
        });
        // A report goal that adds reputation but writes no event log.
        gm.RegisterGoal(new Goal
        {
            id = "ReportArguin",
            descriptionFunc = () => GetChapter1Text("Goal_ReportArguin_Desc"),
            prerequisiteGoalId = "ExploreNWCoastAfrica_Arguin",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GoalManager.Instance.SetCurrentGoal("ExploreNWCoastAfrica_CapeVerde");
                GameManager.Instance.AddReputation(10);
            }
        });
        // Same explore-then-report pair as Arguin.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreNWCoastAfrica_CapeVerde",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreNWCoastAfrica_CapeVerde_Desc"),
            prerequisiteGoalId = "ReportArguin",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_Discover_CapeVerde");
                GoalManager.Instance.SetCurrentGoal("ReportCapeVerde");
            }
        });
        // Like ReportArguin: 10 reputation and no log.
        gm.RegisterGoal(new Goal
        {
            id = "ReportCapeVerde",
            descriptionFunc = () => GetChapter1Text("Goal_ReportCapeVerde_Desc"),
            prerequisiteGoalId = "ExploreNWCoastAfrica_CapeVerde",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GoalManager.Instance.SetCurrentGoal("ExploreNWCoastAfrica_Senegal");
                GameManager.Instance.AddReputation(10);
            }
        });
        // Writes two event logs in order, the discovery first and then a second informational
        // entry.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreNWCoastAfrica_Senegal",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreNWCoastAfrica_Senegal_Desc"),
            prerequisiteGoalId = "ReportCapeVerde",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GameManager.Instance.AddEventLog("Log_Discover_Senegal");
                GameManager.Instance.AddEventLog("Log_Info_MaliKingdom");
                GoalManager.Instance.SetCurrentGoal("ExploreNWCoastAfrica_Gambia");
            }
        });
        // From here, three exploration goals follow one another with no report goal in between.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreNWCoastAfrica_Gambia",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreNWCoastAfrica_Gambia_Desc"),
            prerequisiteGoalId = "ExploreNWCoastAfrica_Senegal",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GameManager.Instance.AddEventLog("Log_Discover_Gambia");
                GoalManager.Instance.SetCurrentGoal("ExploreNWCoastAfrica_GuineaBissau");
            }
        });
        // Another exploration step without a report.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreNWCoastAfrica_GuineaBissau",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreNWCoastAfrica_GuineaBissau_Desc"),
            prerequisiteGoalId = "ExploreNWCoastAfrica_Gambia",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GameManager.Instance.AddEventLog("Log_Discover_GuineaBissau");
                GoalManager.Instance.SetCurrentGoal("ExploreNWCoastAfrica_SierraLeone");
            }
        });
        // Ends the run of three with two logs before the report goal.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreNWCoastAfrica_SierraLeone",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreNWCoastAfrica_SierraLeone_Desc"),
            prerequisiteGoalId = "ExploreNWCoastAfrica_GuineaBissau",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GameManager.Instance.AddEventLog("Log_Discover_SierraLeone");
                GameManager.Instance.AddEventLog("Log_Advance_WestAfrica");
                GoalManager.Instance.SetCurrentGoal("ReportSierraLeone");
            }
        });
        // Reputation rises to 40 here, four times the earlier report rewards.
        gm.RegisterGoal(new Goal
        {
            id = "ReportSierraLeone",
            descriptionFunc = () => GetChapter1Text("Goal_ReportSierraLeone_Desc"),
            prerequisiteGoalId = "ExploreNWCoastAfrica_SierraLeone",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_PrinceHenryDeath");
                GoalManager.Instance.SetCurrentGoal("ExploreNWCoastAfrica_GoldCoast");
                GameManager.Instance.AddReputation(40);
            }
        });
        // Next exploration goal after the larger reward.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreNWCoastAfrica_GoldCoast",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreNWCoastAfrica_GoldCoast_Desc"),
            prerequisiteGoalId = "ReportSierraLeone",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GameManager.Instance.AddEventLog("Log_Discover_GoldCoast");
                GoalManager.Instance.SetCurrentGoal("ReportGoldCoast");
            }
        });
        // Gives 40 reputation and turns to the ExploreSWCoastAfrica_ goals.
        gm.RegisterGoal(new Goal
        {
            id = "ReportGoldCoast",
            descriptionFunc = () => GetChapter1Text("Goal_ReportGoldCoast_Desc"),
            prerequisiteGoalId = "ExploreNWCoastAfrica_GoldCoast",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GoalManager.Instance.SetCurrentGoal("ExploreSWCoastAfrica_CongoRiver");
                GameManager.Instance.AddReputation(40);
            }
        });
        // First of three ExploreSWCoastAfrica_ goals that follow one another without a report
        // between them.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreSWCoastAfrica_CongoRiver",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreSWCoastAfrica_CongoRiver_Desc"),
            prerequisiteGoalId = "ReportGoldCoast",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GameManager.Instance.AddEventLog("Log_Discover_Congo");
                GoalManager.Instance.SetCurrentGoal("ExploreSWCoastAfrica_Angola");
            }
        });
        // Middle step of the south-west run.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreSWCoastAfrica_Angola",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreSWCoastAfrica_Angola_Desc"),
            prerequisiteGoalId = "ExploreSWCoastAfrica_CongoRiver",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GameManager.Instance.AddEventLog("Log_Discover_Angola");
                GoalManager.Instance.SetCurrentGoal("ExploreSWCoastAfrica_CapeOfGoodHope");
            }
        });
        // Last exploration goal of the chapter 1 chain.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreSWCoastAfrica_CapeOfGoodHope",
            descriptionFunc = () => GetChapter1Text("Goal_ExploreSWCoastAfrica_CapeOfGoodHope_Desc"),
            prerequisiteGoalId = "ExploreSWCoastAfrica_Angola",
            checkScenes = new[] { "*" },
            onComplete = () => 
            {
                GameManager.Instance.AddEventLog("Log_Discover_CapeOfGoodHope");
                GoalManager.Instance.SetCurrentGoal("ReportCapeOfGoodHope");
            }
        });
        // End of the chapter 1 chain: onComplete sets no next goal, gives the largest reward (100
        // reputation) and shows the chapter-end hint.
        gm.RegisterGoal(new Goal
        {
            id = "ReportCapeOfGoodHope",
            descriptionFunc = () => GetChapter1Text("Goal_ReportCapeOfGoodHope_Desc"),
            prerequisiteGoalId = "ExploreSWCoastAfrica_CapeOfGoodHope",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_Report_CapeOfGoodHope");
                GameManager.Instance.AddReputation(100);
                GlobalHintManager.Instance.ShowHint("Chapter1End");
            }
        });
        // Not linked into the chain: it has neither a prerequisite nor a next goal, and it
        // completes on a condition alone.
        gm.RegisterGoal(new Goal
        {
            id = "FindChina",
            descriptionFunc = () => GetChapter1Text("Goal_FindChina_Desc"),
            checkScenes = new[] { "*" },
            condition = () => GameManager.Instance.currentPort == "ChinaPort",
            onComplete = () =>
            {
                // Logs the event and shows a localized message; nothing else follows.
                GameManager.Instance.AddEventLog("Log_FindChina");
                DialogueManager.Instance.ShowSystemMessage(GetChapter1Text("Msg_FindChina"));
            }
        });
    }

    /// <summary>
    /// Builds the chapter 2 goals. Most of them chain through prerequisiteGoalId as in chapter 1.
    /// AcrossTheAtlantic, HelpIcelandTransport and ReportToToscanelli have no prerequisite, and
    /// AcrossTheAtlantic is only ever set as the long-term goal.
    /// </summary>
    private static void RegisterChapter2Goals()
    {
        GoalManager gm = GoalManager.Instance;

        // ========== 第二章开始 ==========
        gm.RegisterGoal(new Goal
        {
            id = "AcrossTheAtlantic",
            descriptionFunc = () => GetChapter2Text("Goal_AcrossTheAtlantic_Desc"),
            checkScenes = new[] { "*" }
        });

        // Opening goal of the chapter's chain. Completing it sets both a current goal and the
        // long-term goal registered just above.
        gm.RegisterGoal(new Goal
        {
            id = "PauloToscanelliLecture",
            descriptionFunc = () => GetChapter2Text("Goal_PauloToscanelliLecture_Desc"),
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_PauloToscanelliLecture");
                GoalManager.Instance.SetCurrentGoal("GoNorthEuropeClue");
                // SetLongTermGoal is a separate call from SetCurrentGoal, so the chapter has two
                // goal ids set at once from this point.
                GoalManager.Instance.SetLongTermGoal("AcrossTheAtlantic");
            }
        });

        // Logs the clue and sends the player on to the Iceland goal.
        gm.RegisterGoal(new Goal
        {
            id = "GoNorthEuropeClue",
            descriptionFunc = () => GetChapter2Text("Goal_GoNorthEuropeClue_Desc"),
            prerequisiteGoalId = "PauloToscanelliLecture",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_GoNorthEuropeClue");
                GoalManager.Instance.SetCurrentGoal("GoIceland");
            }
        });

        // Its onComplete sets no next goal; it only offers a choice, and each branch starts a
        // different story.
        gm.RegisterGoal(new Goal
        {
            id = "GoIceland",
            descriptionFunc = () => GetChapter2Text("Goal_GoIceland_Desc"),
            prerequisiteGoalId = "GoNorthEuropeClue",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                // The chapter meta is read once and captured by both choice callbacks, so
                // whichever branch runs uses the chapter that was current when this goal
                // completed.
                ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
                // ShowSystemChoice gets a localized prompt and two callbacks. Only the first
                // starts the supply task.
                DialogueManager.Instance.ShowSystemChoice(
                    GetChapter2Text("AcceptTaskOrNot"),
                    () =>  
                    {
                        List<StoryStep> steps = StoryDatabase.GetStory("help_iceland_transport1", meta.chapterFolder);
                        StoryExecutor.Instance.StartStory(steps);
                        // The task id passed here is the same string as the id of the
                        // HelpIcelandTransport goal below. Each list entry is a (cargo name,
                        // amount) pair; the five amounts add up to 60+40+80+50+40 = 270.
                        GameManager.Instance.StartSupplyTask(
                            "HelpIcelandTransport", 
                            new List<(string, int)>
                            {
                                ("Cheese", 60),
                                ("Beer", 40),
                                ("Oats", 80),
                                ("Whisky", 50),
                                ("Coal", 40)
                            }
                        );
                        // The event log is written after the story and the task have started, and
                        // only in this branch.
                        GameManager.Instance.AddEventLog("Log_HelpIcelandTransport");
                    },
                    () =>  
                    {
                        // The second branch plays a different story and sets no goal, starts no
                        // task and writes no log.
                        List<StoryStep> steps = StoryDatabase.GetStory("help_iceland_transport2", meta.chapterFolder);
                        StoryExecutor.Instance.StartStory(steps);
                    }
                );
            }
        });

        // Has no prerequisite, so it does not depend on GoIceland through prerequisiteGoalId.
        gm.RegisterGoal(new Goal
        {
            id = "HelpIcelandTransport",
            descriptionFunc = () => GetChapter2Text("Goal_HelpIcelandTransport_Desc"),
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                // Reads the chapter meta on its own, like the other callbacks that start stories.
                ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
                List<StoryStep> steps = StoryDatabase.GetStory("help_iceland_transport_done", meta.chapterFolder);
                StoryExecutor.Instance.StartStory(steps);
                GameManager.Instance.AddReputation(10);
                // The next goal is named last, after the story, and 10 reputation has been added.
                GoalManager.Instance.SetCurrentGoal("ReportToToscanelli");
            }
        });

        // Also has no prerequisite, though its onComplete still moves the chain forward.
        gm.RegisterGoal(new Goal
        {
            id = "ReportToToscanelli",
            descriptionFunc = () => GetChapter2Text("Goal_ReportToToscanelli_Desc"),
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_ReportToToscanelli");
                GoalManager.Instance.SetCurrentGoal("TalkToPinzonFamily");
            }
        });

        // The description key is not built from the id (TalkToPinzonFamily uses
        // Goal_VisitPinzonFamily_Desc). The same is true for FightPiratesNorthAfrica and
        // MeetJohnII, so keys must be checked by hand when renaming.
        gm.RegisterGoal(new Goal
        {
            id = "TalkToPinzonFamily",
            descriptionFunc = () => GetChapter2Text("Goal_VisitPinzonFamily_Desc"),
            prerequisiteGoalId = "ReportToToscanelli",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_TalkToPinzonFamily");
                GoalManager.Instance.SetCurrentGoal("SeekPortugalFunding");
            }
        });

        // Logs and then points to the Spanish funding goal.
        gm.RegisterGoal(new Goal
        {
            id = "SeekPortugalFunding",
            descriptionFunc = () => GetChapter2Text("Goal_SeekPortugalFunding_Desc"),
            prerequisiteGoalId = "TalkToPinzonFamily",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_SeekPortugalFunding");
                GoalManager.Instance.SetCurrentGoal("SeekSpainFunding");
            }
        });

        // Sets the next goal and does nothing else: no log and no reward.
        gm.RegisterGoal(new Goal
        {
            id = "SeekSpainFunding",
            descriptionFunc = () => GetChapter2Text("Goal_SeekSpainFunding_Desc"),
            prerequisiteGoalId = "SeekPortugalFunding",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GoalManager.Instance.SetCurrentGoal("FightPiratesNorthAfrica");
            }
        });

        // The description key has an extra "In" compared with the id.
        gm.RegisterGoal(new Goal
        {
            id = "FightPiratesNorthAfrica",
            descriptionFunc = () => GetChapter2Text("Goal_FightPiratesInNorthAfrica_Desc"),
            prerequisiteGoalId = "SeekSpainFunding",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GoalManager.Instance.SetCurrentGoal("GainSpainFunding");
            }
        });

        // Gives 10 reputation, then logs and sets the departure goal.
        gm.RegisterGoal(new Goal
        {
            id = "GainSpainFunding",
            descriptionFunc = () => GetChapter2Text("Goal_GainSpainFunding_Desc"),
            prerequisiteGoalId = "FightPiratesNorthAfrica",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddReputation(10);
                GameManager.Instance.AddEventLog("Log_GainSpainFunding");
                GoalManager.Instance.SetCurrentGoal("DepartFromPalos");
            }
        });

        // Logs the departure and moves on to the Canary Islands goal.
        gm.RegisterGoal(new Goal
        {
            id = "DepartFromPalos",
            descriptionFunc = () => GetChapter2Text("Goal_DepartFromPalos_Desc"),
            prerequisiteGoalId = "GainSpainFunding",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_DepartFromPalos");
                GoalManager.Instance.SetCurrentGoal("ReachCanaryIslands");
            }
        });

        // Logs the arrival before the three voyage goals that have no log of their own.
        gm.RegisterGoal(new Goal
        {
            id = "ReachCanaryIslands",
            descriptionFunc = () => GetChapter2Text("Goal_ReachCanaryIslands_Desc"),
            prerequisiteGoalId = "DepartFromPalos",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_ReachCanaryIslands");
                GoalManager.Instance.SetCurrentGoal("CalmTheCrew");
            }
        });

        // First of three voyage goals whose onComplete only names the next goal.
        gm.RegisterGoal(new Goal
        {
            id = "CalmTheCrew",
            descriptionFunc = () => GetChapter2Text("Goal_CalmTheCrew_Desc"),
            prerequisiteGoalId = "ReachCanaryIslands",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GoalManager.Instance.SetCurrentGoal("AtlanticHeart");
            }
        });

        // Second plain voyage step.
        gm.RegisterGoal(new Goal
        {
            id = "AtlanticHeart",
            descriptionFunc = () => GetChapter2Text("Goal_AtlanticHeart_Desc"),
            prerequisiteGoalId = "CalmTheCrew",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GoalManager.Instance.SetCurrentGoal("SailSouthwest");
            }
        });

        // Third plain voyage step, leading to the landfall goal.
        gm.RegisterGoal(new Goal
        {
            id = "SailSouthwest",
            descriptionFunc = () => GetChapter2Text("Goal_SailSouthwest_Desc"),
            prerequisiteGoalId = "AtlanticHeart",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GoalManager.Instance.SetCurrentGoal("NewWorldDawn");
            }
        });

        // Writes a log on landfall and opens the West Indies exploration goal.
        gm.RegisterGoal(new Goal
        {
            id = "NewWorldDawn",
            descriptionFunc = () => GetChapter2Text("Goal_NewWorldDawn_Desc"),
            prerequisiteGoalId = "SailSouthwest",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GameManager.Instance.AddEventLog("Log_NewWorldDawn");
                GoalManager.Instance.SetCurrentGoal("ExploreWestIndies");
            }
        });

        // The only condition in chapter 2. It holds once all five named ports have been visited,
        // so visiting Havana, Nassau and SanJuan but not MontegoBay or SantoDomingo still fails.
        gm.RegisterGoal(new Goal
        {
            id = "ExploreWestIndies",
            descriptionFunc = () => GetChapter2Text("Goal_ExploreWestIndies_Desc"),
            prerequisiteGoalId = "NewWorldDawn",
            condition = () => GameManager.Instance.HasVisitedAllPorts("Havana", "MontegoBay", "SantoDomingo", "Nassau", "SanJuan"),
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                // Plays the closing story for the exploration, then sets the return goal.
                ChapterMeta meta = ChapterDatabase.Meta[GameManager.Instance.currentChapterIndex];
                List<StoryStep> steps = StoryDatabase.GetStory("explore_west_indies_done", meta.chapterFolder);
                StoryExecutor.Instance.StartStory(steps);
                GoalManager.Instance.SetCurrentGoal("ReturnToOldWorld");
            }
        });

        // A plain step; the next goal is the visit to John II.
        gm.RegisterGoal(new Goal
        {
            id = "ReturnToOldWorld",
            descriptionFunc = () => GetChapter2Text("Goal_ReturnToOldWorld_Desc"),
            prerequisiteGoalId = "ExploreWestIndies",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                GoalManager.Instance.SetCurrentGoal("MeetJohnII");
            }
        });

        // 访问若昂二世国王
        gm.RegisterGoal(new Goal
        {
            id = "MeetJohnII",
            descriptionFunc = () => GetChapter2Text("Goal_VisitJohnIIInLisbon_Desc"),
            prerequisiteGoalId = "ReturnToOldWorld",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                // Gives 100 reputation, then writes the log and moves to the report to the Spanish
                // monarchs.
                GameManager.Instance.AddReputation(100);
                GameManager.Instance.AddEventLog("Log_MeetJohnII");
                GoalManager.Instance.SetCurrentGoal("ReportToSpanishKings");
            }
        });

        // 面见西班牙君主
        gm.RegisterGoal(new Goal
        {
            id = "ReportToSpanishKings",
            descriptionFunc = () => GetChapter2Text("Goal_ReportToSpanishKings_Desc"),
            prerequisiteGoalId = "MeetJohnII",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                // Reputation in chapter 2 comes from HelpIcelandTransport (10), GainSpainFunding
                // (10), MeetJohnII (100) and this goal (200), 320 in all.
                GameManager.Instance.AddReputation(200);
                GameManager.Instance.AddEventLog("Log_ReportToSpanishKings");
                GameManager.Instance.AddEventLog("Log_Chapter2_End");
                // The two hints are shown in this order, the chapter-end hint before the tavern
                // notice.
                GlobalHintManager.Instance.ShowHint("Chapter2End");
                GlobalHintManager.Instance.ShowHint("WestIndiesTavernOpened");
                // Taverns open in seven ports: the five from the ExploreWestIndies condition plus
                // Cartagena and PanamaCity.
                PortUnlockManager.Instance.UnlockFeature("Havana", "Tavern");
                PortUnlockManager.Instance.UnlockFeature("MontegoBay", "Tavern");
                PortUnlockManager.Instance.UnlockFeature("SantoDomingo", "Tavern");
                PortUnlockManager.Instance.UnlockFeature("Nassau", "Tavern");
                PortUnlockManager.Instance.UnlockFeature("SanJuan", "Tavern");
                PortUnlockManager.Instance.UnlockFeature("Cartagena", "Tavern");
                PortUnlockManager.Instance.UnlockFeature("PanamaCity", "Tavern");
                // Sets Chapter2End as the current goal; its own onComplete is empty, so the chain
                // stops there.
                GoalManager.Instance.SetCurrentGoal("Chapter2End");
            }
        });

        // 占位符
        gm.RegisterGoal(new Goal
        {
            id = "Chapter2End",
            descriptionFunc = () => GetChapter2Text("Goal_Chapter2End_Desc"),
            prerequisiteGoalId = "ReportToSpanishKings",
            checkScenes = new[] { "*" },
            onComplete = () =>
            {
                
            }
        });
    }

    /// <summary>
    /// Reads from the "Goal" string table with the active locale through the Unity Localization
    /// string database. Both chapter helpers use this same table, so keys must be unique across
    /// chapters.
    /// </summary>
    internal static string GetChapter1Text(string key) =>
        LocalizationSettings.StringDatabase.GetLocalizedString("Goal", key);

    /// <summary>
    /// Same body and same "Goal" table as GetChapter1Text; the two helpers differ only in name, so
    /// a key can be read through either one.
    /// </summary>
    internal static string GetChapter2Text(string key) =>
        LocalizationSettings.StringDatabase.GetLocalizedString("Goal", key);
}
