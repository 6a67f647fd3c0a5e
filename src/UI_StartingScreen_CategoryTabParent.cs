/*
 * Gives each tab a reference back to this parent and selects only the first tab at start. When a
 * tab reports a click, that tab is selected and every other tab is deselected.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the car creator's category tabs; exactly one is selected at a time.
/// </summary>
public class UI_StartingScreen_CategoryTabParent : MonoBehaviour
{
    [Header("Tabs")]
    [SerializeField] private List<UI_StartingScreen_CategoryTabButton> tabButtons = new List<UI_StartingScreen_CategoryTabButton>();

    private void Start()
    {
        for (int i = 0; i < tabButtons.Count; i++)
        {
            tabButtons[i].Initialize(this);
            // Only this setup call passes true as the second argument.
            tabButtons[i].SetSelected(i == 0, true);
        }
    }

    public void SelectButton(UI_StartingScreen_CategoryTabButton selectedButton)
    {
        foreach (UI_StartingScreen_CategoryTabButton tabButton in tabButtons)
        {
            tabButton.SetSelected(tabButton == selectedButton);
        }
    }
}
