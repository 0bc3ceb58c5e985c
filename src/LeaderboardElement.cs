/*
 * Displays one leaderboard row: upper-cased name, rank number with an English ordinal suffix, a
 * locale-formatted score, and a profile picture shown as either a texture or a sprite.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardElement : MonoBehaviour {

	[SerializeField] private RawImage profilePic;
	[SerializeField] private Text username;
	[SerializeField] private Text scoreText;
	[SerializeField] private Text rankText;
	[SerializeField] private Text numberText;
	[SerializeField] private Image profilePicSprite;

	private bool isSpriteActive = false;

	/// <summary>
	/// One-way switch: once the sprite image is shown, the texture image stays hidden for this
	/// element.
	/// </summary>
	private void ChangeToSprite() {
		profilePic.gameObject.SetActive(false);
		profilePicSprite.gameObject.SetActive(true);

		isSpriteActive = true;
	}

	public void SetName(string name) {
		username.text = name.ToUpper();
	}

	public void SetRank(int rank) {
		int onesPlace = rank % 10;
		string rankSuffix = "TH";

		// The mod 100 checks keep the teens on TH, so 21 gives ST, 11 and 112 give TH, and 102
		// gives ND.
		if(onesPlace == 1 && rank%100 != 11)
			rankSuffix = "ST";
		else if(onesPlace == 2 && rank%100 != 12)
			rankSuffix = "ND";
		else if(onesPlace == 3 && rank%100 != 13)
			rankSuffix = "RD";

		rankText.text = rankSuffix;
		numberText.text = rank.ToString();
	}

	public void SetProfilePic(Texture tex) {
		if(tex != null) {
			profilePic.texture = tex;
		}
	}

	public void SetProfilePic(Sprite sprite) {
		if(!isSpriteActive) {
			ChangeToSprite();
		}

		if(sprite != null && profilePicSprite != null) {
			profilePicSprite.sprite = sprite;
		}
	}

	public void SetScore(int score) {
		// N0 adds group separators with no decimals, e.g. 1234567 shows as 1,234,567 under an
		// English culture.
		scoreText.text = score.ToString("N0", CultureInfo.CurrentCulture);
	}
}
