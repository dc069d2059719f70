/*
 * Fills one leaderboard row's text fields from a UserGameScore and can tint the row's background
 * Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankPanel : MonoBehaviour
{
    public Text txt_username;
    public Text txt_score;
    public Text txt_level;
    public Text txt_winRate;
    public Text txt_win;
    public Text txt_lose;
    public Text txt_draw;
    public Text txt_total;

    public void Set(UserGameScore s)
    {
        txt_username.text = s.Name;
        txt_score.text = s.Score.ToString();
        txt_level.text = UserGameScore.LevelToString(s.Level);
        // WinRate is stored as a fraction, so 0.6667 is shown as "66.7%".
        txt_winRate.text = (s.WinRate * 100).ToString("0.0") + "%";
        txt_win.text = s.Win.ToString();
        txt_lose.text = s.Lose.ToString();
        txt_draw.text = s.Draw.ToString();
        txt_total.text = s.Total.ToString();
    }

    public void SetColor(Color c)
    {
        // Needs an Image component on the same GameObject as this panel.
        GetComponent<Image>().color = c;
    }
}
