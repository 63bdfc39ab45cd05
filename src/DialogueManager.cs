/*
 * Drives one dialogue panel that types lines out character by character and can also pose a
 * two-button choice. Lines wait in a queue. Each click, Return press or wired confirm press either
 * finishes the line being typed or dequeues the next one. An empty queue ends the dialogue, hides
 * the panel and runs the stored end callback once. Choice prompts set a flag that stops Update
 * from advancing, so only their buttons close them. Each entry point rewires the confirm button,
 * and most replace the stored callback, so a newer call takes over from any dialogue still
 * showing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class DialogueManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake, which survives scene loads; later copies destroy
    /// themselves.
    /// </summary>
    public static DialogueManager Instance;

    [Header("UI 引用")]
    public GameObject dialoguePanel;
    public Image portraitImage;
    public TMP_Text nameText;
    public TMP_Text dialogueText;

    public Button confirmButton;
    public Button cancelButton;

    private Coroutine typingCoroutine;
    private Queue<(string name, string sentence)> dialogueQueue = new Queue<(string, string)>();

    [Header("打字机参数")]
    public float typingSpeed = 0.05f; // 每个字出现的间隔时间

    [Header("对白行为控制")]
    [Tooltip("开启后，必须等待打字播放完毕才能继续。")]
    public bool forceReadFullLine = false;

    /// <summary>
    /// Runs once when the dialogue ends; EndDialogue clears it before invoking, so the callback may
    /// start a new dialogue with its own.
    /// </summary>
    private System.Action onDialogueEnd;
    private bool isTyping = false;
    private string currentSentence;

    private int totalLines;
    /// <summary>
    /// While true, neither mouse clicks nor the Return key advance text, so the prompt stays until
    /// one of the choice buttons answers it.
    /// </summary>
    private bool isChoiceActive = false; // 跟踪选项菜单状态

    // 按钮原本的文字：自定义文字的选项改过之后，普通选项恢复它
    private string defaultConfirmText;
    private string defaultCancelText;

    void Awake()
    {
        // 保持单例模式
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            // Returning keeps the copy being destroyed from running the rest of setup.
            return;
        }

        TMP_Text confirmLabel = confirmButton.GetComponentInChildren<TMP_Text>();
        TMP_Text cancelLabel = cancelButton.GetComponentInChildren<TMP_Text>();
        // The labels are read before any custom choice can change them; a button without a
        // TMP_Text child stores null.
        defaultConfirmText = confirmLabel != null ? confirmLabel.text : null;
        defaultCancelText = cancelLabel != null ? cancelLabel.text : null;

        // 初始化 UI 状态
        if (dialoguePanel != null)
        {
            dialoguePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Input is read only while the panel is active and no choice is showing, so clicks elsewhere
    /// do not advance hidden text or a prompt.
    /// </summary>
    void Update()
    {
        // 如果面板在前台激活，才监听鼠标左键或回车键
        if (dialoguePanel.activeSelf && !isChoiceActive && (Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButtonDown(0)))
        {
            // 交给统一逻辑判断是“点击继续”还是“打断打字”
            HandleDialogueAdvance();
        }
    }

    /// <summary>
    /// The first press during typing completes the line and the second moves on; with
    /// forceReadFullLine on, presses made while typing are dropped, not queued.
    /// </summary>
    private void HandleDialogueAdvance()
    {
        // 如果正在打字，点击则瞬间将当前句子显示完毕
        if (isTyping)
        {
            // 如果开启了强制读完，直接阻断点击
            if (forceReadFullLine)
            {
                return;
            }

            // 允许打断
            StopCoroutine(typingCoroutine);
            // Shows the whole sentence, tags included, at once; clearing isTyping makes the next
            // press advance.
            dialogueText.text = currentSentence;
            isTyping = false;
            return;
        }

        // 如果打字结束了，点击则播放下一句
        ShowNextSentence();
    }

    // 显示并激活面板层级
    private void ShowDialoguePanel()
    {
        dialoguePanel.SetActive(true);
        // Moving the panel to the last sibling draws it above the other UI under the same parent.
        dialoguePanel.transform.SetAsLastSibling();
    }

    private void ApplyPortraitNameVisibility(bool showPortrait, bool showName)
    {
        if (portraitImage != null)
            portraitImage.gameObject.SetActive(showPortrait);
        if (nameText != null)
            nameText.gameObject.SetActive(showName);
    }

    // === 阶段一：剧情聊天 ===
    public void StartDialogue(Sprite portrait, List<(string name, string sentence)> sentences, System.Action onComplete = null, bool showPortrait = true, bool showName = true, bool useShake = false, bool chainPhase2 = false)
    {
        // Clearing drops lines left from an earlier dialogue; an empty sentences list ends at
        // once, hiding the panel and calling onComplete.
        dialogueQueue.Clear();
        isChoiceActive = false; // 取代了未作答的选项时，点击与回车照常推进
        foreach (var line in sentences)
        {
            dialogueQueue.Enqueue(line);
        }

        // 保存总语句数
        totalLines = dialogueQueue.Count;

        portraitImage.sprite = portrait;
        // Replaces any pending end callback, which then never runs.
        onDialogueEnd = onComplete;

        ShowDialoguePanel();

        // 隐藏选择按钮，因为这是纯对话
        confirmButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);

        ApplyPortraitNameVisibility(showPortrait, showName);

        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(HandleDialogueAdvance);

        ShowNextSentence();
    }

    public void StartDialogueById(string npcId, string text, System.Action onEnd = null, bool showPortrait = true, bool showName = true, List<string> choices = null, bool lockMovement = false)
    {
        // An unknown npcId shows the id itself as the name and no portrait.
        var charInfo = CharacterDatabase.Instance.GetCharacter(npcId);
        Sprite portrait = charInfo != null ? charInfo.portrait : null;
        string speakerName = charInfo != null ? charInfo.name.GetLocalizedString() : npcId;

        StartDialogue(portrait, new List<(string, string)> { (speakerName, text) }, onEnd, showPortrait, showName);
    }

    private void ShowNextSentence()
    {
        // Single-line prompts enqueue nothing, so their first advance after typing lands here and
        // ends the dialogue.
        if (dialogueQueue.Count == 0)
        {
            EndDialogue();
            return;
        }

        var nextLine = dialogueQueue.Dequeue();
        string speakerName = nextLine.name;
        string sentence = nextLine.sentence;
        nameText.text = speakerName;
        currentSentence = sentence;

        // Stops any running typewriter so two coroutines never append to the same text.
        if (typingCoroutine != null) StopCoroutine(typingCoroutine);
        typingCoroutine = StartCoroutine(TypeSentence(currentSentence));
    }

    // === 打字机协程 ===
    IEnumerator TypeSentence(string sentence)
    {
        isTyping = true;
        dialogueText.text = ""; // 清空当前文本

        // Rich-text tags are added whole at no delay. For "<b>Hi</b>", "<b>" is appended, then H
        // and i with a wait after each, then "</b>", which takes 2 × 0.05 = 0.1 s at the default
        // speed. A '<' with no later '>' is typed as an ordinary character.
        for (int i = 0; i < sentence.Length; i++)
        {
            // 如果遇到富文本标签尖括号开始
            if (sentence[i] == '<')
            {
                int closingIndex = sentence.IndexOf('>', i);
                if (closingIndex != -1)
                {
                    // 整段直接加入，不需要等待
                    dialogueText.text += sentence.Substring(i, closingIndex - i + 1);
                    i = closingIndex;
                    continue; // 跳过本次循环的等待，继续加下一个字
                }
            }

            // 逐字加入文本框
            dialogueText.text += sentence[i];

            // 等待一小段时间
            yield return new WaitForSeconds(typingSpeed);
        }

        isTyping = false;
    }

    // === 阶段二：显示系统选择 (是/否) ===
    public void ShowSystemChoice(string message, System.Action onYes, System.Action onNo)
    {
        isChoiceActive = true; //标记当前正在展示选项
        ShowDialoguePanel();

        if (typingCoroutine != null) StopCoroutine(typingCoroutine);
        ApplyPortraitNameVisibility(false, false);

        // The message appears at once with no typewriter, and the queue is left as it is until a
        // button's EndDialogue clears it.
        dialogueText.text = message;
        isTyping = false; //系统提示不参与打字等待
        confirmButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(true);

        TMP_Text confirmLabel = confirmButton.GetComponentInChildren<TMP_Text>();
        TMP_Text cancelLabel = cancelButton.GetComponentInChildren<TMP_Text>();
        if (confirmLabel != null) confirmLabel.text = defaultConfirmText;
        if (cancelLabel != null) cancelLabel.text = defaultCancelText;

        confirmButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();

        confirmButton.onClick.AddListener(() =>
        {
            // EndDialogue runs before the flag is cleared and before onYes, so onYes can open new
            // dialogue on a hidden, reset panel. It also runs any end callback still stored from
            // earlier, ahead of onYes.
            EndDialogue();
            isChoiceActive = false;
            onYes?.Invoke();
        });

        cancelButton.onClick.AddListener(() =>
        {
            EndDialogue();
            isChoiceActive = false;
            onNo?.Invoke();
        });
    }

    // 自定义按钮文字描述和点击逻辑
    public void ShowSystemChoiceWithCustomButtonText(string message, string confirmText, string cancelText, System.Action onYes, System.Action onNo)
    {
        // Same flow as ShowSystemChoice, but the labels set here stay until a later plain
        // ShowSystemChoice restores the defaults.
        isChoiceActive = true; //标记当前正在展示选项
        ShowDialoguePanel();

        if (typingCoroutine != null) StopCoroutine(typingCoroutine);
        ApplyPortraitNameVisibility(false, false);

        dialogueText.text = message;
        isTyping = false;
        confirmButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(true);

        // 修改按钮文本
        TMP_Text confirmButtonText = confirmButton.GetComponentInChildren<TMP_Text>();
        if (confirmButtonText != null)
        {
            confirmButtonText.text = confirmText;
        }

        TMP_Text cancelButtonText = cancelButton.GetComponentInChildren<TMP_Text>();
        if (cancelButtonText != null)
        {
            cancelButtonText.text = cancelText;
        }

        confirmButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();

        confirmButton.onClick.AddListener(() =>
        {
            EndDialogue();
            isChoiceActive = false;
            onYes?.Invoke();
        });

        cancelButton.onClick.AddListener(() =>
        {
            EndDialogue();
            isChoiceActive = false;
            onNo?.Invoke();
        });
    }

    // === 阶段三：对话后的附加补充 (如特技出拳后的询问【喝醉了？】) ===
    public void ShowExtraLine(string speaker, string sentence)
    {
        // Keeps the current queue, end callback, choice flag and portrait/name visibility; only
        // the speaker, sentence and buttons change.
        ShowDialoguePanel();

        if (typingCoroutine != null) StopCoroutine(typingCoroutine);

        nameText.text = speaker;
        currentSentence = sentence;
        dialogueText.text = ""; // 先清空

        // 启动打字机
        typingCoroutine = StartCoroutine(TypeSentence(currentSentence));

        // 隐藏取消键：选项作答后它仍挂着旧的取消回调
        cancelButton.gameObject.SetActive(false);

        // 临时挂载确认逻辑
        confirmButton.onClick.RemoveAllListeners();
        // Advancing after typing goes through ShowNextSentence, so it ends the dialogue when the
        // queue is empty or continues with lines still queued.
        confirmButton.onClick.AddListener(HandleDialogueAdvance);
    }

    //对话流程完全结束，隐藏面板
    private void EndDialogue()
    {
        dialoguePanel.SetActive(false);
        dialogueQueue.Clear();
        isTyping = false;
        // Portrait and name are shown again as the default for the next dialogue, because prompts
        // hide them.
        ApplyPortraitNameVisibility(true, true);
        // Copying and clearing before the call makes it fire once and lets it install a new
        // onDialogueEnd.
        System.Action callback = onDialogueEnd;
        onDialogueEnd = null;
        callback?.Invoke();
    }

    // 单条系统级纯文本提示（向导/智囊共用）
    public void ShowSystemMessage(string message, System.Action onEnd = null)
    {
        // The message is typed directly without entering the queue.
        dialogueQueue.Clear();
        isChoiceActive = false; // 取代了未作答的选项时，点击与回车照常推进
        totalLines = 1;
        ApplyPortraitNameVisibility(false, false);
        currentSentence = message;
        onDialogueEnd = onEnd;

        ShowDialoguePanel();
        confirmButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(HandleDialogueAdvance);

        if (typingCoroutine != null) StopCoroutine(typingCoroutine);
        typingCoroutine = StartCoroutine(TypeSentence(currentSentence));
    }

    // 多条系统级纯文本提示队列（向导/智囊连续提示共用）
    public void ShowSystemMessages(List<string> messages, System.Action onEnd = null)
    {
        dialogueQueue.Clear();
        isChoiceActive = false; // 取代了未作答的选项时，点击与回车照常推进
        foreach (string msg in messages)
        {
            // Lines get empty speaker names because the name label is hidden; an empty list ends
            // at once and calls onEnd.
            dialogueQueue.Enqueue(("", msg));
        }

        totalLines = dialogueQueue.Count;
        ApplyPortraitNameVisibility(false, false);
        onDialogueEnd = onEnd;

        ShowDialoguePanel();
        confirmButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(HandleDialogueAdvance);

        ShowNextSentence();
    }

    // 基于关键字的对话（向导预置对白使用）
    public void ShowDialogueBySpeakerIds(List<(string speakerId, string text)> dialogues, System.Action onEnd = null, bool showNameAndPortrait = true, bool isSequential = true, bool showTypewriter = true, bool immersiveMode = false)
    {
        // A null or empty list calls onEnd without showing the panel.
        if (dialogues == null || dialogues.Count == 0)
        {
            onEnd?.Invoke();
            return;
        }

        int currentIndex = 0;
        // Each line is its own StartDialogue with PlayNext as the end callback, and the closure
        // advances currentIndex, so lines play in order. When onEnd runs after the last line, the
        // panel is already hidden.
        void PlayNext()
        {
            if (currentIndex >= dialogues.Count)
            {
                onEnd?.Invoke();
                return;
            }

            var (speakerId, text) = dialogues[currentIndex++];
            var character = CharacterDatabase.Instance.GetCharacter(speakerId);
            string name = character != null ? character.name.GetLocalizedString() : speakerId;
            Sprite portrait = character != null ? character.portrait : null;

            // showNameAndPortrait drives both the portrait and the name label.
            StartDialogue(portrait, new List<(string, string)> { (name, text) }, PlayNext, showNameAndPortrait, showNameAndPortrait);
        }

        PlayNext();
    }
}
