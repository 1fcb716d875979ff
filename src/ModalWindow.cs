using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jalnovio;

/// <summary>
/// The scene's dialog: a description and a row of buttons made from prefabs. The component sits
/// on an object that stays active, so Instance can find it; Show and Hide switch the window
/// object. A button hides the dialog before running its own event.
/// </summary>
public class ModalWindow : Singleton<ModalWindow>
{
    public delegate void ModalAction();
    public static event ModalAction OnShow;
    public static event ModalAction OnHide;

    public GameObject window;
    public Text description;
    public RectTransform buttonsContainer;

    Dictionary<string, Button> buttons = new Dictionary<string, Button>();

    /// <summary>
    /// Removes the text and buttons of the previous dialog.
    /// </summary>
    public void Initialize()
    {
        UIUtils.ClearContainer(buttonsContainer);
        buttons.Clear();
        description.text = string.Empty;
    }

    public void SetDescription(string text)
    {
        description.text = text;
    }

    /// <summary>
    /// The label goes to the first Text under the button. A later button with the same id replaces
    /// the earlier one in GetButtonById.
    /// </summary>
    public void AddButton(RectTransform buttonPrefab, string label, UnityEvent action = null, string id = "")
    {
        Button button = UIUtils.InstantiateItem(buttonPrefab, buttonsContainer).GetComponent<Button>();
        button.GetComponentInChildren<Text>(true).text = label;
        button.onClick.AddListener(() =>
        {
            Hide();
            if (action != null)
            {
                action.Invoke();
            }
        });
        buttons[id] = button;
    }

    /// <summary>
    /// The Button of a priced prefab is its ModalWindowButtonWithPrice.
    /// </summary>
    public Button GetButtonById(string id)
    {
        return buttons[id];
    }

    public void Show()
    {
        window.SetActive(true);
        if (OnShow != null)
        {
            OnShow();
        }
    }

    public void Hide()
    {
        window.SetActive(false);
        if (OnHide != null)
        {
            OnHide();
        }
    }
}
