using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Xunit;

namespace Tests
{
	// Rules of the game-server stand-in that the game relies on
	public class ServerTests : IDisposable
	{
		readonly PadsServer.Server server = new PadsServer.Server();
		readonly HttpClient http = new HttpClient();

		public ServerTests() { http.BaseAddress = new Uri(server.Start()); }
		public void Dispose() { server.Dispose(); http.Dispose(); }

		HttpResponseMessage Post(string path, string form)
		{
			return http.PostAsync(path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
		}

		static JsonElement Json(HttpResponseMessage res) { return JsonDocument.Parse(res.Content.ReadAsStringAsync().Result).RootElement; }
		JsonElement Get(string path) { return Json(http.GetAsync(path).Result); }
		int Status(string path) { return (int)http.GetAsync(path).Result.StatusCode; }

		string Login(string email)
		{
			return Json(Post("/accounts/login", "email=" + Uri.EscapeDataString(email) + "&password=pw")).GetProperty("id").GetString();
		}

		[Fact]
		public void TakenEmailIs422()
		{
			server.AddAccount("Ann", "ann@x.com", "pw");
			var res = Post("/accounts/register", "name=Bob&email=ANN%40x.com&password=pw2");
			Assert.Equal(422, (int)res.StatusCode);
			Assert.Equal(422, Json(res).GetProperty("error").GetProperty("statusCode").GetInt32());
		}

		[Fact]
		public void MeNeedsAValidToken()
		{
			server.AddAccount("Ann", "ann@x.com", "pw");
			Assert.Equal(401, Status("/accounts/me"));
			Assert.Equal(401, Status("/accounts/me?access_token=nope"));
			Assert.Equal("Ann", Get("/accounts/me?access_token=" + Login("ann@x.com")).GetProperty("name").GetString());
		}

		[Fact]
		public void UnverifiedEmailFailsLoginWithItsCode()
		{
			server.AddAccount("Ann", "ann@x.com", "pw");
			server.SetEmailVerified("ann@x.com", false);
			var res = Post("/accounts/login", "email=ann%40x.com&password=pw");
			Assert.Equal(401, (int)res.StatusCode);
			Assert.Equal("LOGIN_FAILED_EMAIL_NOT_VERIFIED", Json(res).GetProperty("error").GetProperty("code").GetString());
		}

		[Fact]
		public void FetchSinceATimestampReportsOnlyChangesWithDeletion()
		{
			var all = Get("/fetch?timestamp=0&difficult=3");
			Assert.Contains(all.GetProperty("kits").EnumerateArray(), k => k.GetProperty("id").GetInt32() == 2);
			long since = all.GetProperty("timestamp").GetInt64();
			Assert.Empty(Get($"/fetch?timestamp={since}&difficult=3").GetProperty("kits").EnumerateArray());

			server.DeleteKit(2);
			var changed = Get($"/fetch?timestamp={since}&difficult=3").GetProperty("kits").EnumerateArray().Single();
			Assert.Equal(2, changed.GetProperty("id").GetInt32());
			Assert.True(changed.GetProperty("isDeleted").GetBoolean());
		}

		[Fact]
		public void RankingHoldsEachPlayersBestScoreHighestFirst()
		{
			server.AddAccount("Ann", "ann@x.com", "pw");
			server.AddAccount("Bob", "bob@x.com", "pw");
			server.AddScore("ann@x.com", 1, 3, 500, 0.5f);
			server.AddScore("bob@x.com", 1, 3, 900, 0.9f);
			server.AddScore("ann@x.com", 1, 3, 700, 0.7f);
			server.AddScore("bob@x.com", 1, 2, 999, 1f);

			var ranking = Get("/kits/1/ranking?difficult=3&access_token=" + Login("ann@x.com"));
			Assert.Equal(new[] { 900, 700 }, ranking.GetProperty("highScores").EnumerateArray().Select(x => x.GetProperty("score").GetInt32()));
			Assert.Equal(2, ranking.GetProperty("userScore").GetProperty("ranking").GetInt32());
			Assert.Equal(2, ranking.GetProperty("countScores").GetInt32());
		}
	}
}
