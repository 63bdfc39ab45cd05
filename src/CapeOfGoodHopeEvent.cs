/*
 * Plays the Cape of Good Hope storm sequence only while that exact goal is current; otherwise the
 * event finishes at once. Each step starts from the previous step's completion callback: storm
 * dialogue, a system message, the storm video, auto-navigation to the CapeTownOuter waypoint,
 * landing messages, the discovery video, then the port unlock, goal completion and closing
 * dialogue. Ship movement is disabled at the start and re-enabled only in the last callback.
 * Complete is called only there or in the else branch, so the event counts as running until the
 * whole chain has played.
 */
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

public class CapeOfGoodHopeEvent : SeaEvent
{
    public override void TriggerEvent(SeaEventManager manager)
    {
        // The goal id must match exactly; with any other current goal the else branch calls
        // Complete, so the event still ends.
        if (GoalManager.Instance.GetCurrentGoalId() == "ExploreSWCoastAfrica_CapeOfGoodHope")
        {
            ShipController.Instance.DisableMovement();

            DialogueManager.Instance.ShowDialogueBySpeakerIds(
                new List<(string, string)>
                {
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_Storm_1")),
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_Storm_2")),
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_Storm_3")),
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_Storm_4")),
                    ("GilDeAeolia", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_Storm_5")),
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_Storm_6"))
                },
                () =>
                {
                    DialogueManager.Instance.ShowSystemMessage(
                LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_System_BlownNorth"));
                    // San decay is locked here and released only after the discovery video, so the
                    // lock covers the video, the voyage and the landing messages.
                    WorldFlowManager.Instance.LockSanDecay(true);

                    VideoManager.Instance.PlayVideo("sea_events/huge_wind1.mp4", () =>
                    {
                        // If NavigateToPort finds no target, start or path, it calls back at
                        // once, so the rest of this chain still runs.
                        // 让船自动航行到 CapeTown
                        ShipAutoNavigator.Instance.NavigateToPort("CapeTownOuter", () =>
                        {
                            // Runs on arrival at the port, or straight away if navigation could
                            // not start.
                            DialogueManager.Instance.ShowSystemMessages(
                                new List<string>
                                {
                                    LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_Land_1"),
                                    LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_Land_2"),
                                    LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_Land_3")
                                },
                                () =>
                            {
                                VideoManager.Instance.PlayVideo("sea_events/discovery_cape_of_good_hope.mp4", () =>
                                {
                                    // The unlock, San release and goal completion happen before
                                    // the closing dialogue, so they take effect while the final
                                    // lines are still on screen.
                                    StoryEventManager.Instance.TriggerEvent("UnlockPort:CapeTown");
                                    WorldFlowManager.Instance.LockSanDecay(false);
                                    GoalManager.Instance.CompleteGoal("ExploreSWCoastAfrica_CapeOfGoodHope");

                                    DialogueManager.Instance.ShowDialogueBySpeakerIds(
                                     new List<(string, string)>
                                     {
                                        ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_End_1")),
                                        ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_End_2")),
                                        ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "CapeOfGoodHope_End_3"))
                                     },() =>
                                     {
                                         // Movement is restored before Complete, pairing with the
                                         // DisableMovement call at the start of the sequence.
                                         ShipController.Instance.EnableMovement();
                                         Complete();
                                     });
                                });
                            });
                        });
                    });
                }
            );
        }
        else { Complete(); }
    }

}
