// Stand-in for a user's screen and hand: Click presses an object on screen found by its path and Release lets it go, Drag drags it,
// TypeInto types into an input field, Screen prints what the canvases show (active objects not faded out, indented, with their Text and
// whether buttons can be pressed); the hand also moves the input axes and presses the mouse button and keys.
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class PlayerLoopHost
    {
        /// <summary>
        /// The active object whose path from its root ends with the given path ("Root/Child", "Child"); "Child#2" is the
        /// second of the objects on that path.
        /// </summary>
        public static GameObject FindByPath(string path) => FindByPath(path, false);

        // With shown, only among the objects that Screen prints.
        static GameObject FindByPath(string path, bool shown)
        {
            int hash = path.LastIndexOf('#'), n;
            if (hash < 0 || !int.TryParse(path.Substring(hash + 1), out n)) n = 1;
            else path = path.Substring(0, hash);
            return objects.Where(g => !g.destroyed && g.activeInHierarchy && (!shown || Shown(g.transform)) && ("/" + PathOf(g.transform)).EndsWith("/" + path)).Skip(n - 1).FirstOrDefault();
        }

        // Under a top canvas, with no canvas group faded out between them, as Screen prints it.
        static bool Shown(Transform t)
        {
            for (; !(t is null); t = t.parentT)
                if (TopCanvas(t)) return true;
                else if (t.GetComponent<CanvasGroup>()?.alpha <= 0) return false;
            return false;
        }

        // A canvas with no canvas above it: Screen prints from there.
        static bool TopCanvas(Transform t) => t.GetComponent<Canvas>() != null && (t.parentT is null || t.parentT.GetComponentInParent<Canvas>() == null);

        /// <summary>Presses the object at the path that the screen shows: its pointer-down, then its click handlers. False when nothing is there.</summary>
        public static bool Click(string path)
        {
            GameObject target = FindByPath(path, true);
            if (target == null) return false;
            var data = new PointerEventData(null);
            foreach (IPointerDownHandler h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            foreach (IPointerClickHandler h in target.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
            return true;
        }

        /// <summary>Lets go of the object at the path pressed with Click: its pointer-up handlers. False when nothing is there.</summary>
        public static bool Release(string path)
        {
            GameObject target = FindByPath(path, true);
            if (target == null) return false;
            foreach (IPointerUpHandler h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(new PointerEventData(null));
            return true;
        }

        /// <summary>
        /// Drags the object at the path that the screen shows by the delta over a few frames, as the event system delivers it
        /// before the frame's Updates to the nearest object upwards with a drag handler: begin and the first part of the delta,
        /// a part each frame, then end in the frame after. False when nothing is there.
        /// </summary>
        public static bool Drag(string path, Vector2 delta, int frames = 5)
        {
            Transform target = FindByPath(path, true)?.transform;
            while (!(target is null) && target.GetComponent<IDragHandler>() == null) target = target.parentT;
            if (target is null) return false;
            GameObject dragged = target.gameObject;
            var data = new PointerEventData(null) { delta = delta / frames };
            nextFrame.Add(() => { foreach (IBeginDragHandler h in dragged.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data); });
            for (int i = 0; i < frames; i++)
            {
                nextFrame.Add(() => { foreach (IDragHandler h in dragged.GetComponents<IDragHandler>()) h.OnDrag(data); });
                RunFrame();
            }
            nextFrame.Add(() => { foreach (IEndDragHandler h in dragged.GetComponents<IEndDragHandler>()) h.OnEndDrag(data); });
            RunFrame();
            return true;
        }

        /// <summary>Types the text into the input field at the path that the screen shows, as the keyboard sets it. False when nothing is there.</summary>
        public static bool TypeInto(string path, string text)
        {
            InputField field = FindByPath(path, true)?.GetComponent<InputField>();
            if (field == null || !field.interactable) return false;
            field.text = text;
            return true;
        }

        /// <summary>Presses the key for the next frame: GetKeyDown and GetKey answer true in it.</summary>
        public static void PressKey(KeyCode key) => Input.keyDownFrames[key] = frameCount + 1;

        /// <summary>Holds an input axis ("Horizontal", "Mouse X", ...) at the value until set again.</summary>
        public static void SetAxis(string axisName, float value) => Input.axes[axisName] = value;

        /// <summary>Presses the left mouse button (or touches the screen) for the next frame.</summary>
        public static void PressMouseButton() => Input.mouseDownFrame = frameCount + 1;

        /// <summary>The active objects under every canvas, one line each.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.activeInHierarchy && TopCanvas(g.transform))
                    Print(g.transform, 0, text);
            return text.ToString();
        }

        static void Print(Transform t, int depth, StringBuilder text)
        {
            text.Append(' ', depth * 2).Append(t.name);
            Text label = t.GetComponent<Text>();
            if (label != null && label.enabled && !string.IsNullOrEmpty(label.text)) text.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
            Selectable button = t.GetComponent<Selectable>();
            if (button != null) text.Append(button.interactable ? " [button]" : " [button, off]");
            text.AppendLine();
            foreach (Transform c in t.children.ToArray())
                if (!c.gameObject.destroyed && c.gameObject.activeSelf && !(c.GetComponent<CanvasGroup>()?.alpha <= 0)) Print(c, depth + 1, text);
        }

        static string PathOf(Transform t) => t.parentT is null ? t.name : PathOf(t.parentT) + "/" + t.name;
    }
}
