/*
 * Switches scenes from a UI call: first attempts to save the scene being left, then loads the
 * named scene.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class SceneController : MonoBehaviour
{
    public void LoadScene(string sceneName)
    {
        SaveManager.SaveGame();
        SceneManager.LoadScene(sceneName);
    }
}
