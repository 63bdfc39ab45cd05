/*
 * Runs one fleet battle: Start freezes the world flow, spawns the player's owned ships and an
 * enemy fleet (from the static composition or at random) in formations, and each frame ticks every
 * ship's behavior against the opposing list and handles click or box selection. Ships leave the
 * two lists when destroyed or retreated, and the battleEnded flag lets only one outcome coroutine
 * start. Victory, defeat and escape each wait 1.5 seconds. Victory and escape then rebuild
 * GameManager.ownedShips from the ships still in battle plus those that retreated, before rewards
 * or the return to the sea scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class BattleManager : MonoBehaviour
{
    [Header("队伍列表")]
    public List<BattleShipController> playerShips = new List<BattleShipController>();
    public List<BattleShipController> enemyShips = new List<BattleShipController>();

    [Header("船只预制体")]
    public GameObject battleShipPrefab;

    [Header("血条预制体")]
    public GameObject hpBarPrefab;

    [Header("生成点")]
    public Transform playerSpawnPoint;
    public Transform enemySpawnPoint;

    [Header("是否自动开战")]
    public bool autoStart = true;

    [Header("战场圆形参数")]
    public Vector3 battleCenter = Vector3.zero;
    public float battleRadius = 40f;

    [Header("布阵方式")]
    public FormationType playerFormation = FormationType.TwinSnake;

    [Header("旗舰标识（仅视觉）")]
    public Color playerFlagshipColor = new Color(0.2f, 1f, 0.2f, 1f);
    public Color enemyFlagshipColor = new Color(1f, 0.85f, 0.2f, 1f);
    /// <summary>
    /// Multiplies the prefab scale of the index-0 ship of each fleet; 1.0 leaves the flagship the
    /// same size as the others.
    /// </summary>
    [Range(0.5f, 2f)] public float flagshipScaleMultiplier = 1.0f;

    [Header("VictoryLoot UI Prefab")]
    public GameObject victoryLootUIPrefab;

    /// <summary>
    /// Static, so it is read across scene loads; HandleVictory consumes it and sets it back to null
    /// at the end, so a later victory does not reuse old loot.
    /// </summary>
    public static LootResult pendingLoot;

    // 战斗开始前由外部（如 DuelManager）设定敌方编制编号 → 数量
    //   Key  = ShipData.shipId   (例如 "NavyMerchantrShip")
    //   Value = 该型号舰只数量
    //   若为 null 或未设置，则继续走原有的随机编制逻辑。
    public static Dictionary<string, int> enemyFleetComposition = null;

    public FormationType enemyFormation = FormationType.Grid;

    // 战斗状态标记（对外只读应观察这些字段）
    [HideInInspector] public bool playerFleetInCombat = false;
    [HideInInspector] public bool enemyFleetInCombat = false;

    [Header("选中相关")]
    public List<BattleShipController> selectedShips = new List<BattleShipController>();
    private Vector3 dragStartScreenPos;
    private bool isDragging = false;
    /// <summary>
    /// Set as the first step of each outcome coroutine, so later Update calls and
    /// NotifyShipDestroyed cannot start a second outcome.
    /// </summary>
    private bool battleEnded = false;
    /// <summary>
    /// Ships removed from battle by MarkShipRetreated, without duplicates; a non-empty list turns a
    /// wiped-out player fleet into an escape instead of a defeat, and its ships are put back into
    /// ownedShips.
    /// </summary>
    private List<BattleShipController> retreatedShips = new();

    // ——————— 暂停模式：在 Start 中先冻结 ———————
    private void Start()
    {
        // In this class only HandleEscape calls ResumeAll, so the other outcomes leave the world
        // flow frozen when they hand over to their UI or scene.
        WorldFlowManager.Instance.FreezeAll();   // 道中冻结本身
        if (autoStart)
        {
            SpawnPlayerFleet();

            // 优先使用 DuelManager 传入的数量编制，否则回退到随机编制
            if (enemyFleetComposition != null && enemyFleetComposition.Count > 0)
            {
                SpawnEnemyFleetFromComposition(enemyFleetComposition);
            }
            else
            {
                SpawnEnemyFleetRandom();
            }
            // 简易旗舰互为目标
            if (playerShips.Count > 0 && enemyShips.Count > 0)
                playerShips[0].flagshipTarget = GetFleetCenter(enemyShips);
            // Index 0 of each list is the flagship set by the spawn loops; its target is the other
            // fleet's center at the moment of spawning, computed here and again only in OnReset.
            if (enemyShips.Count > 0 && playerShips.Count > 0)
                enemyShips[0].flagshipTarget = GetFleetCenter(playerShips);
        }
    }
 
    /// <summary>
    /// Averages the positions of the non-null ships; for ships at (0,0,0) and (4,2,0) the result is
    /// (2,1,0). Unity's null check also skips ships whose GameObject has been destroyed.
    /// </summary>
    public Vector3 GetFleetCenter(List<BattleShipController> fleet)
    {
        Vector3 sum = Vector3.zero;
        int count = 0;
        foreach (var ship in fleet)
        {
            if (ship == null) continue;
            sum += ship.transform.position;
            count++;
        }

        // An empty or all-null fleet yields Vector3.zero, which is indistinguishable from a fleet
        // really centered at the origin.
        if (count <= 0)
            return Vector3.zero;
        return sum / count;
    }

    private void Update()
    {
        // Once an outcome has begun, ship ticking and selection both stop.
        if (battleEnded) return;

        // 战士逻辑
        foreach (var ship in new List<BattleShipController>(playerShips))
        {
            // The loop walks a copy, so a list that shrinks during a tick does not break the
            // enumeration; TickBehavior gets the live opposing list.
            if (ship != null)
                ship.TickBehavior(enemyShips, this);
        }

        foreach (var ship in new List<BattleShipController>(enemyShips))
        {
            if (ship != null)
                ship.TickBehavior(playerShips, this);
        }

        // 胜负判定
        if (enemyShips.Count == 0)
        {
            // 玩家胜利
            if (!battleEnded)
                StartCoroutine(HandleVictory());
        }
        else if (playerShips.Count == 0 && !battleEnded)
        {
            // 玩家失败或撤退
            if (retreatedShips.Count > 0)
            {
                // Escape is chosen whenever at least one ship has retreated, even if every other
                // player ship was destroyed.
                StartCoroutine(HandleEscape());
            }
            else
            {
                StartCoroutine(HandleDefeat());  // 全灭
            }
        }

        // 选择逻辑
        HandleSelection();
    }

    private void HandleSelection()
    {
        // Press records the screen-space start; the box is drawn by OnGUI while isDragging holds
        // and resolved only on release.
        if (Input.GetMouseButtonDown(0))
        {
            dragStartScreenPos = Input.mousePosition;
            isDragging = true;
        }

        if (Input.GetMouseButtonUp(0))
        {
            Vector3 dragEndScreenPos = Input.mousePosition;
            isDragging = false;

            // 计算屏幕空间中的矩形区域
            Vector3 worldStart = Camera.main.ScreenToWorldPoint(dragStartScreenPos);
            // z is forced to 0 so both corners lie in the 2D plane the ships and colliders use.
            worldStart.z = 0f;
            Vector3 worldEnd = Camera.main.ScreenToWorldPoint(dragEndScreenPos);
            worldEnd.z = 0f;

            // The rect is normalised to a positive size whatever direction the drag took, e.g. a
            // drag from (5,3) to (2,7) gives x=2, y=3, width=3, height=4.
            Rect selectionRect = new Rect(
                Mathf.Min(worldStart.x, worldEnd.x),
                Mathf.Min(worldStart.y, worldEnd.y),
                Mathf.Abs(worldEnd.x - worldStart.x),
                Mathf.Abs(worldEnd.y - worldStart.y)
            );

            // 清空旧选中
            selectedShips.Clear();

            // Both sides must be under 0.1 world units to count as a click; a drag 0.05 wide and 5
            // tall still runs the box branch.
            if (selectionRect.width < 0.1f && selectionRect.height < 0.1f)
            {
                // 只是点了一下
                Vector3 clickedWorldPos = Camera.main.ScreenToWorldPoint(dragEndScreenPos);
                clickedWorldPos.z = 0f;

                // Raycast to detect clicked ship
                var hit = Physics2D.OverlapPoint(clickedWorldPos);
                selectedShips.Clear();
                if (hit != null)
                {
                    // A click can pick a ship of either side, and the first collider found at that
                    // point decides which.
                    var ship = hit.GetComponent<BattleShipController>();
                    if (ship != null)
                    {
                        selectedShips.Add(ship);
                        // The second argument carries the ship's own side, and each deselect call
                        // below passes the side of the list it walks.
                        ship.SetSelected(true, ship.isPlayerShip);
                    }
                }
                // Deselect all other ships
                foreach (var s in playerShips)
                    if (s != null && !selectedShips.Contains(s)) s.SetSelected(false, true);
                foreach (var s in enemyShips)
                    if (s != null && !selectedShips.Contains(s)) s.SetSelected(false, false);
            }
            else
            {
                // 框选
                selectedShips.Clear();
                // First try to select player ships
                foreach (var ship in playerShips)
                {
                    if (ship == null) continue;

                    // Check if ship is within the selection rectangle (using bounds)
                    var bounds = ship.GetComponent<SpriteRenderer>().bounds;
                    // Overlap is tested against the sprite's world-space bounds, so touching any
                    // part of the sprite is enough; a prefab without a SpriteRenderer would fail
                    // here.
                    Rect shipRect = new Rect(bounds.min.x, bounds.min.y, bounds.size.x, bounds.size.y);

                    if (selectionRect.Overlaps(shipRect, true))
                    {
                        selectedShips.Add(ship);
                        ship.SetSelected(true, true);
                    }
                    else
                    {
                        ship.SetSelected(false, true);
                    }
                }
                // If no player ships selected, try enemy ships
                if (selectedShips.Count == 0)
                {
                    // Enemy ships are considered only when the box caught no player ship; in this
                    // branch they get the highlight while selectedShips stays empty.
                    foreach (var ship in enemyShips)
                    {
                        if (ship == null) continue;
                        var bounds = ship.GetComponent<SpriteRenderer>().bounds;
                        Rect shipRect = new Rect(bounds.min.x, bounds.min.y, bounds.size.x, bounds.size.y);
                        if (selectionRect.Overlaps(shipRect, true))
                        {
                            ship.SetSelected(true, false);
                        }
                        else
                        {
                            ship.SetSelected(false, false);
                        }
                    }
                }
                else
                {
                    foreach (var ship in enemyShips)
                        if (ship != null) ship.SetSelected(false, false);
                }
            }
        }

        // Update UI availability after selection (if BattleUI exists in scene)
        var uiController = UnityEngine.Object.FindObjectOfType<BattleUI>();
        // Runs every frame, not only after a release, so the operate buttons always reflect the
        // current selection.
        if (uiController != null) uiController.UpdateOperateButtons();
    }


    /// <summary>
    /// Victory is checked before defeat or escape. StartCoroutine runs HandleVictory up to its first
    /// yield, which sets battleEnded, so the check below cannot also fire.
    /// </summary>
    public void NotifyShipDestroyed(BattleShipController ship)
    {
        // The ship object itself is kept, so its sourceInstance stays readable when ownedShips is
        // rebuilt.
        if (ship == null) return;

        if (playerShips.Contains(ship))
        {
            playerShips.Remove(ship);
            // 不直接 Destroy，赎渊上下文继续用 sourceInstance 结算
        }

        // A ship is removed from whichever list holds it; one not in either list still triggers
        // the outcome checks below.
        if (enemyShips.Contains(ship))
            enemyShips.Remove(ship);

        if (enemyShips.Count == 0 && !battleEnded)
            StartCoroutine(HandleVictory());

        if (playerShips.Count == 0 && !battleEnded)
            StartCoroutine(retreatedShips.Count > 0 ? HandleEscape() : HandleDefeat());
    }


    void OnGUI()
    {
        if (isDragging)
        {
            Vector3 currentScreenPos = Input.mousePosition;

            // 计算屏幕空间框选区域（左上角为原点）
            float left = Mathf.Min(dragStartScreenPos.x, currentScreenPos.x);
            // GUI space has its origin at the top left while mouse y grows upward, so the top edge
            // is Screen.height minus the larger y: with a 1080 px screen and a drag from y=200 to
            // y=500, top is 580 and height is 300.
            float top = Screen.height - Mathf.Max(dragStartScreenPos.y, currentScreenPos.y);
            float width = Mathf.Abs(currentScreenPos.x - dragStartScreenPos.x);
            float height = Mathf.Abs(currentScreenPos.y - dragStartScreenPos.y);

            // 绘制边框
            GUI.color = new Color(0.2f, 0.6f, 1f, 0.25f); // 半透明蓝
            // A tinted white texture gives the translucent fill, then the color is reset to white
            // so the box outline and any later GUI calls are not tinted.
            GUI.DrawTexture(new Rect(left, top, width, height), Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.Box(new Rect(left, top, width, height), "");
        }
    }


    private void SpawnPlayerFleet()
    {
        // With no owned ships nothing spawns, and Update will resolve the empty player list as a
        // defeat on the next frame.
        int count = GameManager.Instance.ownedShips.Count;
        if (count == 0) return;

        // Positions are built around the spawn point, one per owned ship, in ownedShips order.
        Vector3[] positions = FormationManager.GenerateFormation(playerFormation, count, playerSpawnPoint.position, 180f);
        BattleShipController flagship = null;

        for (int i = 0; i < count; i++)
        {
            // The owned ShipInstance object itself is passed in, so the loss pass can later match
            // battle ships to ownedShips entries by reference.
            ShipInstance instance = GameManager.Instance.ownedShips[i];
            BattleShipController controller = CreateShip(positions[i], true, instance);

            if (i == 0)
            {
                flagship = controller;
                controller.isFlagship = true;
                // Scale and color are applied after CreateShip, so the flagship color replaces the
                // faction tint set there.
                controller.transform.localScale *= flagshipScaleMultiplier;
                var sr = controller.GetComponent<SpriteRenderer>();
                if (sr != null) sr.color = playerFlagshipColor;
            }

            // 确保所有队员都知道自己的旗舰是谁
            controller.flagship = flagship;
            // Offsets are relative to the flagship's slot, so the flagship's own offset is zero;
            // slots at (10,0,0) and (13,-2,0) give the second ship (3,-2,0).
            controller.formationOffset = positions[i] - positions[0];
            controller.formationTarget = positions[i];
        }
    }

    private void SpawnEnemyFleetRandom()
    {
        // Random.Range with int arguments excludes the upper bound, so the random fleet has 4 or 5
        // ships.
        int count = Random.Range(4, 6);
        Vector3[] positions = FormationManager.GenerateFormation(enemyFormation, count, enemySpawnPoint.position, 0f);
        BattleShipController flagship = null;

        // Every ShipData asset under this Resources folder is eligible, and each slot picks one
        // uniformly, so repeats are possible.
        ShipData[] allTypes = Resources.LoadAll<ShipData>("Data/Ships");

        for (int i = 0; i < count; i++)
        {
            ShipData type = allTypes[Random.Range(0, allTypes.Length)];
            BattleShipController controller = CreateShip(positions[i], false, new ShipInstance(type));

            if (i == 0)
            {
                flagship = controller;
                controller.isFlagship = true;
                controller.transform.localScale *= flagshipScaleMultiplier;
                var sr = controller.GetComponent<SpriteRenderer>();
                if (sr != null) sr.color = enemyFlagshipColor;
            }

            // 确保所有队员都知道自己的旗舰是谁
            controller.flagship = flagship;
            controller.formationOffset = positions[i] - positions[0];
            controller.formationTarget = positions[i];
        }
    }

    private void SpawnEnemyFleetFromComposition(Dictionary<string, int> composition)
    {
        List<ShipData> shipPool = new List<ShipData>(Resources.LoadAll<ShipData>("Data/Ships"));
        List<ShipInstance> fleetToSpawn = new List<ShipInstance>();

        foreach (var kvp in composition)
        {
            string shipId = kvp.Key;
            int amount = kvp.Value;
            // The first asset whose shipId matches is used as the template for every copy of that
            // type.
            ShipData template = shipPool.Find(s => s.shipId == shipId);
            // Unknown ids are logged and skipped, so the rest of the composition still spawns.
            if (template == null)
            {
                Debug.LogWarning($"⚠️ 未找到船型: {shipId}");
                continue;
            }

            // An amount of zero or less adds no ships of that type.
            for (int i = 0; i < amount; i++)
            {
                fleetToSpawn.Add(new ShipInstance(template));
            }
        }

        // If nothing resolved, no enemies exist and the next Update sees an empty enemy list and
        // declares victory.
        if (fleetToSpawn.Count == 0)
            return;

        Vector3[] positions = FormationManager.GenerateFormation(enemyFormation, fleetToSpawn.Count, enemySpawnPoint.position, 0f);
        BattleShipController flagship = null;

        for (int i = 0; i < fleetToSpawn.Count; i++)
        {
            // The flagship is the first ship of the first entry in the dictionary's enumeration
            // order.
            BattleShipController controller = CreateShip(positions[i], false, fleetToSpawn[i]);

            if (i == 0)
            {
                flagship = controller;
                controller.isFlagship = true;
                controller.transform.localScale *= flagshipScaleMultiplier;
                var sr = controller.GetComponent<SpriteRenderer>();
                if (sr != null) sr.color = enemyFlagshipColor;
            }

            controller.flagship = flagship;
            controller.formationOffset = positions[i] - positions[0];
            controller.formationTarget = positions[i];
        }
    }

    private BattleShipController CreateShip(Vector3 position, bool isPlayer, ShipInstance data)
    {
        GameObject obj = Instantiate(battleShipPrefab, position, Quaternion.identity);
        var controller = obj.GetComponent<BattleShipController>();
        // Links the battle ship back to its data object; the end-of-battle passes read ownedShips
        // membership through this field.
        controller.sourceInstance = data;

        // 设置基本属性
        controller.MaxHP = data.data.durability;
        // Every ship starts at full health equal to the template's durability.
        controller.HP = controller.MaxHP;
        // Damage scales linearly with cannon count: 4 cannons give 48.
        controller.attackDamage = data.data.cannons * 12;
        // Sail and oar speed are summed then scaled: 10 and 5 give 0.45.
        controller.moveSpeed = (data.data.sailSpeed + data.data.oarSpeed) * 0.03f;
        // Ships without cannons get range 0.
        controller.attackRange = data.data.cannons > 0 ? 12f : 0f;

        // 必须在任何行为逻辑访问前设置阵营
        controller.isPlayerShip = isPlayer;

        // Registration happens before the HP bar and fire point are attached, so the ship is in
        // its fleet list when CreateShip returns.
        if (isPlayer)
            playerShips.Add(controller);
        else
            enemyShips.Add(controller);

        // 阵营色：以 SpriteRenderer 为唯一视觉表达（戰前不依赖玩家操作）
        var sr = obj.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            // Both side-color fields receive the same faction tint chosen by isPlayer.
            Color color = isPlayer ? new Color(0.6f, 0.9f, 1f, 1f) : new Color(1f, 0.6f, 0.6f, 1f);
            sr.color = color;
            controller.playerShipColor = color;
            controller.enemyShipColor = color;
        }

        // 挂载血条 UI 必须在属性就绪之后
        AttachHPBar(controller);

        // 设置炮口位置（若有子物体）
        controller.firePoint = obj.transform.Find("FirePoint");

        return controller;
    }
    private void AttachHPBar(BattleShipController ship)
    {
        // Without a prefab the ship simply has no hpBar.
        if (hpBarPrefab == null) return;

        // Parented to the ship so it follows it; placed 1.5 units above and scaled to a tenth.
        GameObject bar = Instantiate(hpBarPrefab, ship.transform);
        bar.transform.localPosition = new Vector3(0, 1.5f, 0);
        bar.transform.localScale = Vector3.one * 0.1f;

        // The slider spans 0 to MaxHP and starts full, matching the HP set in CreateShip.
        ship.hpBar = bar.GetComponentInChildren<Slider>();
        if (ship.hpBar != null)
        {
            ship.hpBar.minValue = 0f;
            ship.hpBar.maxValue = (float)ship.MaxHP;
            ship.hpBar.value = (float)ship.HP;
        }
        else
        {
            Debug.LogError("HP Bar prefab does not have a Slider component!");
        }
    }

    // ——————— UI 按钮回调 ———————
    public void OnAllRetreat()
    {
        // These three buttons give the same command to every live player ship, ignoring the
        // current selection.
        foreach (var s in playerShips) if (s != null) s.SetCommand(BattleShipController.BattleCommand.Retreat);
    }
    public void OnAllStop()
    {
        foreach (var s in playerShips) if (s != null) s.SetCommand(BattleShipController.BattleCommand.Stop);
    }
    public void OnAllAttack()
    {
        foreach (var s in playerShips) if (s != null) s.SetCommand(BattleShipController.BattleCommand.Auto);
    }

    /// <summary>
    /// Destroys both fleets and rebuilds them with the same spawn rules Start uses; battleEnded and
    /// the frozen world state are left as they are.
    /// </summary>
    public void OnReset()
    {
        foreach (var s in playerShips) if (s != null) Destroy(s.gameObject);
        foreach (var s in enemyShips) if (s != null) Destroy(s.gameObject);
        playerShips.Clear();
        enemyShips.Clear();
        retreatedShips.Clear();   // 撤退的船也随全队重新生成

        // 重置战斗标记
        playerFleetInCombat = false;
        enemyFleetInCombat = false;

        // ownedShips is read afresh here, so a reset after the loss pass respawns only ships that
        // survived it.
        SpawnPlayerFleet();

        // 重置时也复用玩家指定的编制
        if (enemyFleetComposition != null && enemyFleetComposition.Count > 0)
        {
            SpawnEnemyFleetFromComposition(enemyFleetComposition);
        }
        else
        {
            SpawnEnemyFleetRandom();
        }

        // Unlike Start, a reset puts every ship of both sides into Auto straight away.
        foreach (var s in playerShips) if (s != null) s.SetCommand(BattleShipController.BattleCommand.Auto);
        foreach (var e in enemyShips) if (e != null) e.SetCommand(BattleShipController.BattleCommand.Auto);

        // 简易更新旗舰目标
        if (playerShips.Count > 0 && enemyShips.Count > 0)
        {
            playerShips[0].flagshipTarget = GetFleetCenter(enemyShips);
            enemyShips[0].flagshipTarget = GetFleetCenter(playerShips);
        }
    }

    /// <summary>
    /// The ship is taken out of both lists but not destroyed, so it no longer counts for victory or
    /// defeat, and its sourceInstance stays available for the retreat pass.
    /// </summary>
    public void MarkShipRetreated(BattleShipController ship)
    {
        if (!retreatedShips.Contains(ship))
        {
            retreatedShips.Add(ship);
        }

        playerShips.Remove(ship);
        enemyShips.Remove(ship);
    }

    // ——————— VictoryLoot 弹窗显示 ———————
    private void ShowVictoryLootUI(LootResult loot)
    {
        // With no popup prefab the player is sent straight to the sea scene instead.
        if (victoryLootUIPrefab == null)
        {
            Debug.LogError("❌ victoryLootUIPrefab 未绑定！");
            SceneManager.LoadScene("SeaScene");
            return;
        }

        // The popup is created at scene root, so it is removed with the battle scene.
        GameObject lootPopup = Instantiate(victoryLootUIPrefab);
        var controller = lootPopup.GetComponent<VictoryLootUI>();
        if (controller != null)
        {
            controller.Setup(loot);
        }
        else
        {
            Debug.LogError("❌ VictoryLootUI 组件未挂载在 Prefab 上！");
        }
    }

    // ——————— 胜利流程：先经验 → 再战利品弹窗 ———————
    private IEnumerator HandleVictory()
    {
        battleEnded = true;

        // 胜利音乐（放在弹窗之前）
        AudioClip winClip = Resources.Load<AudioClip>("Sounds/orchestral-win-331233");
        if (winClip != null)
            AudioManager.Instance.PlaySFX(winClip, 1f);

        // The pause lets the victory sound play before any data or UI changes.
        yield return new WaitForSeconds(1.5f);

        // 统一数据结算
        // Losses are written to ownedShips before experience and loot are handed out.
        ApplyShipLossesToGameManager();
        // The order matters: the loss pass keeps only ships still in playerShips, which drops
        // retreated ones, and the retreat pass then adds those back; in the reverse order
        // retreated ships would be lost.
        ApplyShipRetreatsToGameManager();

        // ============================
        // 1. 结算船员经验（先执行）
        // ============================

        int expGained = Mathf.RoundToInt(UnityEngine.Random.Range(30f, 60f));
        // A float between 30 and 60 rounded to the nearest integer, so the gain is 30 to 60
        // inclusive.
        HeroManager.Instance.AddBattleExp(expGained);

        // ============================
        // 2. 再显示战利品弹窗
        // ============================
        var loot = pendingLoot;

        // A null loot skips the reward UI and returns to the sea scene directly.
        if (loot != null)
        {
            if (loot.items != null && loot.items.Count > 0)
            {
                // The sequence gets its own dictionary, separate from the LootResult's.
                var itemsCopy = new Dictionary<string, int>(loot.items);

                if (LootPopupManager.Instance != null)
                {
                    // Items are shown one by one first; the callback then opens the victory popup.
                    LootPopupManager.Instance.ShowItemLootSequential(itemsCopy, () =>
                    {
                        // Items are left empty here because the sequence has already shown them,
                        // so the popup lists goods only.
                        var goodsOnly = new LootResult
                        {
                            goods = loot.goods,
                            items = new Dictionary<string, int>()
                        };
                        ShowVictoryLootUI(goodsOnly);
                    });
                }
                else
                {
                    UnityEngine.Debug.LogWarning("⚠️ LootPopupManager 未在场景中找到，直接将 items 写入道具库（尝试）并展示 goods 界面。");

                    foreach (var kv in itemsCopy)
                    {
                        // AddItem is looked up by reflection with a (string, int) signature; if it
                        // is missing, each item is only logged.
                        var addItemMethod = GameManager.Instance.GetType().GetMethod(
                            "AddItem",
                            new System.Type[] { typeof(string), typeof(int) });

                        if (addItemMethod != null)
                        {
                            addItemMethod.Invoke(GameManager.Instance, new object[] { kv.Key, kv.Value });
                        }
                        else
                        {
                            UnityEngine.Debug.LogWarning($"无法将道具 {kv.Key} x{kv.Value} 写入 GameManager（未找到 AddItem）。");
                        }
                    }

                    // 继续显示战利品 UI 祝贺界面
                    ShowVictoryLootUI(loot);
                }
            }
            else
            {
                // With no items the popup shows the loot as it is, with no item sequence.
                ShowVictoryLootUI(loot);
            }
        }
        else
        {
            Debug.LogWarning("❌ LootResult 为 null！");
            SceneManager.LoadScene("SeaScene");
        }

        // This runs as soon as the popup is opened, not when it closes; local references to the
        // loot stay valid.
        pendingLoot = null;
    }

    // ——————— 失败流程：全灭救援 ———————
    private IEnumerator HandleDefeat()
    {
        battleEnded = true;

        // 战败音乐
        AudioClip loseClip = Resources.Load<AudioClip>("Sounds/failure-4-with-gong-69906");
        if (loseClip != null)
            AudioManager.Instance.PlaySFX(loseClip, 1f);

        yield return new WaitForSeconds(1.5f);

        // Defeat does not touch ownedShips; what happens to the fleet is left to the defeat popup.
        if (GameManager.Instance != null)
        {
            // The popup is loaded from Resources; if it exists but lacks DuelDefeatUI it is shown
            // without a message.
            GameObject defeatPopup = Resources.Load<GameObject>("Prefabs/DuelDefeatUI");
            if (defeatPopup != null)
            {
                GameObject defeatInstance = Instantiate(defeatPopup);
                var controller = defeatInstance.GetComponent<DuelDefeatUI>();
                if (controller != null)
                {
                    controller.Setup($"你战败了，无情的海盗夺走了你的一切，把你丢进了海里。");
                }
            }
            else
            {
                Debug.LogWarning("⚠️ Prefabs/DuelDefeatUI 未找到，直接重载场景");
                // Only a missing prefab reloads the boot scene; a missing GameManager ends the
                // coroutine with nothing shown.
                SceneManager.LoadScene("BootScene");
            }
        }
    }

    // ——————— 逃跑流程：部分撤退 ———————
    private IEnumerator HandleEscape()
    {
        // Unlike victory and defeat, escape plays no sound before its 1.5-second wait.
        battleEnded = true;
        yield return new WaitForSeconds(1.5f);

        // 只将撤退的船恢复进 ownedShips
        ApplyShipLossesToGameManager();
        // Ships still in playerShips here are kept too, although escape only starts once that list
        // is empty.
        ApplyShipRetreatsToGameManager();

        if (GameManager.Instance != null)
        {
            string msg = $"提督，总算逃出来了！保住小命，才能继续享受阳光啊！";

            // 加载海面场景
            SceneManager.LoadScene("SeaScene");
            // LoadScene is only requested here; the world flow resumes and the system message is
            // raised in the same frame.
            WorldFlowManager.Instance.ResumeAll();
            // 显示系统提示（使用 DialogueManager）
            DialogueManager.Instance.ShowSystemMessage(msg, null);
        }
    }
    /// <summary>
    /// Adds each retreated ship's instance back to ownedShips if it is not already there, so
    /// running it after the loss pass restores retreated ships without duplicates.
    /// </summary>
    private void ApplyShipRetreatsToGameManager()
    {
        var gm = GameManager.Instance;
        if (gm == null) return;
        foreach (var ship in retreatedShips)
        {
            // Keep the original instance data for saving
            if (ship?.sourceInstance != null && !gm.ownedShips.Contains(ship.sourceInstance))
            {
                gm.ownedShips.Add(ship.sourceInstance);
            }
        }
    }

    // ——————— 统一的船队数据结算 ———————
    private void ApplyShipLossesToGameManager()
    {
        // Rebuilds ownedShips as the owned instances still attached to a ship in playerShips;
        // destroyed ships and ships that already retreated are dropped and logged.
        var gm = GameManager.Instance;
        if (gm == null) return;

        // 仅统计“此刻战斗中的玩家船只实例”
        var survivedInstances = new HashSet<ShipInstance>();
        foreach (var ship in playerShips)
        {
            if (ship == null) continue;
            if (ship.sourceInstance != null)
                survivedInstances.Add(ship.sourceInstance);
        }

        // 保留存活船，其余（包含撤退前被毁）移除
        var survivedList = new List<ShipInstance>();
        // Null entries are dropped silently; the rest keep their ownedShips order.
        foreach (var inst in gm.ownedShips)
        {
            if (inst == null) continue;
            if (survivedInstances.Contains(inst))
                survivedList.Add(inst);
            else
                Debug.Log($"[Battle] 舰只被战斗摧毁：{inst.data.shipId} (移除)");
        }

        // The list is replaced rather than edited in place, so code holding the old list object
        // does not see the change.
        gm.ownedShips = survivedList;
    }

    /// <summary>
    /// Passed to FormationManager.GenerateFormation to choose the slot layout for each fleet; it is
    /// nested, so outside code names it BattleManager.FormationType.
    /// </summary>
    public enum FormationType
    {
        Grid,
        Random,
        CraneWing,
        Turtle,
        TwinSnake,
        LinkedRing,
        ArrowHead,
        ArrowLine
    }
}
