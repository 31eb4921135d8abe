// Plays an input script: one command a line, run in order in the frames of the player loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DigitalOpus.MB.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Step is called once per frame, and Done turns true only when the queue is empty, no release
    /// is pending and the last wait has passed, so a script ending in wait 3 stays not done for
    /// three more seconds.
    /// </summary>
    public class ScriptPlayer
    {
        private readonly Queue<string> _lines;
        /// <summary>
        /// This is the real-time moment before which no queued line runs. Only the wait command
        /// moves it, and realtimeSinceStartup ignores Time.timeScale.
        /// </summary>
        private float _waitUntil;
        /// <summary>
        /// Step runs this one deferred action alone on its next call; Tap uses it for the mouse
        /// release.
        /// </summary>
        private Action _next;

        public ScriptPlayer(IEnumerable<string> lines)
        {
            // Blank lines and lines whose trimmed text starts with # are dropped here, so Run
            // never gets an empty line.
            _lines = new Queue<string>(lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")));
        }

        public bool Done { get { return _lines.Count == 0 && _next == null && Time.realtimeSinceStartup >= _waitUntil; } }

        /// <summary>
        /// Runs the commands due before this frame; a tap's release is left for the next frame.
        /// </summary>
        public void Step()
        {
            // A pending action gets a frame of its own and nothing else runs in it, so a tap's
            // press and release always land in different frames.
            if (_next != null)
            {
                var next = _next;
                _next = null;
                next();
                return;
            }
            // Commands run back to back until one sets a future wait or a pending action. With
            // click A, click B, wait 1, click C, both clicks run this frame and C runs a second or
            // more later.
            while (_lines.Count > 0 && _next == null && Time.realtimeSinceStartup >= _waitUntil)
            {
                Run(_lines.Dequeue());
            }
        }

        private void Run(string line)
        {
            Console.WriteLine("> " + line);
            // The line splits into at most three parts: the command, its first argument, and the
            // rest with inner spaces kept, so type Name hello world gives rest hello world.
            string[] p = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string arg = p.Length > 1 ? p[1] : string.Empty;
            string rest = p.Length > 2 ? p[2] : string.Empty;
            switch (p[0])
            {
                case "wait":
                    // The wait counts from now, and a missing or non-numeric seconds value makes
                    // Number throw.
                    _waitUntil = Time.realtimeSinceStartup + Number(arg);
                    break;
                case "click":
                    With<Button>(arg, b => b.Press());
                    break;
                case "toggle":
                    // Only an interactable toggle changes, and any word but on switches it off.
                    With<Toggle>(arg, t => { if (t.IsInteractable()) t.isOn = rest == "on"; });
                    break;
                case "slide":
                    With<Slider>(arg, s => s.value = Number(rest));
                    break;
                case "type":
                    // Setting text does not raise onEndEdit, so it is invoked with the same text
                    // as if the user had finished editing.
                    With<InputField>(arg, f => { f.text = rest; f.onEndEdit.Invoke(rest); });
                    break;
                case "tap":
                    Tap(new Vector3(Number(arg), Number(rest), 0));
                    break;
                case "tapon":
                    // The object's world position is projected through the main camera to the
                    // screen point that is tapped.
                    With<Transform>(arg, t => Tap(Camera.main.WorldToScreenPoint(t.position)));
                    break;
                case "axis":
                    // The axis name may contain spaces: it runs from after "axis " to the last
                    // space, and the number follows it, so axis Mouse X 0.5 sets Mouse X to 0.5.
                    int k = line.LastIndexOf(' ');
                    Input.SetAxis(line.Substring(5, k - 5), Number(line.Substring(k + 1)));
                    break;
                case "button":
                    Input.SetButton(arg, rest == "down");
                    break;
                case "drag":
                    With<Transform>(arg, t => Drag(t.gameObject, Number(rest)));
                    break;
                case "text":
                    With<Text>(arg, t => Console.WriteLine(arg + ": " + t.text + (t.enabled ? "" : " (hidden)")));
                    break;
                case "show":
                    With<Transform>(arg, t => Console.WriteLine(arg + ": " + string.Join(", ", t.GetComponents<Component>().Select(Describe).Where(d => d != null))));
                    break;
                case "value":
                    Console.WriteLine(arg + ": " + Value(arg));
                    break;
                case "find":
                    With<Transform>(arg, t => Console.WriteLine("  " + arg + " at " + t.position + " turned " + t.eulerAngles + " in " + t.root.name));
                    break;
                case "units":
                    // Colours and baker counts print only while a Manager instance exists; the
                    // unit loop below falls back to an empty list in the same case.
                    if (Manager.Instance)
                        Console.WriteLine("  colours: player " + Manager.Instance.PlayerColor + ", enemy " + Manager.Instance.EnemyColor + "; baked " +
                            string.Join(", ", UnityEngine.Object.FindObjectsOfType<MB3_MultiMeshBaker>().Select(b => b.name + " " + b.Objects.Count)));
                    foreach (Character u in Manager.Instance ? Manager.Instance.Allies.Concat(Manager.Instance.Enemies) : Enumerable.Empty<Character>())
                        Console.WriteLine("  " + u.tag + " " + u.name + ": lives " + u.lives + ", damage " + u.damage + " at " + u.transform.position + (u.Area ? " area " + u.Area.Id : "")
                            + (u.GetComponent<Collider>().enabled ? "" : " (collider off)") + (u.CurrentTarget ? " -> " + u.CurrentTarget.name : ""));
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("unknown command: " + p[0]);
                    break;
            }
        }

        /// <summary>
        /// This presses mouse button 0 now and leaves the release in _next; since the Step loop
        /// stops at a pending action, no second tap can overwrite it first.
        /// </summary>
        private void Tap(Vector3 screenPoint)
        {
            Input.mousePosition = screenPoint;
            Input.SetMouseButton(0, true);
            _next = () => Input.SetMouseButton(0, false);
        }

        /// <summary>
        /// One synthetic drag with horizontal delta dx goes straight to the begin, drag and end
        /// handlers on the target object itself, all in a single call.
        /// </summary>
        private static void Drag(GameObject target, float dx)
        {
            var data = new PointerEventData(null) { delta = new Vector2(dx, 0) };
            foreach (var h in target.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
            foreach (var h in target.GetComponents<IDragHandler>()) h.OnDrag(data);
            foreach (var h in target.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
        }

        /// <summary>
        /// Finds the active object called NAME (NAME#N: the Nth of that name in creation order) and
        /// hands its component T to the action.
        /// </summary>
        private static void With<T>(string name, Action<T> action) where T : Component
        {
            // A suffix after # picks the Nth match, counting from 1, so Button#2 gives name Button
            // and index 2. A # at the very start stays part of the name, and a non-numeric suffix
            // makes int.Parse throw.
            int index = 1;
            int hash = name.LastIndexOf('#');
            if (hash > 0)
            {
                index = int.Parse(name.Substring(hash + 1));
                name = name.Substring(0, hash);
            }
            // Matches are ordered by instance ID. An index past the number of matches yields null
            // and the message below, and index 0 acts like 1 because Skip of -1 skips nothing.
            var found = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name)
                .OrderBy(t => t.GetInstanceID()).Skip(index - 1).FirstOrDefault();
            T component = found ? found.GetComponent<T>() : null;
            if (component)
                action(component);
            else
                Console.WriteLine("  (no active " + typeof(T).Name + " named " + name + ")");
        }

        /// <summary>
        /// The state a user sees (or hears) of one component; null for the rest.
        /// </summary>
        private static string Describe(Component c)
        {
            // Cases are tried in order and the first match wins, so Text comes before its base
            // Graphic, Toggle and Slider before Selectable, and RectTransform before Transform.
            switch (c)
            {
                case Text t: return "\"" + t.text + "\" " + t.color;
                case Graphic g: return g.GetType().Name + " " + g.color;
                case Toggle t: return (t.isOn ? "on" : "off") + (t.IsInteractable() ? "" : " (not interactable)");
                case Slider s: return "value " + s.value;
                case Selectable s: return s.IsInteractable() ? "interactable" : "not interactable";
                case ScrollRect r: return "scrolled to " + r.verticalNormalizedPosition;
                case CanvasGroup g: return g.interactable ? "interactable" : "not interactable";
                case AudioSource a: return (a.clip ? a.clip.name : "no clip") + (a.isPlaying ? " playing" : " silent");
                case Animator a: return "trigger Show " + a.GetBool("Show");
                case RectTransform r: return "at " + r.anchoredPosition;
                case Transform t: return "at " + t.position;
                default: return null;
            }
        }

        /// <summary>
        /// A static member path of the game or engine, e.g. DebugMenu.Options or SaveManager.Instance.Data.Gold;
        /// an object of the game is listed field by field.
        /// </summary>
        private static string Value(string path)
        {
            string[] p = path.Split('.');
            // The first part names a type in the game assembly by its full name, or else one in
            // UnityEngine, so Screen.width resolves to UnityEngine.Screen.
            Type type = typeof(MainMenu).Assembly.GetType(p[0]) ?? typeof(Screen).Assembly.GetType("UnityEngine." + p[0]);
            object v = null;
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            // Each later part is read as a field or property, static or not, of the value so far,
            // starting from null for the static first step. A null value ends the walk, and a
            // missing member makes the [0] index throw.
            for (int i = 1; i < p.Length && type != null; i++)
            {
                MemberInfo m = type.GetMember(p[i], all)[0];
                v = m is FieldInfo f ? f.GetValue(v) : ((PropertyInfo)m).GetValue(v);
                type = v?.GetType();
            }
            // A non-Unity class from the game assembly is shown as its public fields, each
            // formatted by Value(object), for example Gold=120.
            if (type != null && type.Assembly == typeof(MainMenu).Assembly && type.IsClass && !(v is UnityEngine.Object))
                return string.Join(", ", type.GetFields().Select(f => f.Name + "=" + Value(f.GetValue(v))));
            return Value(v);
        }

        private static string Value(object v)
        {
            if (v == null || v is UnityEngine.Object o && !o)
                return "null";
            // Collections other than strings print as bracketed lists of their elements;
            // everything else uses the invariant culture, so 0.5 never prints as 0,5.
            return v is System.Collections.IEnumerable e && !(v is string) ? "[" + string.Join(", ", e.Cast<object>()) + "]" : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private static float Number(string s)
        {
            // The invariant culture makes 0.5 in a script mean the same on every device locale.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
