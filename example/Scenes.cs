// Host's part: scene registration, the shared building helpers, car prefabs and the Dropdown Sample scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Maps the three scene names that can be passed at startup to their build methods.
    /// </summary>
    public static void Register()
    {
        PlayerLoop.RegisterScene("Starting Screen", StartingScreen.Build);
        PlayerLoop.RegisterScene("Game Screen", GameScreen.Build);
        PlayerLoop.RegisterScene("Dropdown Sample", BuildDropdownSample);
    }

    /// <summary>
    /// Builds a canvas with the sample component, its text, two three-option dropdowns and a submit
    /// button.
    /// </summary>
    static void BuildDropdownSample()
    {
        Transform canvas = SceneBuilder.Ui("Canvas", null).transform;
        DropdownSample sample = SceneBuilder.Ui("DropdownSample", canvas).AddComponent<DropdownSample>();
        SceneBuilder.Set(sample, "text", SceneBuilder.Text("DropdownSampleText", canvas, ""));
        SceneBuilder.Set(sample, "dropdownWithoutPlaceholder", SceneBuilder.Dropdown("DropdownWithoutPlaceholder", canvas, 0, "Option A", "Option B", "Option C"));
        TMP_Dropdown withPlaceholder = SceneBuilder.Dropdown("DropdownWithPlaceholder", canvas, 0, "Option A", "Option B", "Option C");
        // The placeholder is attached before value is set to -1, which selects none of the three
        // options.
        withPlaceholder.placeholder = SceneBuilder.Text("DropdownPlaceholderText", withPlaceholder.transform, "Select an option...");
        withPlaceholder.value = -1;
        SceneBuilder.Set(sample, "dropdownWithPlaceholder", withPlaceholder);
        GameObject button = SceneBuilder.Button("SubmitButton", canvas, sample.OnButtonClick);
        SceneBuilder.Text("SubmitButtonLabel", button.transform, "Submit");
    }
}

static class SceneBuilder
{
    /// <summary>
    /// SetParent with false keeps local values, and position is always applied as a local position.
    /// A child at (0, 1, 0) thus sits one unit above its parent's origin; with no parent this is
    /// the world position.
    /// </summary>
    public static GameObject Obj(string name, Transform parent, Vector3 position = default)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>
    /// Every UI object is created with a RectTransform; the extra components are added in the order
    /// given.
    /// </summary>
    public static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    public static RectTransform Rect(GameObject go) => go.GetComponent<RectTransform>();

    /// <summary>
    /// Sets an instance field, public or not, by name through reflection. An unknown name throws
    /// MissingFieldException, so a misspelled field stops the build instead of being left unset.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (info == null) throw new MissingFieldException(target.GetType().Name, field);
        info.SetValue(target, value);
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        TextMeshProUGUI t = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    public static Image Image(string name, Transform parent, Color color, Sprite sprite = null)
    {
        Image image = Ui(name, parent).AddComponent<Image>();
        image.color = color;
        image.sprite = sprite;
        return image;
    }

    public static GameObject Button(string name, Transform parent, Action onClick)
    {
        GameObject go = Ui(name, parent, typeof(Image), typeof(Button));
        // onClick takes a UnityAction, and an Action delegate does not convert to it, so the call
        // is wrapped in a lambda.
        go.GetComponent<Button>().onClick.AddListener(() => onClick());
        return go;
    }

    /// <summary>
    /// The toggle's own Image is its background and a white child Image is the checkmark; isOn is
    /// set only after both are assigned.
    /// </summary>
    public static Toggle Toggle(string name, Transform parent, bool on)
    {
        GameObject go = Ui(name, parent, typeof(Image), typeof(Toggle));
        Toggle toggle = go.GetComponent<Toggle>();
        toggle.targetGraphic = go.GetComponent<Image>();
        toggle.graphic = Image(name + "Checkmark", go.transform, Color.white);
        toggle.isOn = on;
        return toggle;
    }

    public static TMP_Dropdown Dropdown(string name, Transform parent, int value, params string[] options)
    {
        TMP_Dropdown dropdown = Ui(name, parent, typeof(Image), typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>();
        foreach (string option in options) list.Add(new TMP_Dropdown.OptionData(option));
        // The options are replaced before value is set, so value must index into the new list,
        // e.g. 0 for the first option.
        dropdown.options = list;
        dropdown.value = value;
        return dropdown;
    }

    /// <summary>
    /// Each call returns a new array of four named clips: Click, then Launch1 to Launch3.
    /// </summary>
    public static AudioClip[] SfxClips() => new[]
    {
        new AudioClip { name = "Click" }, new AudioClip { name = "Launch1" },
        new AudioClip { name = "Launch2" }, new AudioClip { name = "Launch3" }
    };
}

class CarParts
{
    /// <summary>
    /// Mounts and MountPositions are parallel arrays: index i of one goes with index i of the
    /// other. Template's part list follows the same order.
    /// </summary>
    public static readonly string[] Mounts = { "FWing", "RWing", "FRWheel", "FLWheel", "RRWheel", "RLWheel" };
    static readonly Vector3[] MountPositions =
    {
        new Vector3(0, 10, 80), new Vector3(0, 25, -70), new Vector3(25, 0, 50),
        new Vector3(-25, 0, 50), new Vector3(25, 0, -50), new Vector3(-25, 0, -50)
    };

    public readonly List<GameObject> Bodies = new List<GameObject>();
    public readonly List<GameObject> FrontWings = new List<GameObject>();
    public readonly List<GameObject> RearWings = new List<GameObject>();
    /// <summary>
    /// Each entry groups the four corner wheels of one variant.
    /// </summary>
    public readonly List<WheelSetData> WheelSets = new List<WheelSetData>();
    readonly Material paint;

    /// <summary>
    /// Builds five variants of each part, named 1 to 5 and stored at indices 0 to 4, and passes
    /// each to MarkAsset. Every body mesh shares the one paint material.
    /// </summary>
    public CarParts(Material paint)
    {
        this.paint = paint;
        for (int i = 1; i <= 5; i++)
        {
            Bodies.Add(Asset(Body("Body" + i, null)));
            FrontWings.Add(Asset(Part("FrontWing" + i)));
            RearWings.Add(Asset(Part("RearWing" + i)));
            WheelSets.Add(new WheelSetData
            {
                frWheelPrefab = Asset(Part("Wheels" + i + "FR")),
                flWheelPrefab = Asset(Part("Wheels" + i + "FL")),
                rrWheelPrefab = Asset(Part("Wheels" + i + "RR")),
                rlWheelPrefab = Asset(Part("Wheels" + i + "RL"))
            });
        }
    }

    static GameObject Asset(GameObject root)
    {
        PlayerLoop.MarkAsset(root);
        return root;
    }

    /// <summary>
    /// The mesh child is created first, so it is child 0 of every body; a Stand child and the six
    /// mounts follow.
    /// </summary>
    GameObject Body(string name, Transform parent)
    {
        GameObject body = SceneBuilder.Obj(name, parent);
        SceneBuilder.Obj(name + "Mesh", body.transform).AddComponent<MeshRenderer>().sharedMaterials = new[] { paint };
        SceneBuilder.Obj("Stand", body.transform);
        for (int i = 0; i < Mounts.Length; i++) SceneBuilder.Obj(Mounts[i], body.transform, MountPositions[i]);
        return body;
    }

    /// <summary>
    /// Each part is a root with a child named Transform one unit above the part's origin.
    /// </summary>
    static GameObject Part(string name)
    {
        GameObject part = SceneBuilder.Obj(name, null);
        SceneBuilder.Obj("Transform", part.transform, new Vector3(0, 1, 0));
        return part;
    }

    /// <summary>
    /// Assembles variant 1 under the stand. Each part is parented to the matching mount and moved
    /// to y -1, so its Transform child lands on the mount origin: -1 + 1 = 0. Unlike the variants,
    /// this car is not passed to MarkAsset.
    /// </summary>
    public GameObject Template(Transform stand)
    {
        GameObject body = Body("Body1", stand);
        string[] parts = { "FrontWing1", "RearWing1", "Wheels1FR", "Wheels1FL", "Wheels1RR", "Wheels1RL" };
        for (int i = 0; i < parts.Length; i++)
        {
            GameObject part = Part(parts[i]);
            part.transform.SetParent(body.transform.Find(Mounts[i]), false);
            part.transform.localPosition = new Vector3(0, -1, 0);
        }
        return body;
    }
}
