// Stand-in for UnityEngine.UI (uGUI components) (the engine is not available here).
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    public Color color = Color.white;
}

public class Text : Graphic
{
    public string text = "";
    public int fontSize = 14;
}

public class Image : Graphic
{
    public Sprite sprite;
}

public class Selectable : MonoBehaviour
{
    public bool interactable = true;
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick = new ButtonClickedEvent();
    public void Click() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
}

public class InputField : Selectable
{
    public enum InputType { Standard, AutoCorrect, Password }
    public string text = "";
    public InputType inputType;
}

public class Slider : Selectable
{
    /// <summary>
    /// Unlike Unity's Slider, value is not clamped between minValue and maxValue here.
    /// </summary>
    public float value, minValue, maxValue = 1f;
}

public class Toggle : Selectable
{
    public bool isOn;
}

public class LayoutGroup : MonoBehaviour { }
public class HorizontalLayoutGroup : LayoutGroup { }
public class GridLayoutGroup : LayoutGroup { }

public static class LayoutRebuilder
{
    /// <summary>
    /// Does nothing here, while Unity rebuilds the layout under the given root at once.
    /// </summary>
    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
}
