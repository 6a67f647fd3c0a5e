// Host's part: starts a scene and runs the typed commands (click, hover, drag, key, set, wait, look, quit).
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// The invariant culture keeps number parsing and output the same on every machine, with a dot
    /// as the decimal separator.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static bool quit;

    /// <summary>
    /// The input loop goes on until a quit command sets the flag or PlayerLoop reports a quit
    /// request.
    /// </summary>
    public static bool Running => !quit && !PlayerLoop.QuitRequested;

    public static void Start(string scene)
    {
        // Resetting the flag lets Start be called again after a quit; the scene builders are
        // registered before the named scene is started.
        quit = false;
        Scenes.Register();
        PlayerLoop.Start(scene);
    }

    /// <summary>
    /// Parses one command line and returns its output: empty on success, newline-terminated text
    /// otherwise. A null line counts as empty.
    /// </summary>
    public static string Execute(string line)
    {
        string rest = (line ?? "").Trim();
        string command = Word(ref rest);
        GameObject target = null;
        // These commands need a NAME. look takes one only when something follows it; otherwise it
        // lists every active root. GameObject.Find returns only active objects.
        if (command is "click" or "hover" or "drag" or "set" || (command == "look" && rest != ""))
        {
            string name = Word(ref rest);
            if (name == "") return $"usage: {command} NAME\n";
            target = GameObject.Find(name);
            if (target == null) return $"no active object named {name}\n";
        }
        switch (command)
        {
            case "": return "";
            case "click": PlayerLoop.Click(target); break;
            case "hover": PlayerLoop.Hover(target); break;
            case "drag":
                // Both offsets must parse. A missing one is an empty word, which fails TryParse
                // and gives the usage text.
                if (!Number(Word(ref rest), out float dx) || !Number(Word(ref rest), out float dy)) return "usage: drag NAME DX DY\n";
                PlayerLoop.Drag(target, new Vector2(dx, dy));
                break;
            case "key": PlayerLoop.PressKey(); break;
            case "set":
                string error = Set(target, rest);
                if (error != null) return error + "\n";
                break;
            case "wait":
                if (!Number(Word(ref rest), out float seconds)) return "usage: wait SECONDS\n";
                PlayerLoop.Run(seconds);
                return "";
            case "look": return Look(target);
            case "quit": quit = true; return "";
            default: return $"unknown command {command}\n";
        }
        // Only click, hover, drag, key and a valid set reach this frame; wait, look, quit, unknown
        // commands and errors return before it.
        PlayerLoop.RunFrame();
        return "";
    }

    /// <summary>
    /// Splits off the text before the first space and trims leading spaces from the remainder, so
    /// repeated spaces are skipped: "drag A  10 -5" yields drag, then A, with rest "10 -5".
    /// Whatever follows the last word taken stays whole, so set can pass input text containing
    /// spaces.
    /// </summary>
    static string Word(ref string rest)
    {
        int space = rest.IndexOf(' ');
        string word = space < 0 ? rest : rest.Substring(0, space);
        rest = space < 0 ? "" : rest.Substring(space + 1).TrimStart();
        return word;
    }

    static bool Number(string text, out float value) => float.TryParse(text, NumberStyles.Float, Inv, out value);

    /// <summary>
    /// Checks components in a fixed order, so an object with both a Slider and a Toggle is treated
    /// as a slider. A value is parsed first, so a bad one returns an error and nothing is queued;
    /// null means success.
    /// </summary>
    static string Set(GameObject target, string value)
    {
        Slider slider = target.GetComponent<Slider>();
        Toggle toggle = target.GetComponent<Toggle>();
        TMP_Dropdown dropdown = target.GetComponent<TMP_Dropdown>();
        TMP_InputField input = target.GetComponent<TMP_InputField>();
        if (slider != null)
        {
            if (!Number(value, out float number)) return $"not a number: {value}";
            PlayerLoop.QueueInput(() => slider.value = number);
        }
        else if (toggle != null)
        {
            // bool.TryParse accepts true or false in any letter case.
            if (!bool.TryParse(value, out bool on)) return $"not true or false: {value}";
            PlayerLoop.QueueInput(() => toggle.isOn = on);
        }
        else if (dropdown != null)
        {
            if (!int.TryParse(value, NumberStyles.Integer, Inv, out int index)) return $"not an index: {value}";
            PlayerLoop.QueueInput(() => dropdown.value = index);
        }
        else if (input != null) PlayerLoop.QueueInput(() => input.text = value);
        else return $"{target.name} has no Slider, Toggle, TMP_Dropdown or TMP_InputField";
        return null;
    }

    /// <summary>
    /// With no target, ToArray walks a copy of the roots, and only roots that are active themselves
    /// are described.
    /// </summary>
    static string Look(GameObject target)
    {
        StringBuilder output = new StringBuilder();
        if (target != null) Describe(target, 0, output);
        else foreach (GameObject root in PlayerLoop.Roots.ToArray()) if (root != null && root.activeSelf) Describe(root, 0, output);
        return output.ToString();
    }

    /// <summary>
    /// Writes one line per object, indented two spaces per level, with attributes only for the
    /// components present. Newlines in text are escaped so each object stays on one line. Children
    /// inactive themselves are skipped with their whole subtree.
    /// </summary>
    static void Describe(GameObject go, int depth, StringBuilder output)
    {
        output.Append(' ', depth * 2).Append(go.name);
        TMP_Text text = go.GetComponent<TMP_Text>();
        if (text != null) output.Append(" text=\"").Append((text.text ?? "").Replace("\n", "\\n")).Append('"');
        Image image = go.GetComponent<Image>();
        if (image != null && image.sprite != null) output.Append(" sprite=").Append(image.sprite.name);
        Graphic graphic = go.GetComponent<Graphic>();
        if (graphic != null) output.Append(" alpha=").Append(Fixed(graphic.color.a));
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        if (group != null) output.Append(" group=").Append(Fixed(group.alpha));
        Renderer renderer = go.GetComponent<Renderer>();
        if (renderer != null && renderer.sharedMaterial != null) output.Append(" material=").Append(renderer.sharedMaterial.name);
        foreach (AudioSource source in go.GetComponents<AudioSource>())
        {
            output.Append(" audio=").Append(source.clip != null ? source.clip.name : "none").Append(" vol=").Append(Fixed(source.volume));
            if (source.isPlaying) output.Append(" playing");
            if (source.played.Count > 0) output.Append(" last=").Append(source.played[source.played.Count - 1]?.name ?? "none");
        }
        string position = Vector(go.transform.localPosition, false);
        if (position != null) output.Append(" pos=").Append(position);
        string rotation = Vector(go.transform.localEulerAngles, true);
        if (rotation != null) output.Append(" rot=").Append(rotation);
        output.Append('\n');
        foreach (Transform child in go.transform)
        {
            if (child.gameObject.activeSelf) Describe(child.gameObject, depth + 1, output);
        }
    }

    /// <summary>
    /// Always two decimals: 0.125f rounds to even as 0.12 and prints "0.12".
    /// </summary>
    static string Fixed(float value) => Round(value).ToString("0.00", Inv);

    static double Round(float value)
    {
        double rounded = System.Math.Round(value, 2);
        // A value that rounds to negative zero, such as -0.001, is returned as 0 so it prints
        // without a minus sign.
        return rounded == 0 ? 0 : rounded;
    }

    /// <summary>
    /// Returns null when all three parts round to zero, so zero positions and rotations are left
    /// out. For angles, ±360 counts as 0, so 359.999 rounds to 360 and is dropped. Output uses up
    /// to two decimals, e.g. (1.5, 0, 20000).
    /// </summary>
    static string Vector(Vector3 v, bool angles)
    {
        double[] parts = { Round(v.x), Round(v.y), Round(v.z) };
        bool zero = true;
        for (int i = 0; i < 3; i++)
        {
            if (angles && System.Math.Abs(parts[i]) == 360) parts[i] = 0;
            zero &= parts[i] == 0;
        }
        if (zero) return null;
        return $"({parts[0].ToString("0.##", Inv)}, {parts[1].ToString("0.##", Inv)}, {parts[2].ToString("0.##", Inv)})";
    }
}
