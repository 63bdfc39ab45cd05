/*
 * Spawns a confirmation dialog from one shared prefab and passes the message and both callbacks to
 * that instance's ConfirmDialog component. confirmDialogPrefab must be assigned before ShowConfirm
 * is called.
 */
using UnityEngine;
using System;
public static class DialogHelper
{
    /// <summary>
    /// 全局共享的确认框 Prefab
    /// </summary>
    public static GameObject confirmDialogPrefab;

    /// <summary>
    /// 显示一个确认框
    /// </summary>
    /// <param name="message">确认信息</param>
    /// <param name="onConfirm">确认按钮回调</param>
    /// <param name="onCancel">取消/关闭按钮回调</param>
    public static void ShowConfirm(string message, Action onConfirm, Action onCancel)
    {
        // Without a prefab, the call logs an error, and neither callback ever runs.
        if (confirmDialogPrefab == null)
        {
            Debug.LogError("[DialogHelper] confirmDialogPrefab 未设置");
            return;
        }

        GameObject dialog = GameObject.Instantiate(confirmDialogPrefab);
        var confirmScript = dialog.GetComponent<ConfirmDialog>();
        // If the prefab has no ConfirmDialog, the spawned instance stays in the scene but is never
        // shown, and no callback fires.
        if (confirmScript != null)
        {
            confirmScript.Show(message, onConfirm, onCancel);
        }
    }
}
