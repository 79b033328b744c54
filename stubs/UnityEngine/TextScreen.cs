// Stand-in for the Unity engine's UI (not the real engine): the text screen, what a player sees and taps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class TextScreen
    {
        // show | click PATH | type PATH TEXT | set PATH VALUE; false for any other command.
        public static bool Execute(string line, TextWriter screen)
        {
            string[] parts = (line ?? string.Empty).Trim().Split(new[] { ' ' }, 3);
            string command = parts[0], path = parts.Length > 1 ? parts[1] : string.Empty;
            string arg = parts.Length > 2 ? parts[2] : string.Empty;
            switch (command)
            {
                case "":
                    return true;
                case "show":
                    foreach (Transform root in Engine.Roots())
                        Show(root, false, screen);
                    break;
                case "click":
                    Find(path, screen, Tap);
                    break;
                case "type":
                    Find(path, screen, go => Use<InputField>(go, path, "input field", screen, f =>
                    {
                        f.text = arg;
                        f.onEndEdit.Invoke(f.text);
                    }));
                    break;
                case "set":
                    float value;
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        screen.WriteLine("bad value: " + arg);
                    else
                        Find(path, screen, go => Use<Slider>(go, path, "slider", screen, s => s.value = value));
                    break;
                default:
                    return false;
            }
            screen.Flush();
            return true;
        }

        private static void Find(string path, TextWriter screen, Action<GameObject> action)
        {
            GameObject go = GameObject.Find(path);
            if (go == null)
                screen.WriteLine("no object: " + path);
            else
                action(go);
        }

        private static void Use<T>(GameObject go, string path, string what, TextWriter screen, Action<T> action) where T : Selectable
        {
            T control = go.GetComponent<T>();
            if (control == null)
                screen.WriteLine("no " + what + ": " + path);
            else if (!control.IsActive() || !control.IsInteractable())
                screen.WriteLine("disabled: " + path);
            else
                action(control);
        }

        // One line per active object under an enabled canvas that shows something:
        // PATH: "text" | input "text" | toggle on/off | slider V | image NAME | [button] | (disabled)
        private static void Show(Transform t, bool underCanvas, TextWriter screen)
        {
            GameObject go = t.gameObject;
            if (!go.activeSelf)
                return;
            var seen = new List<string>();
            bool button = false, disabled = false;
            foreach (Component c in go.GetComponents<Component>())
            {
                Behaviour b = c as Behaviour;
                if (b != null && !b.enabled)
                    continue;
                if (c is Canvas)
                    underCanvas = true;
                else if (c is Text text && text.text.Length > 0)
                    seen.Add(Quote(text.text));
                else if (c is InputField input)
                    seen.Add("input " + Quote(input.text));
                else if (c is Toggle toggle)
                    seen.Add(toggle.isOn ? "toggle on" : "toggle off");
                else if (c is Slider slider)
                    seen.Add("slider " + slider.value.ToString(CultureInfo.InvariantCulture));
                else if (c is Image image && image.sprite != null)
                    seen.Add("image " + image.sprite.name);
                else if (c is RawImage raw && raw.texture != null)
                    seen.Add("image " + raw.texture.name);
                button |= c is IPointerClickHandler || c is IPointerDownHandler || c is IPointerUpHandler;
                disabled |= c is Selectable s && !s.IsInteractable();
            }
            if (button)
                seen.Add("[button]");
            if (disabled)
                seen.Add("(disabled)");
            if (underCanvas && seen.Count > 0)
                screen.WriteLine(PathOf(t) + ": " + string.Join(" ", seen));
            for (int i = 0; i < t.childCount; i++)
                Show(t.GetChild(i), underCanvas, screen);
        }

        private static string Quote(string text)
        {
            return "\"" + Text.Plain(text).Replace("\r", "").Replace("\n", "\\n") + "\"";
        }

        private static string PathOf(Transform t)
        {
            var sb = new StringBuilder(t.gameObject.name);
            for (Transform p = t.parent; p != null; p = p.parent)
                sb.Insert(0, p.gameObject.name + "/");
            return sb.ToString();
        }

        // A tap at the object's position (screen = world on the canvases here), as the engine's pointer
        // input sends it: enter, down (to the nearest handler up the hierarchy), up to the pressed
        // object, click when the pressed object handles clicks, exit.
        private static void Tap(GameObject go)
        {
            // The target comes from its path, not from a raycast as in Unity's input module, so an
            // object covered by another or one with no raycast target still gets the tap.
            Vector3 at = go.transform.position;
            var data = new PointerEventData(EventSystem.current)
            {
                position = at,
                button = PointerEventData.InputButton.Left,
            };
            for (Transform t = go.transform; t != null; t = t.parent)
                Send<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
            GameObject down = Handler<IPointerDownHandler>(go);
            GameObject click = Handler<IPointerClickHandler>(go);
            data.pointerPress = down ?? click;
            // Input reports the left button as held only while the down handlers run, so code that
            // polls GetMouseButton in Update never sees this press. In Unity a press is seen for
            // at least the frame it happens in.
            Input.Press(at);
            if (down != null)
                Send<IPointerDownHandler>(down, h => h.OnPointerDown(data));
            Input.Release(at);
            if (data.pointerPress != null)
                Send<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
            if (click != null && click == data.pointerPress)
                Send<IPointerClickHandler>(click, h => h.OnPointerClick(data));
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                Send<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
        }

        private static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy)
                return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                Behaviour b = c as Behaviour;
                if (c is T h && (b == null || b.enabled))
                    list.Add(h);
            }
            return list;
        }

        private static GameObject Handler<T>(GameObject go) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0)
                    return t.gameObject;
            }
            return null;
        }

        private static void Send<T>(GameObject go, Action<T> call) where T : class
        {
            // As the event system does: a handler's exception is logged and the frame goes on.
            foreach (T h in Handlers<T>(go))
            {
                try { call(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
