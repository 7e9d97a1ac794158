// Stand-in for the game's menu button (namespace UI.Buttons): a Button with a text label child; nothing is rendered.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Buttons
{
    public class MenuButton : Button
    {
        public TMP_Text Label => GetComponentInChildren<TMP_Text>(true);

        public static MenuButton Create(Transform parent, string text)
        {
            var go = new GameObject(text + " Button", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var button = go.AddComponent<MenuButton>();
            var label = new GameObject("Label", typeof(RectTransform));
            label.transform.SetParent(go.transform, false);
            label.AddComponent<TextMeshProUGUI>().text = text;
            return button;
        }
    }
}
