using UnityEngine;

/// <summary>
/// Holds the game's screens and the manager that switches between them.
/// </summary>
public class UIManager : MonoBehaviour
{
    public MainMenuScreen MainMenuScreen;
    public LevelScreen LevelScreen;
    public GameOverScreen GameOverScreen;
    public MaterialUI.ScreenManager screenManager;
}
