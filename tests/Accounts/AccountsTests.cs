/*
 * Runs the account flows end to end against the server: each test builds the app with App(),
 * drives LoginManager, the register screen and the API coroutines, and advances frames with
 * Engine.RunUntil until a callback answers or an alert shows. Run and Call turn the callback-style
 * coroutines into plain calls that fail the test when they time out or report an APIError. Each
 * test gets its own email address, so the accounts it adds on Server do not meet those of other
 * tests. Title is how tests both wait for an alert and check that none appeared.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>Accounts: register, picture, email and Facebook login, logout, the server calls, preferences.</summary>
	public class AccountsTests : ScreenTest
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test registers and logs in with an
		/// address of 32 hex digits that no other test uses.
		/// </summary>
		readonly string email = Guid.NewGuid().ToString("N") + "@pads.test";

		public AccountsTests()
		{
			App();
			// Starts inactive so the register test can wait for it to become active as its success
			// signal.
			Alerts.preparedAlerts = new[] { new GameObject("registration-success") };
			Alerts.preparedAlerts[0].SetActive(false);
		}

		static string Tr(string key) { return LanguageManager.GetTranslatedText(key); }
		/// <summary>
		/// Null while no alert is open, so "Title != null" is a wait condition and
		/// Assert.Null(Title) checks that nothing was shown.
		/// </summary>
		string Title { get { return Alerts.alert.activeSelf ? Alerts.titleLabel.text : null; } }

		static void Run(IEnumerator routine)
		{
			bool done = false;
			// Then sets done only after the driver has finished the yielded routine, so done marks
			// the end of the whole routine, not just its first step.
			LoginManager.Instance.StartCoroutine(Then(routine, () => done = true));
			// A routine that never ends fails here after the limit of 10 instead of hanging the
			// test.
			Assert.True(Engine.RunUntil(() => done, 10));
		}

		static IEnumerator Then(IEnumerator routine, Action end) { yield return routine; end(); }

		static R Call<R>(Func<Action<R>, Action<APIError>, IEnumerator> call)
		{
			// If neither callback fires, the default comes back: for example Call<bool> gives
			// false, which the forgot-password assertion would reject.
			R result = default(R);
			APIError error = null;
			Run(call(r => result = r, e => error = e));
			Assert.Null(error);
			return result;
		}

		bool LoginWithEmail(string password = "secret", bool retry = true)
		{
			// The nullable flag tells "not answered yet" apart from false; the wait also stops on
			// an alert, and then the method returns false while the login is still pending.
			bool? ok = null;
			LoginManager.Instance.RequestEmailLogin(email, password, r => ok = r, retry);
			// The wait's result is not asserted, so tests that expect a failure alert can go on to
			// inspect Title.
			Engine.RunUntil(() => ok != null || Alerts.alert.activeSelf, 10);
			return ok == true;
		}

		RegisterController RegisterScreen(string picturePath)
		{
			var screen = Scene<RegisterController>();
			screen.nameInput.text = "Ana";
			screen.emailInput.text = email;
			screen.passwordInput.text = "secret";
			// The gallery is given the picture before SelectPicture asks for it; a null path
			// offers none, and the wait below then allows only 0.1.
			NativeGallery.PutPicture(picturePath);
			screen.SelectPicture();
			Engine.RunUntil(() => screen.picture.sprite != null, picturePath == null ? 0.1f : 5);
			return screen;
		}

		string PictureFile(int width, int height)
		{
			var texture = new Texture2D(width, height);
			texture.SetPixels(Enumerable.Repeat(Color.red, width * height).ToArray());
			string path = Path.Combine(DataPath, "gallery.jpg");
			// A solid red JPEG at the default quality of 75, written under the test's data folder.
			File.WriteAllBytes(path, texture.EncodeToJPG());
			return path;
		}

		[Fact]
		public void Register_MakesTheAccountUploadsThePictureAndShowsSuccess()
		{
			var screen = RegisterScreen(PictureFile(64, 48));
			screen.Register();
			// The button is locked as soon as Register is called, before any frame runs.
			Assert.False(screen.registerButton.interactable);
			Assert.True(Engine.RunUntil(() => Alerts.preparedAlerts[0].activeSelf, 10));

			APIBase.saveAppToken(Call<EmailLoginResult>((r, e) => API.LoginWithEmail(email, "secret", r, e)).id);
			var user = Call<UserData>((r, e) => API.GetUserData(r, e));
			Assert.Equal("Ana", user.name);
			var request = UnityWebRequestTexture.GetTexture(user.imageUrl);
			Run(Wait(request.SendWebRequest()));
			// The 64x48 upload comes back 100 wide, the same square size the next test checks on
			// the 300x200 picture.
			Assert.Equal(100, DownloadHandlerTexture.GetContent(request).width);
		}

		static IEnumerator Wait(AsyncOperation op) { yield return op; }

		[Fact]
		public void SelectPicture_ShowsASquare100Sprite()
		{
			var screen = RegisterScreen(PictureFile(300, 200));
			Assert.True(screen.picture.enabled);
			Assert.False(screen.picturePlaceholder.enabled);
			Assert.Equal(100, screen.picture.sprite.texture.width);
			Assert.Equal(100, screen.picture.sprite.texture.height);
		}

		[Fact]
		public void EmailLogin_KeepsTokenAndState()
		{
			string id = Server.AddAccount("Me", email, "secret");
			int logins = 0;
			LoginManager.Instance.onLogin += () => logins++;
			// Set to a nonzero value so the check below shows that the login reset it to 0.
			KitsDataContainer.Instance.Data.Timestamp = 77;

			Assert.True(LoginWithEmail());
			Assert.Equal(LoginManager.State.ConnectedWithEmail, LoginManager.Instance.LoginState);
			Assert.Equal(id, LoginManager.Instance.UserId);
			Assert.False(string.IsNullOrEmpty(APIBase.getAppToken()));
			Assert.Equal(0, KitsDataContainer.Instance.Data.Timestamp);
			Assert.Equal(1, logins);
		}

		[Fact]
		public void FacebookLogin_ConnectsThenLogsOut()
		{
			bool? ok = null;
			LoginManager.Instance.RequestFacebookLogin(r => ok = r);
			Assert.True(Engine.RunUntil(() => ok != null, 10));
			Assert.True(ok);
			Assert.Equal(LoginManager.State.ConnectedWithFacebook, LoginManager.Instance.LoginState);
			Assert.False(string.IsNullOrEmpty(APIBase.getAppToken()));

			LoginManager.Instance.Logout();
			Assert.Equal(LoginManager.State.LoggedOut, LoginManager.Instance.LoginState);
			Assert.Null(APIBase.getAppToken());
		}

		[Fact]
		public void FacebookLogin_Cancelled_OffersRetry()
		{
			// Makes the next Facebook login report a cancel, which should bring up the login alert
			// with its retry.
			FB.CancelNextLogin = true;
			bool? ok = null;
			LoginManager.Instance.RequestFacebookLogin(r => ok = r);
			Assert.True(Engine.RunUntil(() => Title != null, 5));
			Assert.Equal(Tr("app_settings_alert_login_title"), Title);
			Assert.Equal(LoginManager.State.LoggedOut, LoginManager.Instance.LoginState);

			Alerts.ButtonClick(true);
			Assert.True(Engine.RunUntil(() => LoginManager.Instance.IsLoggedInWithFacebook, 10));
			Assert.True(ok); // the caller hears of the retry's login
		}

		[Fact]
		public void Logout_ClearsTokenStateAndKits()
		{
			Server.AddAccount("Me", email, "secret");
			Assert.True(LoginWithEmail());
			// Added after the login, so its absence at the end shows that the logout cleared the
			// kits.
			KitsDataContainer.Instance.Data.Kits.Add(new Kit { Id = 1 });
			bool loggedOut = false;
			LoginManager.Instance.onLogout += () => loggedOut = true;

			// Title is read without advancing frames, so the confirm alert must open
			// synchronously; after the click the checks likewise expect the logout to be done at
			// once.
			LoginManager.Instance.AskForLogout();
			Assert.Equal(Tr("app_settings_alert_logout_title"), Title);
			Alerts.ButtonClick(true);

			Assert.True(loggedOut);
			Assert.Equal(LoginManager.State.LoggedOut, LoginManager.Instance.LoginState);
			Assert.Null(APIBase.getAppToken());
			Assert.Null(LoginManager.Instance.UserId);
			Assert.Empty(KitsDataContainer.Instance.Data.Kits);
		}

		[Fact]
		public void ServerCalls_ReachTheServerAndAreParsed()
		{
			string id = Server.AddAccount("Me", email, "secret");
			Assert.True(LoginWithEmail());

			Assert.Equal(email, Call<UserData>((r, e) => API.GetUserData(r, e)).email);
			Assert.Equal(40, Call<UserData>((r, e) => API.PatchUserCoins(40, r, e)).coins);
			Assert.True(Call<bool>((r, e) => API.PostForgotPassword(email, r, e)));
			Assert.Equal(2, Call<PurchaseData>((r, e) => API.PostPurchase(2, r, e)).kitId);
			Assert.Contains(Call<PurchaseListData>((r, e) => API.GetPurchasesList("0", r, e)).result, x => x.kitId == 2);

			Run(API.SendScore(1, 900, 0.5f, 3));
			// Queried with the same first and last arguments as the score just sent.
			var ranking = Call<RankingData>((r, e) => API.GetGlobalRanking(1, 3, r, e));
			Assert.Equal(900, ranking.userScore.score.score);
			Assert.Equal(id, ranking.userScore.score.user.id);
			Assert.Contains(ranking.highScores, x => x.user.id == id);

			var stats = Call<StatsData>((r, e) => API.GetStats(0, r, e));
			Assert.True(stats.currentSeason.endsIn > 0);
			var season = Call<SeasonRankingData>((r, e) => API.GetSeasonRanking(0, r, e));
			Assert.Equal(stats.currentSeason.number, season.season.number);
			// The season's window has to contain the current UTC time.
			Assert.True(season.season.StartDate < DateTime.UtcNow && DateTime.UtcNow < season.season.EndDate);
			Assert.Contains(Call<GetKitsData>((r, e) => API.GetKitsList(0, 3, r, e)).kits, x => x.Id == 1 && x.Name == "Warm Up");
		}

		[Fact]
		public void Preferences_AreKeptAcrossRuns_UntilDeleteAll()
		{
			UserPreferences.SetInt("coins", 5);
			UserPreferences.SetString("name", "Ana");
			// Quitting and resetting on the same DataPath acts as a second run; a new
			// UserPreferences component has to read back what the first run saved.
			Engine.Quit();
			Engine.Reset(DataPath);
			new GameObject("Prefs", typeof(UserPreferences));
			Assert.Equal(5, UserPreferences.GetInt("coins"));
			Assert.Equal("Ana", UserPreferences.GetString("name"));

			UserPreferences.DeleteAll();
			Engine.Reset(DataPath);
			new GameObject("Prefs", typeof(UserPreferences));
			Assert.False(UserPreferences.ContainsInt("coins"));
		}

		[Fact]
		public void Register_TakenEmail_ShowsUserExists_ThenUnlocks()
		{
			// The address is already taken, so registering has to fail; a null picture path keeps
			// the screen's wait short.
			Server.AddAccount("Other", email, "x");
			var screen = RegisterScreen(null);
			screen.Register();
			Assert.True(Engine.RunUntil(() => Title != null, 10));
			Assert.Equal(Tr("app_register_user_exists"), Title);
			// The email field stays locked while the alert is open, and only the No answer below
			// unlocks it and the button.
			Assert.False(screen.emailInput.interactable);
			Alerts.ButtonClick(false);
			Assert.True(screen.emailInput.interactable && screen.registerButton.interactable);
		}

		[Fact]
		public void EmailLogin_WrongPassword_RetriesOnYes_AnswersFalseOnNo()
		{
			Server.AddAccount("Me", email, "secret");
			// With retry off, a wrong password answers false and shows no alert.
			Assert.False(LoginWithEmail("wrong", retry: false));
			Assert.Null(Title);

			bool? ok = null;
			LoginManager.Instance.RequestEmailLogin(email, "wrong", r => ok = r);
			Assert.True(Engine.RunUntil(() => Title != null, 10));
			Assert.Equal(Tr("app_settings_alert_login_title"), Title);
			// Yes closes the alert at once and retries with the same wrong password, so the alert
			// comes back, and No then ends the request with false.
			Alerts.ButtonClick(true);
			Assert.Null(Title);
			Assert.True(Engine.RunUntil(() => Title != null, 10));
			Alerts.ButtonClick(false);
			Assert.False(ok);
			Assert.False(LoginManager.Instance.IsLoggedIn);
		}

		[Fact]
		public void EmailLogin_Unverified_ShowsItsAlert()
		{
			Server.AddAccount("Me", email, "secret");
			Server.SetEmailVerified(email, false);
			Assert.False(LoginWithEmail());
			Assert.Equal(Tr("app_login_email_not_verified"), Title);
			Assert.False(LoginManager.Instance.IsLoggedIn);
		}

		[Fact]
		public void SendScore_KeepsOrder_AndResendsAfterNetworkFailure()
		{
			string id = Server.AddAccount("Me", email, "secret");
			Assert.True(LoginWithEmail());
			string server = Environment.GetEnvironmentVariable("PADS_SERVER");
			try
			{
				// Points the API at a local port where the send is expected to fail; finally puts
				// the old value back, and a null value removes the variable.
				Environment.SetEnvironmentVariable("PADS_SERVER", "http://127.0.0.1:9");
				Run(API.SendScore(1, 300, 0.1f, 2));
			}
			finally { Environment.SetEnvironmentVariable("PADS_SERVER", server); }
			// The failed score has not reached the server yet.
			Assert.Null(Call<RankingData>((r, e) => API.GetGlobalRanking(1, 2, r, e)).userScore);

			Run(API.SendScore(2, 400, 0.2f, 2));
			var first = Call<RankingData>((r, e) => API.GetGlobalRanking(1, 2, r, e)).userScore.score;
			var second = Call<RankingData>((r, e) => API.GetGlobalRanking(2, 2, r, e)).userScore.score;
			Assert.Equal(300, first.score);
			// The ids are compared as numbers, since string order would put "9" after "10"; a
			// lower id shows the resent 300 was stored before the 400.
			Assert.True(int.Parse(first.id) < int.Parse(second.id));
		}
	}
}
