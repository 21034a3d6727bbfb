using TMPro;
using UnityEngine;

public class GameOverScreen : MonoBehaviour
{
    public TextMeshProUGUI levelText;
    public TextMeshProUGUI highscoreText;
    public GameObject newRecord;

    /// <summary>
    /// Shows the run's level and the best before it; the new-record mark only for a new best.
    /// </summary>
    public void Fill(int level, int highscore, bool isNewRecord)
    {
        levelText.text = level.ToString();
        highscoreText.text = highscore.ToString();
        newRecord.SetActive(isNewRecord);
    }
}
