/*
 * Fills one leaderboard row from a Score: the name, the place with a trailing period and the score
 * text, in gold for the local user and white otherwise. The avatar then takes one of three forms.
 * A non-negative rank loads the rank texture from the ranks bundle, a downloaded image is shown
 * directly, and with neither the icon is hidden and the name label re-anchored to the place label.
 */
using UnityEngine;

public class LeaderboardScoreView : MonoBehaviour
{
    public UILabel placeLabel;
    public UILabel nameLabel;
    public UILabel scoreLabel;

    //avatar
    public UILabel rankLevelLabel;
    public UITexture rankIcon;

    public void SetScore(LeaderboardScoresDownloader.Score score)
    {
        // Tint used only for the local player's row.
        Color loc = new Color(0.99607843f, 0.7411765f, 0.015686275f);
        if (score.isLocalUser)
        {
            nameLabel.text = Localization.Get("leaderboardLocalUser");
            nameLabel.color = loc;
            placeLabel.color = loc;
            scoreLabel.color = loc;
        }
        else
        {
            nameLabel.text = score.name;
            nameLabel.color = Color.white;
            placeLabel.color = Color.white;
            scoreLabel.color = Color.white;
        }

        scoreLabel.text = score.score;
        placeLabel.text = score.place + ".";

        if (score.rank >= 0)
        {
            // Ranks are looked up at rank - 1, so rank 1 reads the first entry of the ranks list.
            var path = UnityHelpers.MonoSingleton<PersistentAssets>.instance.ranks.ranks[score.rank-1].textureName;
            rankLevelLabel.text = score.rank.ToString();
            TextureLoader.ActiveInstance.LoadAndSetTexture(rankIcon, path, GameConsts.RANKS_BUNDLE_NAME, 50, 50, () =>
            {
                // After loading, the icon is pinned to a width of 50 starting at offset -5 (the
                // right anchor is -5 + 50 = 45), and its anchors are refreshed.
                rankIcon.leftAnchor.absolute = -5;
                rankIcon.rightAnchor.absolute = rankIcon.leftAnchor.absolute + 50;
                rankIcon.Invalidate(true);
            });
        }
        else if(score.image != null)
        {
            // Child objects of the icon are hidden when a photo replaces the rank texture.
            for (int i=0;i<rankIcon.transform.childCount;i++)
            {
                rankIcon.transform.GetChild(i).gameObject.SetActive(false);
            }

            rankIcon.mainTexture = score.image;
            // Free aspect lets MakePixelPerfect take the texture's native size; switching to
            // BasedOnWidth and then setting width 50 makes the height follow the image's ratio.
            rankIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            rankIcon.MakePixelPerfect();
            rankIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
            rankIcon.width = 50;
        }
        else
        {
            var pos = nameLabel.transform.position;

            rankIcon.gameObject.SetActive(false);
            
            // The name label's left edge is anchored to the place label, so it takes the hidden
            // icon's space.
            nameLabel.leftAnchor.target = placeLabel.transform;
            nameLabel.ResetAnchors();
        }
    }
}
