/*
 * Drives the game from typed commands. Setup calls EngineHost.Reset, builds the shared prefabs
 * into Host's static fields and registers each scene name with its builder. Start then loads
 * BootScene, whose builder reads those fields, and steps one frame. Execute splits a command line
 * and acts on the live objects through Active, which look, type and click all share, so their
 * orderings agree. Except for look, wait and rejected input, it then advances two frames before
 * returning its text, which is empty when nothing needs printing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// Registers every scene builder and prefab, starts BootScene, and carries out the typed commands.
    /// Tests go through the same Start and Execute.
    /// </summary>
    public static class Host
    {
        /// <summary>The prefabs the scenes hand on to the game's code (set by Setup).</summary>
        public static GameObject ConfirmDialogPrefab, GlobalHintPrefab, DialogueUIPrefab, SystemUIPrefab, TooltipPrefab, DuelDefeatUIPrefab;

        public static void Setup()
        {
            EngineHost.Reset();
            // The prefab fields must be filled before BootScene.Build runs, because that builder
            // copies them into BootLoader; filled later, BootLoader would receive nulls.
            ConfirmDialogPrefab = BootScene.ConfirmDialog();
            GlobalHintPrefab = BootScene.GlobalHint();
            DialogueUIPrefab = DialogueUI.Create();
            SystemUIPrefab = SystemUI.Create();
            TooltipPrefab = SystemUI.Tooltip();
            DuelDefeatUIPrefab = DuelDefeat.Create();
            // Only these three are registered under Resources-style paths; the confirm-dialog,
            // global-hint and tooltip prefabs are handed on through BootLoader's fields instead.
            EngineHost.RegisterPrefab("Prefabs/DialogueUI", DialogueUIPrefab);
            EngineHost.RegisterPrefab("Prefabs/SystemUI", SystemUIPrefab);
            EngineHost.RegisterPrefab("Prefabs/DuelDefeatUI", DuelDefeatUIPrefab);

            // Each key is the name a scene load must use; PlainScenes wires its Back buttons with
            // the same strings, for instance "PortScene".
            EngineHost.RegisterScene("BootScene", BootScene.Build);
            EngineHost.RegisterScene("ChapterSelectScene", ChapterSelectScene.Build);
            EngineHost.RegisterScene("SeaScene", SeaScene.Build);
            EngineHost.RegisterScene("PortScene", PortScene.Build);
            EngineHost.RegisterScene("MarketScene", MarketScene.Build);
            EngineHost.RegisterScene("ShipyardScene", PlainScenes.Shipyard);
            EngineHost.RegisterScene("TavernScene", PlainScenes.Tavern);
            EngineHost.RegisterScene("CopyrightScene", PlainScenes.Copyright);
            EngineHost.RegisterScene("NobleDistrictScene", NobleDistrictScene.Build);
            EngineHost.RegisterScene("DialogScene", DialogScene.Build);
            EngineHost.RegisterScene("BattleScene", BattleScene.Build);
            EngineHost.RegisterScene("DuelScene", DuelScene.Build);
        }

        public static void Start()
        {
            Setup();
            EngineHost.LoadFirstScene("BootScene");
            // One step after the load lets BootScene's objects run a frame before the first
            // command is read.
            EngineHost.Step();
        }

        /// <summary>Carries out one command line and gives back what it prints.</summary>
        public static string Execute(string line)
        {
            // At most three parts: the command, a name, and the rest of the line kept whole, so
            // "type QuantityInput 12 crates" yields {"type", "QuantityInput", "12 crates"} and the
            // field receives "12 crates". Empty entries are dropped, so runs of spaces give no
            // blank parts.
            string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // A blank or all-space line prints nothing and advances no frame.
            if (parts.Length == 0) return "";
            // arg rejoins everything after the command with single spaces, so click, key and wait
            // see "a b" for "click a b", while type and mouse read parts[1] and parts[2]
            // separately.
            string arg = parts.Length > 1 ? string.Join(" ", parts.Skip(1)) : "";
            string result = "";
            switch (parts[0])
            {
                // look only reads state and returns at once, without stepping frames.
                case "look": return Look();
                case "click": result = Click(arg); break;
                case "type":
                    // ElementAtOrDefault gives null when no name was typed, which matches no
                    // object, so the command falls to the error text; an input field wins over a
                    // dropdown of the same name.
                    var field = Active<TMP_InputField>().FirstOrDefault(f => f.gameObject.name == parts.ElementAtOrDefault(1));
                    var dropdown = Active<TMP_Dropdown>().FirstOrDefault(d => d.gameObject.name == parts.ElementAtOrDefault(1));
                    // Missing text clears the field; a dropdown instead needs an integer, so "type
                    // DropdownWithPlaceholder 2" sets its value to 2, and a non-number is
                    // rejected.
                    if (field != null) field.text = parts.Length > 2 ? parts[2] : "";
                    else if (dropdown != null && int.TryParse(parts.ElementAtOrDefault(2), out int option)) dropdown.value = option;
                    else return $"no input field or dropdown {parts.ElementAtOrDefault(1)}, or no option number\n";
                    break;
                case "key":
                    // Parsing ignores case, so "space" and "Space" both give KeyCode.Space; an
                    // unknown name returns without stepping.
                    if (!Enum.TryParse(arg, true, out KeyCode key)) return $"unknown key {arg}\n";
                    EngineHost.PressKey(key);
                    break;
                case "mouse":
                    // The invariant culture makes "1.5" parse the same under any system locale;
                    // fewer than two numbers, or extra words that leave parts[2] non-numeric, give
                    // the usage line.
                    if (parts.Length < 3 || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                        || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                        return "usage: mouse X Y\n";
                    // X and Y are world coordinates at z 0; with a main camera they are projected
                    // to a screen point, otherwise passed on unchanged as if already screen
                    // coordinates.
                    EngineHost.ClickMouse(Camera.main != null ? Camera.main.WorldToScreenPoint(new Vector3(x, y, 0)) : new Vector3(x, y, 0));
                    break;
                case "wait":
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) return "usage: wait SECONDS\n";
                    // Run takes the whole span itself, so wait returns before the two extra frames
                    // below.
                    EngineHost.Run(seconds);
                    return "";
                default: return $"unknown command {parts[0]}\n";
            }
            // Two frames: the input is read in the first, a scene load it asked for happens in the second.
            EngineHost.Step();
            EngineHost.Step();
            // For click, result may carry an error text, yet the two frames above have still run.
            return result;
        }

        /// <summary>
        /// Keeps only components whose GameObject is active in the hierarchy, so objects under a
        /// hidden parent are neither listed by look nor reachable by click or type.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<T> Active<T>() where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.gameObject.activeInHierarchy);

        private static string Look()
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // Disabled or empty texts are skipped; newlines become " / " so each object stays on
            // one output line.
            foreach (var text in Active<TMP_Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)))
                sb.AppendLine($"  text {text.gameObject.name}: {text.text.Replace("\n", " / ")}");
            foreach (var field in Active<TMP_InputField>())
                sb.AppendLine($"  input {field.gameObject.name}: {field.text}");
            foreach (var dropdown in Active<TMP_Dropdown>())
                sb.AppendLine($"  dropdown {dropdown.gameObject.name}: {dropdown.value}");
            foreach (var button in Active<Button>())
                sb.AppendLine($"  button {button.gameObject.name}{(button.interactable ? "" : " (not interactable)")}");
            // Any active MonoBehaviour that accepts pointer clicks is listed, which is how objects
            // without a Button become clickable by name.
            foreach (var card in Active<MonoBehaviour>().OfType<IPointerClickHandler>())
                sb.AppendLine($"  card {((Component)card).gameObject.name}");
            return sb.ToString();
        }

        /// <summary>NAME#n clicks the n-th of several active buttons of that name, in the order look lists them.</summary>
        private static string Click(string name)
        {
            int index = 0, hash = name.LastIndexOf('#');
            // The suffix after the last '#' is 1-based: "confirmButton#2" becomes name
            // "confirmButton" with index 1, the second match. A leading '#' or a non-numeric
            // suffix keeps the whole text as the name with index 0; "#0" gives index -1, which
            // matches nothing.
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index)) { name = name.Substring(0, hash); index--; }
            var button = Active<Button>().Where(b => b.gameObject.name == name).ElementAtOrDefault(index);
            if (button != null)
            {
                // A matching but non-interactable button is reported and not invoked, and the
                // click handlers below are not tried for it.
                if (!button.interactable) return $"{name} is not interactable\n";
                button.onClick.Invoke();
                return "";
            }
            // Only when no button matches are pointer-click handlers searched, with the same name
            // and index.
            var handler = Active<MonoBehaviour>().OfType<IPointerClickHandler>()
                .Where(h => ((Component)h).gameObject.name == name).ElementAtOrDefault(index);
            if (handler == null) return $"no button {name}\n";
            // The event is built from the current EventSystem alone, so its position and other
            // data keep their defaults.
            handler.OnPointerClick(new PointerEventData(EventSystem.current));
            return "";
        }
    }
}
