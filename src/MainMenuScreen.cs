/*
 * Main menu view: Fill writes the coin count, and Exit only raises the static OnExitPressed event,
 * which has an empty default handler.
 */
using System;
using TMPro;
using UnityEngine;

public class MainMenuScreen : MonoBehaviour
{
    #region delegates
    public static event Action OnExitPressed = delegate { };
    #endregion

    public TextMeshProUGUI coinsText;

    public void Fill(int coins)
    {
        coinsText.text = coins.ToString();
    }

    // called by the Exit button
    public void Exit()
    {
        OnExitPressed();
    }
}
