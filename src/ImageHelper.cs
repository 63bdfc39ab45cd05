/*
 * Shows an image loaded from Resources/Images/<name> and, when it is closed, hides the panel and
 * runs the callback it was given.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 展示一张图片（Resources/Images/&lt;name&gt;），点关闭按钮后隐藏并回调。
/// </summary>
public class ImageHelper : MonoBehaviour
{
    public static ImageHelper Instance;

    public GameObject panel;
    public Image image;
    public Button closeButton;

    void Awake()
    {
        Instance = this;
    }

    public void ShowImage(string imageName, Action onClose)
    {
        image.sprite = Resources.Load<Sprite>("Images/" + imageName);
        panel.SetActive(true);
        // Clears the previous callback so only the latest onClose runs.
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            panel.SetActive(false);
            onClose?.Invoke();
        });
    }
}
