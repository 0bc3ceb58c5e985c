/*
 * Loads the global leaderboard through the BuddyHelper singleton and fills the main-menu view's
 * global rows with each entry's name, score and rank badge. LoadBuddy first initializes
 * BuddyHelper if needed, fetches scores and then calls OnLoadComplete, which reads BuddyHelper's
 * shared scoreCache. Start, the error button, main-menu and score-update messenger events, and the
 * social-login coroutine all lead into the same refresh. GetRankIndex and GetClass turn a score
 * into a tier index and letter, which the menu controller also uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GlobalLeaderboardUIHelper : EMonoBehaviour {

	private MainMenuUIView view;

	/// <summary>
	/// Indexed by GetRankIndex, so element 0 is the badge for the top tier and element 6 for the
	/// lowest; rankTextures is sized to match in Awake.
	/// </summary>
	[SerializeField] private Sprite[] rankBadges; // Serialize this
	private Texture[] rankTextures;

	private void Awake() {
		view = FindObjectOfType<MainMenuUIView>();

		// Without a view the component disables itself, because every load path below dereferences
		// view.
		if(view == null) {
			enabled = false;
		}

		rankTextures = new Texture[rankBadges.Length];
	}

	private void Start() {
		LoadBuddy(delegate {
			OnLoadComplete();
		});
	}

	private void OnEnable() {
		Bingo.Messenger.AddListener<GameEventTags>(GameEventTags.MAINMENU, OnMainMenu);
		Bingo.Messenger.AddListener<GameEventTags>(GameEventTags.ONUPDATESCOREGLOBAL, OnUpdateScore);

		if(view != null) {
			// The error button retries the whole LoadBuddy path, including initialization if it
			// never completed.
			view.leaderboardGlobalErrorButton.onClick.AddListener (delegate {
				LoadBuddy(delegate {
					OnLoadComplete();
				});
			});
		}
	}

	private void OnDisable() {
		if(view != null) {
			view.leaderboardGlobalErrorButton.onClick.RemoveAllListeners ();
		}
	}

	private Texture2D GetTextureFromSprite(Sprite sprite){
		if(sprite.rect.width != sprite.texture.width){
			Texture2D newText = new Texture2D((int)sprite.rect.width,(int)sprite.rect.height);
			Color[] newColors = sprite.texture.GetPixels((int)sprite.textureRect.x, 
				(int)sprite.textureRect.y, 
				(int)sprite.textureRect.width, 
				(int)sprite.textureRect.height );
			newText.SetPixels(newColors);
			newText.Apply();
			return newText;
		} else {
			return sprite.texture;
		}
	}

	private void LoadBuddy(Action onComplete = null) {
		// On first use the scores are fetched only after CheckSuccess accepts the initialization
		// response, so on failure onComplete never runs and the error state is shown instead.
		if(!MonoSingleton<BuddyHelper>.Instance.hasInitialized) {

			BuddyHelper.Initialize((www) => {
				CheckSuccess(www, () => {
					BuddyHelper.GetScores(50, 0, delegate (List<object> x) {
						if(onComplete != null) {
							onComplete();
						}
					});
				});
			});
			view.SetLoaderState(MainMenuUIView.LeaderboardType.Global, true);
		} else {
			view.SetLoaderState(MainMenuUIView.LeaderboardType.Global, true);
			BuddyHelper.GetScores(50, 0, delegate (List<object> x) {
				if(onComplete != null) {
					onComplete();
				}
			});
		}
	}

	private void CheckSuccess(WWW www, Action onSuccess = null) {
		// A null response or an empty error string counts as success.
		if(www != null && !string.IsNullOrEmpty(www.error)) {
			view.ShowLeaderboardError (MainMenuUIView.LeaderboardType.Global);
			www.Dispose();
			Debug.Log("WWW Disposed");
		} else {
			if(onSuccess != null) {
				onSuccess();
			}
		}
	}

	/// <summary>
	/// Event-driven refreshes fetch view.leaderboardGlobalCount entries, while LoadBuddy always
	/// requests 50.
	/// </summary>
	private void OnUpdateScore(params object[] args) {
		BuddyHelper.GetScores(view.leaderboardGlobalCount, 0, delegate(List<object> x) {
			OnLoadComplete();
		});
	}

	private void OnLoadComplete() {
		// Rows are written only when the cache holds entries, so with an empty cache the loader
		// stays visible.
		if(MonoSingleton<BuddyHelper>.Instance.hasInitialized && MonoSingleton<BuddyHelper>.Instance.scoreCache.Count > 0) {
			view.SetLoaderState(MainMenuUIView.LeaderboardType.Global, false);

			for ( int i=0; i<MonoSingleton<BuddyHelper>.Instance.scoreCache.Count; i++ ) {
				Dictionary<string, object> item = MonoSingleton<BuddyHelper>.Instance.scoreCache [i] as Dictionary<string, object>;
				Dictionary<string, object> userItem = item ["user"] as Dictionary<string, object>;
				string username          = userItem ["name"].ToString();
				// The boxed value must be unboxed as long before narrowing, because casting a
				// boxed long straight to int throws InvalidCastException.
				int    score             = (int)(long)userItem ["score"];

				int classIndex = GetRankIndex (score);
				Sprite badge = null;
				// rankTextures.Length equals rankBadges.Length, so a tier with no matching badge
				// leaves badge null rather than indexing past the array.
				if (classIndex >= 0 && classIndex < rankTextures.Length) {
					badge = rankBadges [GetRankIndex (score)];	
				}


				LeaderboardElement element = view.SetLeaderboardElement(MainMenuUIView.LeaderboardType.Global, i, username, score, badge);
				if (element != null) {
					element.gameObject.SetActive (true);
				}
			}
		}
	}

	/// <summary>
	/// Turns a GetRankIndex result into its tier letter; any index outside 0 to 6 gives an empty
	/// string.
	/// </summary>
	public string GetClass(int index) {
		if(index == 0) {
			return "S";
		} if(index == 1) {
			return "A";
		} if(index == 2) {
			return "B";
		} if(index == 3) {
			return "C";
		} if(index == 4) {
			return "D";
		} if(index == 5) {
			return "E";
		} if(index == 6) {
			return "F";
		} else {
			return string.Empty;
		}
	}

	/// <summary>
	/// The long score is compared against float thresholds, for example 75,000,000 fails the first
	/// two tests and lands in [50,000,000, 100,000,000), giving 2 (B).
	/// </summary>
	public int GetRankIndex (long score) {
		if (score >= 500000000f) {
			return 0; // S
		} else if (500000000f > score && score >= 100000000f) {
			return 1; // A
		} else if (100000000f > score && score >= 50000000f) {
			return 2; // B
		} else if (50000000f > score && score >= 1000000f) {
			return 3; // C
		} else if (1000000f > score && score >= 500000f) {
			return 4; // D
		} else if (500000f > score && score >= 100000f) {
			return 5; // E
		} else if (score < 100000f) {
			return 6; // F
		}

		return -1;

	}

	/// <summary>
	/// Waits a frame at a time until BuddyHelper reports initialized, logs in only if needed, waits
	/// for the login, then refreshes the rows.
	/// </summary>
	private IEnumerator UpdateBuddyWithSocialCoroutine (string userId, string accessToken) {
		LoadBuddy(null);
		while (!MonoSingleton<BuddyHelper>.Instance.hasInitialized) {
			yield return null;
		}

		if (!MonoSingleton<BuddyHelper>.Instance.isLoggedIn) {
			BuddyHelper.LoginSocial (userId, accessToken);	
		}

		while (!MonoSingleton<BuddyHelper>.Instance.isLoggedIn) {
			yield return null;
		}

		BuddyHelper.GetScores(view.leaderboardGlobalCount, 0, delegate(List<object> x) {
			OnLoadComplete();
		});

	}

	public void UpdateBuddyWithSocial(string userId, string accessToken) {
		StartCoroutine (UpdateBuddyWithSocialCoroutine (userId, accessToken));
	}

	private void OnMainMenu(params object[] args) {
		BuddyHelper.GetScores(view.leaderboardGlobalCount, 0, delegate(List<object> x) {
			OnLoadComplete();
		});
	}

}
