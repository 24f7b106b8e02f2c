// Stand-in for the Unity player (the host program, not the real one): creates the scene's root canvas,
// adds the named MonoBehaviour of Assembly-CSharp with its public fields set as the scene would, runs
// frames, and takes commands on stdin: show, click, type, key, drag, wait, quit.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Frames advance only inside Wait, in fixed steps of 1/30 s, so unlike a running Unity player
/// nothing updates between two stdin commands; each command but wait, quit and an unknown one runs
/// at least one frame itself, and an Escape key goes to AndroidJavaObject.Escape first, reaching
/// Input only when that returns false.
/// </summary>
static class Program
{
    static GameObject canvas;

    static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        var assembly = Assembly.Load("Assembly-CSharp");
        if (args.Length == 0 || args[0].Contains('=')) args = new[] { "VersionUpdate" }.Concat(args).ToArray();

        canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.SetActive(false);
        Component main = null;
        foreach (var arg in args)
        {
            int eq = arg.IndexOf('=');
            if (eq < 0)
            {
                var type = assembly.GetType(arg);
                if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
                {
                    Console.Error.WriteLine("no MonoBehaviour " + arg + " in Assembly-CSharp");
                    return 2;
                }
                // as in the scene, the component sits on its own node below the root canvas
                var node = new GameObject(arg);
                node.transform.SetParent(canvas.transform, false);
                main = node.AddComponent(type);
            }
            else if (arg.StartsWith("layout=")) ApplyLayout(main == null ? canvas.transform : main.transform, arg.Substring(7));
            else SetField(main, arg.Substring(0, eq), arg.Substring(eq + 1));
        }
        canvas.SetActive(true);
        Wait(1f / 30f);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            string rest = parts.Length > 1 ? parts[1] : "";
            try
            {
                switch (parts[0])
                {
                    case "show": Show(rest); break;
                    case "click": Click(rest); break;
                    case "type": { var p = rest.Split(' ', 2); Node(p[0]).GetComponent<InputField>().Type(p.Length > 1 ? p[1] : ""); Wait(1f / 30f); break; }
                    case "key":
                        var key = (KeyCode)Enum.Parse(typeof(KeyCode), rest);
                        if (!(key == KeyCode.Escape && AndroidJavaObject.Escape())) Input.PressKey(key);
                        Wait(1f / 30f);
                        break;
                    case "drag": { var p = rest.Split(' '); EventSystem.Drag(Node(p[0]).gameObject, new Vector2(F(p[1]), F(p[2]))); break; }
                    case "wait": Wait(F(rest)); break;
                    case "quit": return 0;
                    default: Console.WriteLine("? " + parts[0]); break;
                }
            }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
            Console.Out.Flush();
        }
        return 0;
    }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>Frames of 1/30 s, paced in real time so that downloads can finish.</summary>
    static void Wait(float seconds)
    {
        int n = Math.Max(1, (int)Math.Round(seconds * 30f));
        for (int i = 0; i < n; i++)
        {
            Engine.Frame(1f / 30f);
            Thread.Sleep(33);
        }
    }

    static void SetField(Component main, string name, string value)
    {
        object target = main;
        Type type = main.GetType();
        int dot = name.LastIndexOf('.');
        if (dot > 0)
        {
            type = main.GetType().Assembly.GetType(name.Substring(0, dot)) ?? throw new ArgumentException("no class " + name.Substring(0, dot));
            name = name.Substring(dot + 1);
            target = null;
        }
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        var field = type.GetField(name, all);
        // else a field of another component of the node (one that a layout line put there, e.g. Scrollbar.handleRect)
        if (field == null && target != null)
            foreach (var c in main.GetComponents<Component>())
                if ((field = c.GetType().GetField(name, all)) != null) { target = c; break; }
        if (field == null) throw new ArgumentException("no field " + name + " in " + type.Name);
        object v;
        if (field.FieldType == typeof(AssetBundle)) v = AssetBundle.LoadFromFile(value.TrimStart('@'));
        // a reference to nodes below the component's node: paths, several joined by ',' for an array
        else if (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType)) v = Ref(main, value, field.FieldType);
        else if (field.FieldType.IsArray && typeof(Component).IsAssignableFrom(field.FieldType.GetElementType()))
        {
            var paths = value.Split(',');
            var a = Array.CreateInstance(field.FieldType.GetElementType(), paths.Length);
            for (int i = 0; i < paths.Length; i++) a.SetValue(Ref(main, paths[i], field.FieldType.GetElementType()), i);
            v = a;
        }
        else if (field.FieldType == typeof(TextAsset)) v = new TextAsset(File.ReadAllBytes(value.TrimStart('@'))) { name = Path.GetFileName(value.TrimStart('@')) };
        else if (field.FieldType.IsEnum) v = Enum.Parse(field.FieldType, value);
        else v = Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture);
        field.SetValue(target, v);
    }

    static object Ref(Component main, string path, Type type)
    {
        var t = main.transform.FindChild(path);
        return type == typeof(GameObject) ? t.gameObject : (object)t.GetComponent(type);
    }

    /// <summary>The nodes of a layout file (FILE, or FILE:NODE for the part below NODE) on a node, as the scene holds them.</summary>
    static void ApplyLayout(Transform target, string spec)
    {
        int colon = spec.LastIndexOf(':');
        string file = colon > 1 ? spec.Substring(0, colon) : spec, prefix = colon > 1 ? spec.Substring(colon + 1) + "/" : "";
        var lines = File.ReadAllLines(file).Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length));
        Layout.Apply(target, string.Join("\n", lines));
    }

    /// <summary>A node by names or #N (the Nth child) joined by '/', from the root canvas; nothing is created.</summary>
    static Transform Node(string path)
    {
        Transform t = canvas.transform;
        foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            Transform next = null;
            if (part.StartsWith("#")) next = t.GetChild(int.Parse(part.Substring(1)));
            else foreach (Transform c in t) if (c.name == part && c.gameObject.activeSelf) { next = c; break; }
            if (next == null) foreach (Transform c in t) if (c.name == part) { next = c; break; }
            t = next ?? throw new ArgumentException("no node " + part + " in " + path);
        }
        return t;
    }

    static void Click(string path)
    {
        var go = Node(path).gameObject;
        var toggle = go.GetComponents<Toggle>().FirstOrDefault();
        if (toggle != null) toggle.Press();
        else EventSystem.Click(go);
        Wait(1f / 30f);
    }

    static void Show(string path)
    {
        var t = Node(path);
        var rt = (RectTransform)t;
        Console.WriteLine("{0}{1} pos={2} size={3} rot={4} scale={5}", t.name, Describe(t), rt.anchoredPosition, rt.rect.size, t.localEulerAngles, t.localScale);
        Print(t, "  ");
    }

    static void Print(Transform t, string indent)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            var c = t.GetChild(i);
            if (!c.gameObject.activeSelf) continue;
            Console.WriteLine("{0}#{1} {2}{3}", indent, i, c.name, Describe(c));
            Print(c, indent + "  ");
        }
    }

    static string Describe(Transform t)
    {
        var sb = new StringBuilder();
        var go = t.gameObject;
        foreach (var c in go.GetComponents<Component>())
        {
            if (c is InputField f) sb.Append(" [input \"" + f.text + "\"]");
            else if (c is Text x) sb.Append(" \"" + x.text.Replace("\n", "\\n") + "\"");
            else if (c is Toggle g) sb.Append(" [toggle " + (g.isOn ? "on" : "off") + "]");
            else if (c is Scrollbar s) sb.Append(" [scrollbar " + s.value.ToString("0.##", CultureInfo.InvariantCulture) + "]");
            else if (c is Image im && im.sprite != null) sb.Append(" [sprite " + im.sprite.name + " " + im.sprite.rect.width + "x" + im.sprite.rect.height + "]");
            else if (c is Button b && !b.interactable) sb.Append(" [disabled]");
            else if (c is UniWebView w) sb.Append(" [web " + w.url + (w.shown ? " shown" : "") + "]");
            if (c is Graphic gr && gr.color != Color.white) sb.Append(" [color " + gr.color + "]");
        }
        return sb.ToString();
    }
}
