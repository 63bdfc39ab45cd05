/*
 * A single persistent popup shows localized system hints one at a time. ShowHint queues a key and
 * an optional font size, and starts ProcessQueue only when no run is active, so one coroutine
 * drains the queue with a 0.3 s gap between hints. Each hint awaits its string from the
 * "SystemHints" table, then sizes the panel to the text plus padding, with width capped at 1200.
 * It then slides in from the right while fading in, holds for showDuration, and slides back out
 * while fading out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// 全局系统消息与气泡提示管理器
/// </summary>
public class GlobalHintManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static GlobalHintManager Instance;
    [Header("动画参数")]
    public float showDuration = 2.5f;
    public float fadeDuration = 0.4f;
    public float slideDistance = 300f;
    public float padding = 20f;

    /// <summary>
    /// A null size keeps the text's current font size.
    /// </summary>
    private Queue<(string key, float? size)> hintQueue = new Queue<(string, float?)>();
    /// <summary>
    /// Stays true while ProcessQueue runs, so hints added meanwhile are picked up by the running
    /// loop instead of starting a second coroutine.
    /// </summary>
    private bool isShowing = false;

    private RectTransform rootRT;
    private TextMeshProUGUI tmp;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // Reparents under the persistent SystemUI's Canvas, else under a Canvas of its own kept
            // across scenes with it (a scene Canvas would take the hint down with its scene).
            Canvas mainCanvas = SystemUIManager.Instance != null ? SystemUIManager.Instance.GetComponent<Canvas>() : new GameObject("GlobalHintCanvas").AddComponent<Canvas>();
            if (mainCanvas != null)
                transform.SetParent(mainCanvas.transform, false);
            // After reparenting, transform.root is the canvas, so the whole canvas hierarchy
            // survives scene loads.
            DontDestroyOnLoad(transform.root.gameObject);

            rootRT = GetComponent<RectTransform>();
            if (rootRT == null)
                Debug.LogError("[GlobalHintManager] 需要挂载 RectTransform!");

            tmp = GetComponentInChildren<TextMeshProUGUI>();
            if (tmp == null)
                Debug.LogError("[GlobalHintManager] 需要在子物体挂载 TextMeshProUGUI!");

            var cg = GetComponent<CanvasGroup>();
            if (cg == null) cg = gameObject.AddComponent<CanvasGroup>();
            // Starts hidden until the first hint fades in.
            cg.alpha = 0f;
        }
        else Destroy(gameObject);
    }

    public void ShowHint(string localizationKey) => ShowHint(localizationKey, null);

    public void ShowHint(string localizationKey, float? fontSize)
    {
        hintQueue.Enqueue((localizationKey, fontSize));
        if (!isShowing) StartCoroutine(ProcessQueue());
    }

    private IEnumerator ProcessQueue()
    {
        isShowing = true;

        while (hintQueue.Count > 0)
        {
            var item = hintQueue.Dequeue();
            // Yielding an IEnumerator runs it as a nested coroutine and waits for it to finish
            // before the gap.
            yield return ShowSingleHint(item.key, item.size);
            yield return new WaitForSeconds(0.3f);
        }

        isShowing = false;
    }

    private IEnumerator ShowSingleHint(string key, float? fontSize)
    {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        cg.alpha = 0f;

        #region 文字与布局
        if (tmp != null)
        {
            var handle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync(
                "SystemHints", key);

            // Polls once per frame until the async lookup completes.
            while (!handle.IsDone)
                yield return null;

            tmp.text = handle.Result;
            if (fontSize.HasValue) tmp.fontSize = fontSize.Value;
            // With wrapping off, preferredWidth measures the text as one line; ForceMeshUpdate
            // recomputes the layout so the preferred sizes read below are current.
            tmp.enableWordWrapping = false;

            tmp.ForceMeshUpdate();

            // For example, text 400 wide with padding 20 gives 420; text 1500 wide gives 1520,
            // which is cut to 1200.
            float desiredWidth = tmp.preferredWidth + padding;
            float desiredHeight = tmp.preferredHeight + padding;
            float maxWidth = 1200f;

            rootRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Min(desiredWidth, maxWidth));
            rootRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, desiredHeight);
            // A top-right pivot makes anchoredPosition place the panel's top-right corner.
            rootRT.pivot = new Vector2(1f, 1f);
        }
        #endregion

        #region 动画
        Vector2 endPos = new Vector2(-30, -150);
        // With slideDistance 300, the panel starts at (270, -150) and moves left to (-30, -150).
        Vector2 startPos = endPos + new Vector2(slideDistance, 0);
        rootRT.anchoredPosition = startPos;

        float t = 0f;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            // Clamping makes the last frame land exactly on endPos with alpha 1, even when t
            // overshoots fadeDuration.
            float p = Mathf.Clamp01(t / fadeDuration);

            rootRT.anchoredPosition = Vector2.Lerp(startPos, endPos, Mathf.SmoothStep(0, 1, p));
            cg.alpha = p;
            yield return null;
        }

        yield return new WaitForSeconds(showDuration);

        t = 0f;
        // The exit point equals startPos, so the panel leaves the way it came while alpha drops to
        // 0.
        Vector2 exitPos = endPos + new Vector2(slideDistance, 0);
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            float p = Mathf.Clamp01(t / fadeDuration);

            rootRT.anchoredPosition = Vector2.Lerp(endPos, exitPos, Mathf.SmoothStep(0, 1, p));
            cg.alpha = 1 - p;
            yield return null;
        }
        #endregion
    }
}
