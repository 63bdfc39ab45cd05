/*
 * Holds the duel screen's widgets: it forwards the start and move buttons to DuelManager and
 * provides setters for names, portraits, HP bars, the log and button states. DuelManager reaches
 * it through the static Instance.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 决斗界面：双方名字、头像与血条，战斗日志，开始与出招按钮的可用状态；开始按钮让主角与暴乱首领开战。
/// </summary>
public class DuelUiManager : MonoBehaviour
{
    public static DuelUiManager Instance;

    [Header("暴乱首领")]
    public CharacterInfo enemyCharacter;

    [Header("双方信息")]
    public TMP_Text playerNameText;
    public TMP_Text enemyNameText;
    public Image playerPortrait;
    public Image enemyPortrait;
    public Slider playerHPBar;
    public Slider enemyHPBar;

    [Header("日志与按钮")]
    public TMP_Text logText;
    public Button startButton;
    public Button[] actionButtons;   // 按 DuelAction 顺序：防御反击、突刺、攻守兼备

    void Awake()
    {
        // Set on every Awake, so the last instance to wake replaces any earlier one.
        Instance = this;
    }

    // 开始按钮
    public void OnStartClicked() => DuelManager.Instance.StartDuel(HeroManager.Instance.info, enemyCharacter);

    // 出招按钮：0=防御反击，1=突刺，2=攻守兼备
    public void OnActionClicked(int action) => DuelManager.Instance.PlayerChoose((DuelAction)action);

    public void Log(string message)
    {
        // Appends one line per message; the log only grows and is never cleared here.
        logText.text += message + "\n";
    }

    public void SetupCharacters(CharacterInfo player, CharacterInfo enemy)
    {
        playerNameText.text = player.name.GetLocalizedString();
        enemyNameText.text = enemy.name.GetLocalizedString();
        playerPortrait.sprite = player.portrait;
        enemyPortrait.sprite = enemy.portrait;
        // maxValue is set before value, so a full-HP value is not clamped by a smaller maximum
        // left over from an earlier duel.
        playerHPBar.maxValue = player.maxHP;
        playerHPBar.value = player.maxHP;
        enemyHPBar.maxValue = enemy.maxHP;
        enemyHPBar.value = enemy.maxHP;
    }

    public void SetStartButtonInteractable(bool on) => startButton.interactable = on;

    public void SetActionButtonsInteractable(bool on)
    {
        // Affects every button in actionButtons at once.
        foreach (var b in actionButtons) b.interactable = on;
    }

    /// <summary>
    /// 在 duration 秒内把一方血条平滑到 hp。
    /// </summary>
    public IEnumerator AnimateHPCoroutine(bool isPlayer, int hp, float duration)
    {
        Slider bar = isPlayer ? playerHPBar : enemyHPBar;
        // Starts from the bar's current value rather than from a stored HP: going from 100 to 40
        // over 0.5 s shows 70 at 0.25 s.
        float from = bar.value;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            bar.value = Mathf.Lerp(from, hp, t / duration);
            yield return null;
        }
        // Lands exactly on hp after the last frame; when duration is 0 or less, the loop is
        // skipped and the bar is set at once.
        bar.value = hp;
    }
}
