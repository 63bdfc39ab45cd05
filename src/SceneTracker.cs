/*
 * A persistent singleton that records the previous and current scene names on each scene load and
 * places the ship when the sea map opens. While the sea map is active, LateUpdate copies the
 * ship's transform into the game manager every frame. On a return from a battle, duel or dialog
 * scene, that copy is restored. Entering the sea map from any other scene prefers the current
 * port's spawn point and falls back to the copy. After each load, the goal manager is asked to
 * check goals for the new scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTracker : MonoBehaviour
{
    public static SceneTracker Instance;
    
    public string lastScene { get; private set; }
    public string currentScene { get; private set; }
    

    void Awake()
    {
        // A duplicate tracker, for example one created by reloading a scene that contains it, is
        // destroyed, so only the first tracker's sceneLoaded subscription exists.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            
            // 初始化
            currentScene = SceneManager.GetActiveScene().name;
            // Until the first scene change, ReturnToLastScene reloads the current scene.
            lastScene = currentScene; // 初始时两者相同

            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 在海图上每帧记下船位置：离开海图时旧船在 sceneLoaded 之前已被销毁。
    /// </summary>
    void LateUpdate()
    {
        if (currentScene == "SeaScene" && ShipController.Instance != null)
        {
            GameManager.Instance.lastShipPosition = ShipController.Instance.transform.position;
            GameManager.Instance.lastShipRotation = ShipController.Instance.transform.rotation;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The shift has to happen before currentScene is overwritten; otherwise both names would
        // hold the new scene.
        lastScene = currentScene;
        currentScene = scene.name;

        // 如果是从战斗返回 SeaScene，恢复船位置
        if (currentScene == "SeaScene" && ShipController.Instance != null)
        {
            bool positionRestored = false;
            if (lastScene == "BattleScene" || 
                lastScene == "DuelScene" || 
                lastScene == "DialogScene")
            {
                // Vector3.zero means no position was recorded, so a ship that really stood at the
                // world origin is treated as unrecorded.
                if (GameManager.Instance.lastShipPosition != Vector3.zero)
                {
                    ShipController.Instance.transform.position = GameManager.Instance.lastShipPosition;
                    ShipController.Instance.transform.rotation = GameManager.Instance.lastShipRotation;
                    positionRestored = true;
                }
                else
                {
                    Debug.LogWarning("[SceneTracker] 从 " + lastScene + " 返回 SeaScene，但未记录船位置！");
                }
            }
            else
            {
                // 从其他场景进入海图，优先使用当前港口的出航点
                string portKey = GameManager.Instance.currentPort;
                if (!string.IsNullOrEmpty(portKey))
                {
                    // A portKey of "A", for example, loads the asset at "Data/Ports/PortA".
                    PortData portData = Resources.Load<PortData>("Data/Ports/Port" + portKey);
                    // A spawn position of zero counts as undefined, the same as a missing asset.
                    if (portData != null && portData.seaSpawnPosition != Vector3.zero)
                    {
                        ShipController.Instance.transform.position = portData.seaSpawnPosition;
                        ShipController.Instance.transform.rotation = portData.seaSpawnRotation;
                        positionRestored = true;
                    }
                    else
                    {
                        Debug.Log($"[SceneTracker] 港口 {portKey} 未定义出航点，尝试使用旧位置。");
                    }
                }
                
                // 备选：如果没有有效的港口出航点，再尝试用 lastShipPosition
                if (!positionRestored && GameManager.Instance.lastShipPosition != Vector3.zero)
                {
                    // Reached when the port key is empty, the port asset is missing or its spawn
                    // is zero, provided a position was recorded on the sea map earlier.
                    ShipController.Instance.transform.position = GameManager.Instance.lastShipPosition;
                    ShipController.Instance.transform.rotation = GameManager.Instance.lastShipRotation;
                    positionRestored = true;
                }
                
            }
            // When nothing was restored, the ship stays where the scene itself placed it.
            if (!positionRestored)
            {
                Debug.Log("[SceneTracker] SeaScene 未能恢复船位置，使用默认位置");
            }
        }
        

        // 检查任务
        GoalManager.Instance?.CheckGoalsForScene(currentScene);
    }

    public void ReturnToLastScene()
    {
        if (!string.IsNullOrEmpty(lastScene))
        {
            // lastScene keeps its value until the load completes, then becomes the name of the
            // scene being left.
            SceneManager.LoadScene(lastScene);
        }
        else
        {
            Debug.LogWarning("[SceneTracker] lastScene 未设置，无法返回");
        }
    }
}
