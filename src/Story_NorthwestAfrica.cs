/*
 * Two scripted sea events that branch on the player's current goal id. When the goal matches, each
 * runs one nested callback chain of localized dialogue or system messages, a video, goal
 * completion and an automatic voyage to a named port. Complete is called only in the last
 * callback, so IsTriggered stays set for the whole sequence. When no goal matches, a floating
 * message appears over the ship and Complete runs at once, leaving the event free to fire again on
 * a later check. Every LockSanDecay(true) is paired with a LockSanDecay(false) further down the
 * same chain.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Localization.Settings;


// === CaboVerdeWindEvent ===
public class CaboVerdeWindEvent : SeaEvent
{
    public override void TriggerEvent(SeaEventManager manager)
    {
        // Only the Cape Verde exploration goal starts the sequence. Each step below is started
        // from the callback of the one before, so the order is: dialogue, drift line, voyage,
        // discovery line, video, goal completion, report.
        if (GoalManager.Instance.GetCurrentGoalId() == "ExploreNWCoastAfrica_CapeVerde")
        {
            ShipController.Instance.DisableMovement();
            DialogueManager.Instance.ShowDialogueBySpeakerIds(
                new List<(string, string)>
                {
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CaboVerde_Hurricane_1")),
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CaboVerde_Hurricane_2"))
                },
                () =>
                {
                    DialogueManager.Instance.ShowDialogueBySpeakerIds(
                        new List<(string, string)>
                        {
                    ("ActingMate",LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CaboVerde_Drift"))
                        },
                        () =>
                        {
                            // 危机过去，继续航行
                            WorldFlowManager.Instance.LockSanDecay(true);
                            // The decay lock set just above covers the whole forced voyage to
                            // CaboVerdeOut. It is released only after the video ends, at the goal
                            // completion step.
                            ShipAutoNavigator.Instance.NavigateToPort("CaboVerdeOut", () =>
                            {
                                DialogueManager.Instance.ShowDialogueBySpeakerIds(
                                    new List<(string, string)>
                                    {
                                ("ActingMate",LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CaboVerde_Discovery_1")),

                                    },
                                    () => VideoManager.Instance.PlayVideo("sea_events/discovery_capeverde.mp4",
                                    () =>
                                    {
                                        // The goal is completed before the report lines, so the
                                        // current goal has already changed while they are shown.
                                        // The event itself stays marked as triggered until the
                                        // Complete call below.
                                        GoalManager.Instance.CompleteGoal("ExploreNWCoastAfrica_CapeVerde");
                                        WorldFlowManager.Instance.LockSanDecay(false);
                                        DialogueManager.Instance.ShowDialogueBySpeakerIds(
                                            new List<(string, string)>
                                            {
                                                 ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CaboVerde_Report_1")),
                                                 ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CaboVerde_Report_2"))

                                            },
                                            () =>
                                            {
                                                // This is the only Complete on the goal path. If any
                                                // earlier callback does not fire, the event keeps
                                                // IsTriggered set.
                                                Complete();
                                            }, isSequential: true, showTypewriter: true);
                                    }), isSequential: true, showTypewriter: true);
                            });
                        }, isSequential: true, showTypewriter: true);
                }, isSequential: true, showTypewriter: true);
        }
        else
        {
            // Outside the goal, the event only shows a message. Complete runs right away, so with
            // a repeating interval this message can appear again on each successful roll.
            FloatingText.Show("storyMessage", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CaboVerde_OutsideMessage"), ShipController.Instance.textSpawnPoint);
            Complete();
        }
    }
}

// === CapeBojadorEvent ===
public class CapeBojadorEvent : SeaEvent
{
    public override void TriggerEvent(SeaEventManager manager)
    {
        // The goal id is read once, so completing a goal inside one branch's chain cannot switch
        // the event to another branch mid-sequence.
        string goal = GoalManager.Instance.GetCurrentGoalId();

        if (goal == "ExploreNWCoastAfrica1")
        {

            // FreezeAll is paired with ResumeAll in every branch. Each branch calls ResumeAll
            // before starting its auto-navigation, so the voyage never begins while the world is
            // frozen.
            WorldFlowManager.Instance.FreezeAll();
            // The alert is shown as the video starts. The three follow-up messages wait for the
            // video's completion callback.
            DialogueManager.Instance.ShowSystemMessage(LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_HugeWaves_Alert"));
            VideoManager.Instance.PlayVideo("sea_events/huge_waves.mp4", () =>
            {
                DialogueManager.Instance.ShowSystemMessages(
                    new List<string> {
                        LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_HugeWaves_1"),
                        LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_HugeWaves_2"),
                        LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_HugeWaves_3")
                    },
                    () =>
                    {
                        // In this branch the goal is completed before the return voyage, so the
                        // current goal has already moved on when the ship is sent to Lisbon.
                        GoalManager.Instance.CompleteGoal("ExploreNWCoastAfrica1");
                        WorldFlowManager.Instance.ResumeAll();
                        WorldFlowManager.Instance.LockSanDecay(true);
                        ShipAutoNavigator.Instance.NavigateToPort("Lisbon", () =>
                                {
                                    DialogueManager.Instance.ShowSystemMessages(
                                    new List<string> {
                                        LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_ReturnLisbon_1"),
                                        LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_ReturnLisbon_2")
                                    },
                                    () =>
                                    {
                                        WorldFlowManager.Instance.LockSanDecay(false);
                                        // Complete runs only after the return messages, so the
                                        // event stays triggered for the entire voyage.
                                        Complete();
                                    });
                                });
                    });
            });
        }
        else if (goal == "CrossCapeBojador1")
        {
            WorldFlowManager.Instance.FreezeAll();
            DialogueManager.Instance.ShowDialogueBySpeakerIds(
                    new List<(string, string)> {
                (
                    "ActingMate",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_BoilingSea_1")),
                (
                    "ActingMate",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_BoilingSea_2"))
                },
                () =>
                {
                    VideoManager.Instance.PlayVideo("sea_events/boiling_sea_thick_fog.mp4", () =>
                    {
                        // The world resumes as soon as the video ends. The decay lock is set
                        // before the retreat line, so it spans that line and the voyage to
                        // LasPalmas.
                        WorldFlowManager.Instance.ResumeAll();
                        WorldFlowManager.Instance.LockSanDecay(true);
                        DialogueManager.Instance.ShowDialogueBySpeakerIds(
                            new List<(string, string)>
                            {
                                ("ActingMate",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_Retreat"))
                            },
                            () =>
                            {
                                ShipAutoNavigator.Instance.NavigateToPort("LasPalmas", () =>
                                {
                                    WorldFlowManager.Instance.LockSanDecay(false);
                                    // Unlike the other two branches, the goal is completed only on
                                    // arrival at LasPalmas, after the decay lock is released.
                                    GoalManager.Instance.CompleteGoal("CrossCapeBojador1");
                                    Complete();
                                });

                            }, isSequential: true, showTypewriter: true);
                    });
                }, isSequential: true, showTypewriter: true);
        }
        else if (goal == "CrossCapeBojador2")
        {
            WorldFlowManager.Instance.FreezeAll();
            DialogueManager.Instance.ShowDialogueBySpeakerIds(
                    new List<(string, string)> {
                    (
                    "GilDeAeolia",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_Success_Start_1")),
                    (
                    "GilDeAeolia",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_Success_Start_2"))
                    },
                () =>
                {
                    // The success video plays after the two opening lines. The six lines that
                    // follow alternate between the two speaker ids in pairs.
                    VideoManager.Instance.PlayVideo("sea_events/cross_cape.mp4", () =>
                    {
                        DialogueManager.Instance.ShowDialogueBySpeakerIds(
                            new List<(string, string)>
                            {
                                (
                                "ActingMate",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_Success_1")),
                                (
                                "ActingMate",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_Success_2")),
                                (
                                "GilDeAeolia",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_Success_3")),
                                (
                               "GilDeAeolia",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_Success_4")),
                                 (
                               "ActingMate",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_Success_5")),
                                (
                               "ActingMate",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_Success_6"))
                            },
                            () =>
                            {

                            // Goal completion comes first, then the world resumes, then the decay
                            // lock is set and the ship is sent back to Lisbon. The world stays
                            // frozen through both dialogues and the video.
                            GoalManager.Instance.CompleteGoal("CrossCapeBojador2");
                                WorldFlowManager.Instance.ResumeAll();
                                WorldFlowManager.Instance.LockSanDecay(true);
                                ShipAutoNavigator.Instance.NavigateToPort("Lisbon", () =>
                                {
                                    DialogueManager.Instance.ShowDialogueBySpeakerIds(
                                        new List<(string, string)> {
                                            (
                                             "ActingMate",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_FinalReturn_1")),
                                            (
                                             "ActingMate",  LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_FinalReturn_2"))
                                        },
                                        () =>
                                        {
                                            WorldFlowManager.Instance.LockSanDecay(false);
                                            // As in the other branches, Complete is the last step,
                                            // reached only after the closing lines once the ship
                                            // has arrived.
                                            Complete();
                                        }, isSequential: true, showTypewriter: true);
                                });

                            }, isSequential: true, showTypewriter: true);
                    });
                }, isSequential: true, showTypewriter: true);
        }
        else
        {
            // With no matching goal, only a location message is shown and the event is released at
            // once.
            FloatingText.Show("storyMessage", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeBojador_Location"), ShipController.Instance.textSpawnPoint);
            Complete();
        }

    }
}
