// Stand-in for the screen and the mouse: reads driver commands from standard input, one a line, between frames.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Driver
    {
        static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        static float resumeAt;

        /// <summary>Starts reading standard input; commands run at the start of frames.</summary>
        public static void Attach()
        {
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.Add("quit");
            }) { IsBackground = true };
            reader.Start();
            PlayerLoop.EarlyUpdate += Pump;
        }

        static void Pump()
        {
            while (Time.time >= resumeAt && lines.TryTake(out var line))
            {
                try { Run(line.Trim()); }
                catch (Exception e) { Debug.LogError($"driver: {line}: {e.Message}"); }
                if (line.StartsWith("tap ") || line.StartsWith("drag ")) break;
            }
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public static void Run(string line)
        {
            if (line.Length == 0) return;
            string[] parts = line.Split(' ', 3);
            string cmd = parts[0], path = parts.Length > 1 ? parts[1] : "";
            switch (cmd)
            {
                case "click":
                    var button = Get<Button>(path);
                    if (button.gameObject.activeInHierarchy && button.enabled && button.interactable) button.onClick.Invoke();
                    else Debug.LogError($"driver: {path} is not active or not interactable");
                    break;
                case "type":
                    Get<InputField>(path).text = parts.Length > 2 ? parts[2] : "";
                    break;
                case "toggle":
                    Get<Toggle>(path).isOn = parts[2] == "on";
                    break;
                case "slide":
                    Get<Slider>(path).value = F(parts[2]);
                    break;
                case "down":
                case "up":
                    var type = cmd == "down" ? EventTriggerType.PointerDown : EventTriggerType.PointerUp;
                    foreach (var entry in Get<EventTrigger>(path).triggers.Where(e => e.eventID == type).ToList())
                        entry.callback.Invoke(new PointerEventData(EventSystem.current));
                    break;
                case "tap":
                    var p = line.Split(' ');
                    Input.Click(Camera.main.WorldToScreenPoint(new Vector3(F(p[1]), F(p[2]), F(p[3]))));
                    break;
                case "drag":
                    var q = line.Split(' ');
                    Input.Drag(new Vector3(F(q[1]), F(q[2]), 0));
                    break;
                case "wait":
                    resumeAt = Time.time + F(path);
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Debug.LogError("driver: unknown command " + cmd);
                    break;
            }
        }

        static GameObject Find(string path)
        {
            string[] parts = path.Split('/', 2);
            var roots = SceneRegistry.Roots().Where(r => r.name == parts[0]).OrderBy(r => r.activeInHierarchy ? 0 : 1);
            foreach (var root in roots)
            {
                var t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        static T Get<T>(string path) where T : Component
        {
            var go = Find(path) ?? throw new ArgumentException("no object at " + path);
            return go.GetComponent<T>() ?? throw new ArgumentException($"no {typeof(T).Name} at {path}");
        }

        static string PathOf(Transform t) => t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;

        static void Show()
        {
            foreach (var root in SceneRegistry.Roots())
                foreach (var t in SceneRegistry.Walk(root.transform))
                {
                    var text = t.gameObject.GetComponent<Text>();
                    if (text != null && text.enabled && t.gameObject.activeInHierarchy)
                        Console.Out.WriteLine($"{PathOf(t)}: {(text.text ?? "").Replace("\n", "\\n")}");
                }
            Console.Out.WriteLine("--");
            Console.Out.Flush();
        }
    }
}
