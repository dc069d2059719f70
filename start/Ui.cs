using UnityEngine;
using UnityEngine.UI;

/// <summary>What the scene files would hold: objects, components and field values, built in code.</summary>
public static class Ui
{
    public static GameObject Node(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Node(name, parent, active).AddComponent<T>();
    }

    /// <summary>A Text; with an English text it gets a Localizedtext that follows the language button.</summary>
    public static Text Label(Transform parent, string name, string text, string en = null)
    {
        var label = Add<Text>(name, parent);
        label.text = text;
        if (en != null)
        {
            label.gameObject.AddComponent<Localizedtext>().en = en;
        }
        return label;
    }

    public static Button Button(Transform parent, string name, string text, string en)
    {
        var go = Node(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        Label(go.transform, "Text", text, en);
        return button;
    }

    public static InputField Field(Transform parent, string name)
    {
        var go = Node(name, parent);
        go.AddComponent<Image>();
        return go.AddComponent<InputField>();
    }

    /// <summary>A button that shows one panel and hides another, as the scene's persistent listeners do.</summary>
    public static Button Switch(Transform parent, string name, string text, string en, GameObject show, GameObject hide)
    {
        var button = Button(parent, name, text, en);
        button.onClick.AddListener(() =>
        {
            hide?.SetActive(false);
            show?.SetActive(true);
        });
        return button;
    }
}
