/*
 * Fills one leaderboard row from a Score: alternating background, highlight colors, place, score
 * text, weapon preview and rank icon. In time formatting, the score string is parsed as
 * milliseconds and shown through FormatTimeScore. Otherwise it is shown as given. popupScore
 * switches the color scheme.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class ShootingRangeLeaderboardScoreView : MonoBehaviour {

	public class Score 
	{
		public enum ScoreFormatting { points, time }

		/// <summary>
		/// Default for place and rank when no value is set.
		/// </summary>
		public const int unknown = -1;

		public bool isLocalUser = false;
		public int place = unknown;
		public string name = string.Empty;
		public string score = string.Empty;
		public string weapon = string.Empty;
		public string skin = string.Empty;
		public int rank = unknown;
	}

	public UILabel placeLabel, nameLabel, scoreLabel, rankLevelLabel;
	public UITexture rankIcon, weaponIcon;
	public UISprite background;
    public bool popupScore;

	public void SetScore(Score score, Score.ScoreFormatting formatting)
    {
        var color1 = new Color(0.12156863f, 0.22352941f, 0.36078432f); // #1f395c
        var color2 = new Color(0.0627451f, 0.12156863f, 0.20392157f); // #101f34
        var red = Color.white;
        var yellow = new Color(0.627451f, 0.7058824f, 0.7411765f); // #a0b4bd

        if(popupScore)
        {
            // In popups the local user's row uses the special yellow and other rows use white.
            red = (Color)PredefinedColor.GetColor(PredefinedColor.COLOR.SPECIAL_YELLOW);
        }

        if (popupScore)
        {
            yellow = Color.white;
        }

        // Even places get the lighter color, so place 3 gets color2 and place 4 gets color1.
        background.color = score.place % 2 == 0 ? color1 : color2; 

		if(score.isLocalUser)
		{
			nameLabel.text = Localization.Get("leaderboardLocalUser");
			nameLabel.color = red;
			placeLabel.color = red;
			scoreLabel.color = red;
		}
		else
		{
			nameLabel.text = score.name;
			nameLabel.color = yellow;
			placeLabel.color = yellow;
			scoreLabel.color = yellow;
		}

		placeLabel.text = $"{score.place}.";

		string textureName;

		if (formatting == Score.ScoreFormatting.time)
		{
			int val;

			// A score that is not a whole number is shown as raw text instead of a time.
			if (Int32.TryParse(score.score, out val))
			{
				scoreLabel.text = FormatTimeScore(val);
			}
			else
			{
				scoreLabel.text = score.score;
			}
		}
		else
		{
			scoreLabel.text = score.score;
		}

        var weapon = EquipmentManager.Instance.GetAllAvailableWeapons().FirstOrDefault(x => x.gearName == score.weapon);

        if (weapon != null)
        {
            var skinObj = weapon.GetSkinWithId(score.skin);

            textureName = skinObj != null ? skinObj.iconTextureName : weapon.availableSkins.First().iconTextureName;

            GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(
                weaponIcon.gameObject,
                weapon,
                0.8f,
                WeaponPreviewType.SHOOTING_RANGE_LEADERBOARDS,
                skinObj,
                13);
        }

		// Keeps the index inside the ranks list, so unknown (-1) becomes 0 and the label shows
		// "1".
		score.rank = Mathf.Clamp(score.rank, 0, UnityHelpers.MonoSingleton<PersistentAssets>.instance.ranks.ranks.Count - 1);

		textureName = UnityHelpers.MonoSingleton<PersistentAssets>.instance.ranks.ranks[score.rank].textureName;
		rankLevelLabel.text = (score.rank + 1).ToString();

		TextureLoader.ActiveInstance.LoadAndSetTexture(rankIcon, textureName, GameConsts.RANKS_BUNDLE_NAME, 50, 50, () =>
		{
			rankIcon.leftAnchor.absolute = -5;
			rankIcon.rightAnchor.absolute = rankIcon.leftAnchor.absolute + 50;
			rankIcon.Invalidate(true);
		});
	}

	/// <summary>
	/// 75430 ms gives 1 minute, 15 s and 430 ms, which formats as "1:15.43s"; 5070 ms gives
	/// "5.07s". Milliseconds are cut to hundredths by integer division. TimeSpan.Minutes is the
	/// 0–59 component, so whole hours are not part of the text.
	/// </summary>
	public static string FormatTimeScore(int miliseconds)
	{
		TimeSpan time = new TimeSpan(0, 0, 0, 0, miliseconds);

		string s = string.Empty;

		if (time.Minutes > 0)
		{
			s += $"{time.Minutes}:";
			s += $"{time.Seconds.ToString("D2")}.{Mathf.FloorToInt(time.Milliseconds / 10).ToString("D2")}";
		}
		else
		{
			s += $"{time.Seconds}.{Mathf.FloorToInt(time.Milliseconds / 10).ToString("D2")}";
		}

		s += $"s";

		return s;
	}
}
