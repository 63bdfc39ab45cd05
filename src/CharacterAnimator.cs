/*
 * Animates a UI Image with sprite sequences loaded from Resources, keeping one playback coroutine
 * at a time. Start loads the idle and thrust frames and starts the idle loop. PlayAction stops
 * whatever is running before starting the requested sequence, and the thrust sequence calls
 * PlayAction again to return to idle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CharacterAnimator : MonoBehaviour
{
    [Header("UI Image")]
    public Image targetImage; // 用来显示海盗动画的 Image

    [Header("帧动画设置")]
    public float frameDuration = 0.15f; // 每帧时长

    private Sprite[] idleFrames;
    private Sprite[] thrustFrames;

    private Coroutine currentCoroutine;

    void Start()
    {
        // 加载待机和突刺序列帧
        idleFrames = LoadFrames("Images/Duel/pirate", "Pirate_Idle_", new int[] { 0, 1, 2, 4 });
        thrustFrames = LoadFrames("Images/Duel/pirate", "Pirate_Thrust_", new int[] { 0, 1, 2, 3, 4 });

        PlayAction(CharacterAction.Idle);
    }

    Sprite[] LoadFrames(string folder,string prefix, int[] indices)
    {
        Sprite[] frames = new Sprite[indices.Length];
        for (int i = 0; i < indices.Length; i++)
        {
            string path = folder +"/"+ prefix + indices[i];
            frames[i] = Resources.Load<Sprite>(path);
            // A missing sprite stays null in the array; playback skips it but still waits its
            // frame time, so the previous sprite shows longer.
            if (frames[i] == null)
                Debug.LogWarning("CharacterAnimator: 加载失败 -> " + path);
        }
        return frames;
    }

    public void PlayAction(CharacterAction action)
    {
        // Stopping happens before the switch, so an action with no case leaves the image frozen on
        // its last sprite.
        if (currentCoroutine != null) StopCoroutine(currentCoroutine);

        switch (action)
        {
            case CharacterAction.Idle:
                currentCoroutine = StartCoroutine(PlayLoop(idleFrames));
                break;
            case CharacterAction.Thrust:
                currentCoroutine = StartCoroutine(PlayOnceThenIdle(thrustFrames));
                break;

            default:
                break;
        }
    }

    IEnumerator PlayLoop(Sprite[] frames)
    {
        if (frames.Length == 0) yield break;

        int index = 0;
        while (true)
        {
            if (frames[index] != null)
                targetImage.sprite = frames[index];

            // The modulo wraps the index: four idle frames at 0.15 s each make a 0.6 s cycle.
            index = (index + 1) % frames.Length;
            yield return new WaitForSeconds(frameDuration);
        }
    }

    IEnumerator PlayOnceThenIdle(Sprite[] frames)
    {
        if (frames.Length == 0) yield break;

        // 播放动作动画
        foreach (var frame in frames)
        {
            if (frame != null)
                targetImage.sprite = frame;
            yield return new WaitForSeconds(frameDuration);
        }

        // 动作动画播完 → 回到待机
        PlayAction(CharacterAction.Idle);
    }
}
