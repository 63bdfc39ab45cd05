/*
 * The space key flips a static paused flag and sets Time.timeScale to 0 or 1, stopping or
 * restoring scaled time.
 */
using UnityEngine;

public class BattlePauseManager : MonoBehaviour
{
    public static bool IsPaused { get; private set; }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            TogglePause();
        }
    }

    public void TogglePause()
    {
        IsPaused = !IsPaused;
        Time.timeScale = IsPaused ? 0f : 1f;

        Debug.Log(IsPaused ? "战场已暂停" : "战场已恢复");
    }
}
