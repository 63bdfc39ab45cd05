/*
 * A persistent singleton that plays a video file from StreamingAssets full-screen over everything
 * else. Awake builds a hidden overlay canvas holding a stretched RawImage. PlayVideo shows the
 * canvas and replaces the VideoPlayer component with a fresh one that renders into a new
 * screen-sized texture; the image stays black until preparation completes, and then OnPrepared
 * displays the texture and starts playback. When the end is reached, the canvas is hidden and the
 * stored callback runs. The coroutine wrapper yields until that callback fires.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class VideoManager : MonoBehaviour
{
    public static VideoManager Instance;

    private Canvas canvas;
    private RawImage rawImage;
    private VideoPlayer videoPlayer;
    private Action onFinished;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            InitPlayer();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void InitPlayer()
    {
        canvas = new GameObject("VideoCanvas").AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // The canvas is its own root object, so it needs its own DontDestroyOnLoad to survive
        // scene loads.
        DontDestroyOnLoad(canvas.gameObject);

        rawImage = new GameObject("VideoImage").AddComponent<RawImage>();
        rawImage.transform.SetParent(canvas.transform, false);

        RectTransform rt = rawImage.GetComponent<RectTransform>();
        // Anchors at 0 and 1 with zero offsets stretch the image across the whole canvas.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        canvas.gameObject.SetActive(false);
    }

    public void PlayVideo(string path, Action onFinish = null)
    {
        canvas.gameObject.SetActive(true);
        // Only one callback is held. A call made before the previous video ends replaces it, and
        // the earlier callback never runs.
        onFinished = onFinish;

        // 拼接完整路径
        string fullPath = Path.Combine(Application.streamingAssetsPath, path);

        // 清理旧播放器
        if (videoPlayer != null)
        {
            videoPlayer.loopPointReached -= OnVideoFinished;
            Destroy(videoPlayer.targetTexture);
            Destroy(videoPlayer);
        }

        // 创建新播放器（避免PrepareCompleted复用问题）
        videoPlayer = canvas.gameObject.AddComponent<VideoPlayer>();
        videoPlayer.renderMode = VideoRenderMode.RenderTexture;
        // Sized to the screen at call time; each call allocates a new RenderTexture and the old
        // player's is destroyed above.
        videoPlayer.targetTexture = new RenderTexture(Screen.width, Screen.height, 0);
        rawImage.texture = videoPlayer.targetTexture;
        videoPlayer.url = fullPath;
        videoPlayer.isLooping = false;
        videoPlayer.playOnAwake = false;

        ClearRenderTexture(videoPlayer.targetTexture);
        // Black is shown until OnPrepared swaps the render texture back in.
        rawImage.texture = Texture2D.blackTexture;  // 清除旧帧

        // 绑定新事件
        videoPlayer.loopPointReached += OnVideoFinished;
        videoPlayer.Prepare();
        videoPlayer.prepareCompleted += OnPrepared;
    }

    private void OnPrepared(VideoPlayer vp)
    {
        // Unsubscribing stops the handler from running again for this player.
        vp.prepareCompleted -= OnPrepared;
        
        rawImage.texture = vp.targetTexture; // 必须显式赋值
        vp.Play();
    }

    // 清理透明缓冲区
    private void ClearRenderTexture(RenderTexture rt)
    {
        if (rt == null) return;
        RenderTexture prev = RenderTexture.active;
        RenderTexture.active = rt;
        GL.Clear(true, true, Color.black);  // 确保非透明清除
        RenderTexture.active = prev;
    }

    private void OnVideoFinished(VideoPlayer vp)
    {
        // With isLooping off, the end of the clip raises this once and hides the canvas.
        canvas.gameObject.SetActive(false);
        onFinished?.Invoke();
    }

    // 异步等待协程
    public IEnumerator PlayVideoCoroutine(string path)
    {
        bool finished = false;
        PlayVideo(path, () => finished = true);
        // The lambda sets the captured local, and WaitUntil checks it every frame; if another
        // PlayVideo call replaces the callback first, this wait never ends.
        yield return new WaitUntil(() => finished);
    }
}
