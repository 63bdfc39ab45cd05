/*
 * Runs the pirate encounter panel: Show stores the event, locks the ship, lists the pirate fleet
 * and rebinds three buttons to run, pay or fight. Each branch ends in Close or in
 * StartBattleWithComposition. Close hides the panels, restores movement and completes the event
 * only when its response is Run. StartBattleWithComposition hands the fleet and loot to
 * BattleManager through static fields, calls Close and loads BattleScene. currentPirateEvent is
 * the state shared between Show and Close.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class PirateEventUI : MonoBehaviour
{
    public GameObject panel;
    public TMP_Text descriptionText;
    public Button option1;
    public Button option2;
    public Button option3;

    [Header("舰队编制显示面板")]
    public GameObject fleetPanel;     // 整个小组件的 Panel
    public TMP_Text fleetText;        // 显示编制信息的文本

    [Header("确认框Prefab")]
    public GameObject confirmDialogPrefab; // 拖 Inspector 赋值

    private PirateEvent currentPirateEvent;

    /// <summary>
    /// Both panels start hidden; fleetPanel is optional, so it is null-checked here and in Close.
    /// </summary>
    void Start()
    {
        panel.SetActive(false);
        if (fleetPanel != null)
            fleetPanel.SetActive(false);
    }

    public void Show(PirateEvent pirate)
    {
        currentPirateEvent = pirate; // 记录当前事件

        panel.SetActive(true);
        descriptionText.text = pirate.description;

        // 禁用玩家船只移动
        ShipController.Instance.DisableMovement();
        // Stays false while the panel is open; Close sets it back to true.
        ShipController.Instance.allowDoubleClickUnlock = false;

        // 清理按钮监听
        option1.onClick.RemoveAllListeners();
        option2.onClick.RemoveAllListeners();
        option3.onClick.RemoveAllListeners();

        // 显示海盗编制信息
        if (fleetPanel != null && fleetText != null)
        {
            fleetPanel.SetActive(true);
            // GetFleetComposition is called here for display and again when a battle starts.
            fleetText.text = BuildFleetText(pirate.GetFleetComposition());
        }

        // 设置按钮文本
        option1.GetComponentInChildren<TMP_Text>().text =
            LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Option_Run");
        option2.GetComponentInChildren<TMP_Text>().text =
            LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Option_Negotiate");
        option3.GetComponentInChildren<TMP_Text>().text =
            LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Option_Fight");

        // ------------------ 选项 0: 尝试逃跑 ------------------
        option1.onClick.AddListener(() =>
        {
            // The int overload of Random.Range excludes its upper bound, so this is a roll of 1 to
            // 6. A roll of 1 to 3 fails and leads to battle, and 4 to 6 escapes, which is an even
            // chance.
            int escapeRoll = Random.Range(1, 7);
            if (escapeRoll <= 3)
            {
                DialogueManager.Instance.ShowDialogueBySpeakerIds(new List<(string, string)>
                {
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Run_Fail_1")),
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Run_Fail_2"))
                }, () =>
                {
                    StartBattleWithComposition(pirate);
                });
            }
            else
            {
                DialogueManager.Instance.ShowDialogueBySpeakerIds(new List<(string, string)>
                {
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Run_Success_1")),
                    ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Run_Success_2"))
                }, null, true);

                // The success dialogue has no callback, so Close runs at once; setting response to
                // Run first is what makes Close call Complete.
                pirate.response = PirateEvent.PirateResponse.Run;
                Close();
            }
        });

        // ------------------ 选项 1: 交付财物 ------------------
        option2.onClick.AddListener(() =>
        {
            // Adding 1 to maxRansom makes the upper bound inclusive: with minRansom 100 and
            // maxRansom 200, the ransom is any integer from 100 to 200. It is rolled once per
            // click, so the amount shown is the amount charged.
            int ransom = Random.Range(pirate.minRansom, pirate.maxRansom + 1);

            if (confirmDialogPrefab == null)
            {
                Debug.LogError("缺少确认框 Prefab！");
                return;
            }

            GameObject dialogObj = Instantiate(confirmDialogPrefab);
            ConfirmDialog confirmDialog = dialogObj.GetComponent<ConfirmDialog>();
            if (confirmDialog != null)
            {
                string paymentMessage = string.Format(
                    LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Ransom_Message"),
                    ransom);

                confirmDialog.Show(
                    paymentMessage,
                    () =>
                    {
                        // If SpendMoney returns false, the ransom is not paid, and after the
                        // Ransom_Fail line the battle starts, the same outcome as declining.
                        if (GameManager.Instance.SpendMoney(ransom))
                        {
                            // Paying leads to Close with response unchanged by this code, so Close
                            // calls Complete only if it was already Run.
                            DialogueManager.Instance.ShowDialogueBySpeakerIds(new List<(string, string)>
                            {
                                ("ActingMate",
                                    string.Format(
                                        LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Ransom_Paid"),
                                        ransom))
                            }, () => Close());
                        }
                        else
                        {
                            DialogueManager.Instance.ShowDialogueBySpeakerIds(new List<(string, string)>
                            {
                                ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Ransom_Fail"))
                            }, () =>
                            {
                                StartBattleWithComposition(pirate);
                            });
                        }
                    },
                    () =>
                    {
                        DialogueManager.Instance.ShowDialogueBySpeakerIds(new List<(string, string)>
                        {
                            ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Ransom_Refused"))
                        }, () =>
                        {
                            StartBattleWithComposition(pirate);
                        });
                    });
            }
            else
            {
                Debug.LogError("ConfirmDialog 组件未挂载在 Prefab 上！");
            }
        });

        // ------------------ 选项 2: 誓死抵抗 ------------------
        option3.onClick.AddListener(() =>
        {
            DialogueManager.Instance.ShowDialogueBySpeakerIds(new List<(string, string)>
            {
                ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Fight_Confirm_1")),
                ("ActingMate", LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Fight_Confirm_2"))
            }, () => StartBattleWithComposition(pirate));
        });
    }

    /// <summary>
    /// 将编制字典转为格式化字符串
    /// </summary>
    private string BuildFleetText(Dictionary<string, int> comp)
    {
        // A null or empty composition yields a single localized fallback line instead of a list.
        if (comp == null || comp.Count == 0)
            return LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Fleet_Unknown");

        var sb = new System.Text.StringBuilder();
        sb.AppendLine(LocalizationSettings.StringDatabase.GetLocalizedString("Dialogs", "Fleet_Title"));
        // Writes one line per entry in dictionary enumeration order under the title; for example,
        // key Sloop with value 2 becomes • Sloop × 2.
        foreach (var kv in comp)
        {
            sb.AppendLine($"• {kv.Key} × {kv.Value}");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Called right after an escape, after a paid ransom, and from StartBattleWithComposition
    /// before the scene loads.
    /// </summary>
    public void Close()
    {
        panel.SetActive(false);
        if (fleetPanel != null)
            fleetPanel.SetActive(false);

        // 解除海盗面板锁定，恢复移动
        ShipController.Instance.allowDoubleClickUnlock = true;
        ShipController.Instance.EnableMovement();

        // 如果是逃跑状态，完成事件
        if (currentPirateEvent != null && currentPirateEvent.response == PirateEvent.PirateResponse.Run)
        {
            currentPirateEvent.Complete();
        }

        currentPirateEvent = null; // 清理引用
    }

    void StartBattleWithComposition(PirateEvent pirate)
    {
        // Static fields are set before LoadScene replaces the current scene, so the battle scene
        // can still read the fleet and loot.
        BattleManager.enemyFleetComposition = pirate.GetFleetComposition();
        BattleManager.pendingLoot = pirate.GenerateLoot();
        // Close runs before the load, so ship movement and the double-click flag are restored
        // first.
        Close(); // 关闭当前UI
        SceneManager.LoadScene("BattleScene");
    }
}
