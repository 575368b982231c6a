// Stand-in for the Unity host: the part of the engine that owns the scene's components and runs the
// frame loop (Awake on adding, Start once, Update every frame, coroutines after Update), and the player
// that reads commands from standard input. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Host
    {
        internal static List<MonoBehaviour> components = new List<MonoBehaviour>();
        internal static List<MonoBehaviour> started = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool quit;
        public const float FrameTime = 1f / 60f;

        public static bool hasQuit { get { return quit; } }

        public static void Reset()
        {
            components.Clear();
            started.Clear();
            coroutines.Clear();
            quit = false;
            Time.time = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
            Input.down.Clear();
            TouchScreenKeyboard.current = null;
            Go.Reset();
        }

        static void Call(object target, string method)
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null) m.Invoke(target, null);
        }

        internal static void Add(MonoBehaviour mb)
        {
            components.Add(mb);
            Call(mb, "Awake");
        }

        /// <summary>Runs a coroutine to its next yield; a yielded WWW is waited for, so a request
        /// completes before the frame that asked for it goes on. Returns false once it ends.</summary>
        internal static bool Step(Coroutine c)
        {
            if (c.waitingOn != null)
            {
                c.waitingOn.task.Wait();
                c.waitingOn = null;
            }
            if (!c.routine.MoveNext()) return false;
            c.waitingOn = c.routine.Current as WWW;
            return true;
        }

        /// <summary>Closes the app as Unity does: OnApplicationQuit on each component that has started.</summary>
        public static void End()
        {
            foreach (MonoBehaviour mb in started.ToList()) Call(mb, "OnApplicationQuit");
            started.Clear();
        }

        public static void Frame()
        {
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour mb in components.ToList())
            {
                if (!started.Contains(mb))
                {
                    started.Add(mb);
                    Call(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in components.ToList())
            {
                if (mb.enabled) Call(mb, "Update");
                if (quit) return;
            }
            Go.Update(Time.deltaTime);
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!Step(c)) coroutines.Remove(c);
            }
            Input.down.Clear();
        }
    }

    /// <summary>Runs the scene one command at a time (see README: frames, key, tap, swipe, type, screen).</summary>
    public class Player
    {
        public Player(params string[] componentNames)
        {
            Host.Reset();
            GameObject go = new GameObject("Main");
            foreach (string n in componentNames) go.AddComponent(n);
        }

        public bool Execute(string line)
        {
            string[] a = line.Trim().Split(' ', 2);
            string arg = a.Length > 1 ? a[1] : string.Empty;
            float[] n = a[0] == "type" || a[0] == "key" ? null : arg.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            switch (a[0])
            {
                case "frames":
                    for (int i = 0; i < (int)n[0] && !Host.quit; i++) Host.Frame();
                    break;
                case "key":
                    Input.down.Add((KeyCode)Enum.Parse(typeof(KeyCode), arg));
                    Host.Frame();
                    break;
                case "tap":
                    Futile.touchManager.Queue(new Vector2(n[0], n[1]), new Vector2(n[0], n[1]));
                    Host.Frame();
                    break;
                case "swipe":
                    Futile.touchManager.Queue(new Vector2(n[0], n[1]), new Vector2(n[2], n[3]));
                    Host.Frame();
                    break;
                case "type":
                    if (TouchScreenKeyboard.current != null)
                    {
                        TouchScreenKeyboard.current.text = arg;
                        TouchScreenKeyboard.current.done = true;
                    }
                    Host.Frame();
                    break;
                case "screen":
                    Console.Write(Screen());
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine("unknown command: " + a[0]);
                    break;
            }
            return !Host.quit;
        }

        /// <summary>Every visible node of every stage in draw order, with its position on screen (the
        /// centre of a sprite or label).</summary>
        public static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            foreach (FStage stage in Futile.stages) Describe(stage, 0, sb);
            return sb.ToString();
        }

        static void Describe(FNode node, int depth, StringBuilder sb)
        {
            if (!node.isVisible) return;
            // Sprites and labels are placed by their visible centre, so the point can be tapped.
            Rect r = node is FSprite sp ? sp.textureRect : node is FLabel lb ? lb.textRect : new Rect(0, 0, 0, 0);
            Vector2 p = node.LocalToGlobal(new Vector2(r.x + r.width / 2, r.y + r.height / 2));
            string what = node is FLabel l ? "\"" + l.text.Replace("\n", "\\n") + "\""
                : node is FSprite s ? s.element.name : node is FStage st ? st.name : string.Empty;
            sb.Append(new string(' ', depth * 2)).Append(node.GetType().Name).Append(' ').Append(what)
              .Append(" @ ").Append(Math.Round(p.x).ToString(CultureInfo.InvariantCulture)).Append(',')
              .Append(Math.Round(p.y).ToString(CultureInfo.InvariantCulture)).Append('\n');
            if (node is FContainer c)
            {
                for (int i = 0; i < c.GetChildCount(); i++) Describe(c.GetChildAt(i), depth + 1, sb);
            }
        }
    }
}
