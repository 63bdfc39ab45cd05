/*
 * Plays battle videos from StreamingAssets into a UI RawImage, using a VideoPlayer added at
 * runtime. Awake builds the player and its RenderTexture. Start registers fourteen clip paths by
 * key and starts "Start". Play swaps the URL and the single end-of-clip handler. A clip played
 * with loopIdleAfter hands over to "Idle" when it ends, and Idle re-arms the same handover, so it
 * replays until another Play replaces it, even though the player's own looping is off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class BattleAnimator : MonoBehaviour
{
    [Header("视频播放器 (Unity 自带)")]
    public RawImage targetImage;         // UI 里的 RawImage
    private VideoPlayer videoPlayer;     // 动态添加的播放器

    private string currentClip;
    private Dictionary<string, string> clips = new Dictionary<string, string>();
    private VideoPlayer.EventHandler currentFinishedHandler;
    private RenderTexture rt;            // Awake 中创建，OnDestroy 时释放

    void Awake()
    {
        // 动态挂载播放器
        videoPlayer = gameObject.AddComponent<VideoPlayer>();
        // Frames are drawn into rt rather than to a camera, and targetImage displays that texture.
        videoPlayer.renderMode = VideoRenderMode.RenderTexture;
        videoPlayer.isLooping = false;

        // 自动创建一个 RenderTexture
        rt = new RenderTexture(1920, 1080, 0);
        videoPlayer.targetTexture = rt;
        targetImage.texture = rt;
    }

    void Start()
    {
        // 注册视频资源路径（放在 StreamingAssets）
        clips["Start"] = Application.streamingAssetsPath + "/duel/start_anim.mp4";
        clips["Idle"] = Application.streamingAssetsPath + "/duel/idle_anim.mp4";
        clips["Win"] = Application.streamingAssetsPath + "/duel/win_anim.mp4";
        clips["Lose"] = Application.streamingAssetsPath + "/duel/lose_anim.mp4";
        clips["Draw"] = Application.streamingAssetsPath + "/duel/draw_anim.mp4";

        // Matchup keys follow "<first>Vs<second>" over Thrust, Defense and Balanced, giving nine
        // clips besides the five state clips.
        clips["ThrustVsThrust"] = Application.streamingAssetsPath + "/duel/thrust_vs_thrust.mp4";
        clips["ThrustVsDefense"] = Application.streamingAssetsPath + "/duel/thrust_vs_defense.mp4";
        clips["ThrustVsBalanced"] = Application.streamingAssetsPath + "/duel/thrust_vs_balanced.mp4";

        clips["DefenseVsThrust"] = Application.streamingAssetsPath + "/duel/defense_vs_thrust.mp4";
        clips["DefenseVsDefense"] = Application.streamingAssetsPath + "/duel/defense_vs_defense.mp4";
        clips["DefenseVsBalanced"] = Application.streamingAssetsPath + "/duel/defense_vs_balanced.mp4";
        
        clips["BalancedVsThrust"] = Application.streamingAssetsPath + "/duel/balanced_vs_thrust.mp4";
        clips["BalancedVsDefense"] = Application.streamingAssetsPath + "/duel/balanced_vs_defense.mp4";
        clips["BalancedVsBalanced"] = Application.streamingAssetsPath + "/duel/balanced_vs_balanced.mp4";

        // 初始化播放 Start
        Play("Start", true);
    }

    public void Play(string key, bool loopIdleAfter = false, System.Action onFinished = null)
    {
        // An unknown key leaves the current clip and its end handler untouched.
        if (!clips.ContainsKey(key))
        {
            Debug.LogWarning("❌ 未找到视频 " + key);
            return;
        }

        videoPlayer.url = clips[key];
        videoPlayer.Play();
        currentClip = key;

        // 移除旧的监听器
        videoPlayer.loopPointReached -= OnStartFinished;
        // Only one end handler is kept, so a clip replaced mid-play never fires its old callback.
        if (currentFinishedHandler != null)
            videoPlayer.loopPointReached -= currentFinishedHandler;

        if (loopIdleAfter)
        {
            // 播完后自动转为 Idle
            // OnStartFinished 将处理到 Idle 的切换
            currentFinishedHandler = (vp) => { OnStartFinished(vp); onFinished?.Invoke(); };
        }
        else
        {
            // 否则直接执行回调
            currentFinishedHandler = (vp) => { onFinished?.Invoke(); };
        }
        videoPlayer.loopPointReached += currentFinishedHandler;
    }

    /// <summary>
    /// Reached only through the loopIdleAfter handler; Play("Idle", true) re-arms that handler,
    /// which is how Idle repeats.
    /// </summary>
    private void OnStartFinished(VideoPlayer vp)
    {
        // 移除监听，防止重复调用
        vp.loopPointReached -= OnStartFinished;
        // 切换为待机动画，循环播放
        Play("Idle", true);
    }

    void OnDestroy()
    {
        Destroy(rt);
    }
}
