/*
 * Spawns keyed labels on the scene's Canvas that either rise and fade over lifeTime or stay in
 * place, optionally tracking a world Transform every frame. Two static dictionaries shared by all
 * labels hold the live label for each key and whether that key should keep repeating. Show refuses
 * a key that still has a live label, and Update or StopRepeat removes the entry when its label is
 * destroyed. Repeating uses a coroutine on the ship controller that waits interval seconds and
 * calls Show again. If the previous label is still alive at that point, Show returns early and the
 * repetition ends.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class FloatingText : MonoBehaviour
{
    [Header("漂字参数")]
    public float lifeTime = 3f;
    /// <summary>
    /// Distance risen over the full lifeTime; with the defaults, a label halfway through its life
    /// is 10 units above its start.
    /// </summary>
    public float totalFloatDistance = 20f;

    [Header("初始位置偏移")]
    public Vector3 spawnOffset = Vector3.zero;

    /// <summary>
    /// When true, Update skips the timer, the rise and the fade, so the label lasts until
    /// StopRepeat or until something else destroys it.
    /// </summary>
    public bool persistent = false;

    private TextMeshProUGUI text;
    private RectTransform rect;
    private float timer = 0f;
    private Transform followTarget = null;
    private Vector2 startPos;

    /// <summary>
    /// Static, so the entries outlive scene loads; an entry can point at a destroyed label, which
    /// Unity's null comparison treats as null.
    /// </summary>
    private static Dictionary<string, FloatingText> activeTexts = new();
    private static Dictionary<string, bool> repeatFlags = new();

    public static void Show(
    string key,
    string message,
    Transform follow = null,
    Vector3? worldPos = null,
    bool repeat = false,
    float interval = 5f,
    Vector3? offset = null,
    bool persistent = false)
    {
        // A second Show with a live key is ignored, not replaced; call StopRepeat first to change
        // the text. A label its scene or canvas destroyed no longer counts as live.
        if (activeTexts.ContainsKey(key) && activeTexts[key] != null) return;

        GameObject canvas = GameObject.Find("Canvas");
        if (canvas == null) return;

        // The prefab is read from ShipController.Instance, so Show needs the ship singleton to
        // exist.
        GameObject go = GameObject.Instantiate(ShipController.Instance.expUpTextPrefab, canvas.transform);
        FloatingText ft = go.GetComponent<FloatingText>();
        ft.SetText(message);
        ft.followTarget = follow;
        ft.persistent = persistent;
        if (offset.HasValue) ft.spawnOffset = offset.Value;

        // Runs after the offset is assigned, so SetWorldPosition includes it; with a follow target
        // the world position is ignored because Update repositions the label every frame.
        if (follow == null && worldPos != null)
        {
            ft.SetWorldPosition(worldPos.Value);
        }

        // Registered even when not repeating, so a second Show with the same key is blocked until
        // this label is gone.
        activeTexts[key] = ft;

        // 一次展示结束后，如果指定为重复显示，则在 interval 后重启
        if (repeat)
        {
            repeatFlags[key] = true;
            // The coroutine runs on ShipController rather than the label, so it survives the
            // label's destruction; it stops if the ship object is disabled or destroyed.
            ShipController.Instance.StartCoroutine(ft.Repeat(key, message, follow, worldPos, interval));
        }
    }

    /// <summary>
    /// Clears the flag first so a pending Repeat won't show the label again, then destroys the live
    /// label and drops the key; unknown keys do nothing.
    /// </summary>
    public static void StopRepeat(string key)
    {
        if (repeatFlags.ContainsKey(key))
            repeatFlags[key] = false;

        if (activeTexts.ContainsKey(key))
        {
            if (activeTexts[key] != null)
                Destroy(activeTexts[key].gameObject);
            activeTexts.Remove(key);
        }
    }

    void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
        rect = GetComponent<RectTransform>();
        // Starting point of the rise when the label neither follows a target nor is placed by
        // SetWorldPosition, which overwrites it.
        startPos = rect.anchoredPosition + (Vector2)spawnOffset;
    }

    void Update()
    {
        if (!persistent)
        {
            timer += Time.deltaTime;
            // t runs from 0 to 1 over lifeTime; for example, lifeTime 3 and timer 1.5 give t =
            // 0.5, alpha 0.5 and half the float distance.
            float t = Mathf.Clamp01(timer / lifeTime);

            if (followTarget != null)
            {
                // Follow mode recomputes the screen point from Camera.main each frame and writes
                // rect.position, so startPos is not used here.
                Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, followTarget.position);
                rect.position = screenPos + (Vector2)spawnOffset + Vector2.up * (totalFloatDistance * t);
            }
            else
            {
                rect.anchoredPosition = startPos + Vector2.up * totalFloatDistance * t;
            }

            Color c = text.color;
            c.a = Mathf.Lerp(1f, 0f, t);
            text.color = c;

            if (timer >= lifeTime)
            {
                // Iterates a copy so that removing an entry does not alter the dictionary being
                // enumerated; only the key mapped to this label is removed.
                foreach (var kv in new Dictionary<string, FloatingText>(activeTexts))
                {
                    if (kv.Value == this)
                    {
                        activeTexts.Remove(kv.Key);
                        break;
                    }
                }
                Destroy(gameObject);
            }
        }
        else
        {
            if (followTarget != null)
            {
                Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, followTarget.position);
                rect.position = screenPos + (Vector2)spawnOffset;
            }
        }
    }

    public void SetText(string message)
    {
        if (text == null) text = GetComponent<TextMeshProUGUI>();
        text.richText = true;
        text.text = message;
    }

    private void SetWorldPosition(Vector3 worldPos)
    {
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas == null) return;

        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPos);

        // Maps viewport 0..1 to coordinates centred on the canvas; a 1920-wide canvas at viewport
        // x 0.75 gives 1440 - 960 = 480, which matches a centre-anchored label.
        Vector2 anchoredPos = new Vector2(
            viewportPos.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
            viewportPos.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f
        );

        rect.anchoredPosition = anchoredPos + (Vector2)spawnOffset;
        startPos = rect.anchoredPosition;
    }

    IEnumerator Repeat(string key, string message, Transform follow, Vector3? worldPos, float interval)
    {
        yield return new WaitForSeconds(interval);
        // The flag is checked again after the wait, so a StopRepeat during the interval cancels
        // the next showing.
        if (repeatFlags.ContainsKey(key) && repeatFlags[key])
        {
            // persistent is not passed on, so every repeat uses its default of false.
            Show(key, message, follow, worldPos, true, interval, spawnOffset);
        }
    }
}
