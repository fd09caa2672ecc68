// Stand-in for the game's server (api.pads.example): a plain in-memory HTTP server on 127.0.0.1 (System.Net.HttpListener).
// Every answer is worked out from what was sent and stored, in the shapes the game's data classes read (JsonUtility: field names).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace PadsServer
{
	public class Server : IDisposable
	{
		class Account { public string id, name, email, password, imageUrl, facebookToken; public int coins; }
		class Score { public string id; public Account user; public int kitId, difficult, score; public float hits; public long at; }
		class Purchase { public string id; public Account user; public int kitId; public long at; }
		class StoredKit
		{
			public JsonObject data; public long changedAt;
			public bool Deleted { get { return (bool?)data["isDeleted"] == true; } }
		}
		class Raw { public byte[] bytes; public string type; }
		class Fail : Exception
		{
			public int status; public string name, code;
			public Fail(int status, string name, string code, string message) : base(message) { this.status = status; this.name = name; this.code = code; }
		}

		// Seasons are calendar months (UTC); season 1 is January 2024
		static readonly DateTime FirstSeason = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		readonly object gate = new object();
		readonly List<Account> accounts = new List<Account>();
		readonly HashSet<string> unverified = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
		readonly List<Score> scores = new List<Score>();
		readonly List<Purchase> purchases = new List<Purchase>();
		readonly SortedDictionary<int, StoredKit> kits = new SortedDictionary<int, StoredKit>();
		readonly Dictionary<string, string> signatures = new Dictionary<string, string>();
		readonly Dictionary<string, Raw> files = new Dictionary<string, Raw>();
		HttpListener listener;
		long lastStamp;
		int lastId;

		/// <summary>Requests are logged here when set.</summary>
		public TextWriter Log;

		/// <summary>Loads the sample kits shipped beside the server, then those of kitsFolder (same id replaces).</summary>
		public Server(string kitsFolder = null)
		{
			foreach (string folder in new[] { Path.Combine(AppContext.BaseDirectory, "Kits"), kitsFolder })
			{
				if (folder == null || !Directory.Exists(folder)) continue;
				foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(x => x))
					PutKit(File.ReadAllText(file));
			}
		}

		/// <summary>Starts listening on 127.0.0.1 (port 0 = a free one); returns the base url.</summary>
		public string Start(int port = 0)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			string url = "http://127.0.0.1:" + port;
			listener = new HttpListener();
			listener.Prefixes.Add(url + "/");
			listener.Start();
			Task.Run(Listen);
			return url;
		}

		public void Dispose()
		{
			if (listener != null && listener.IsListening) listener.Close();
		}

		#region Setup calls (tests)

		/// <summary>Makes an account as /accounts/register does; returns its id.</summary>
		public string AddAccount(string name, string email, string password)
		{
			lock (gate)
			{
				if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
					throw new Fail(422, "ValidationError", "MISSING_FIELDS", "name, email and password are required");
				if (FindAccount(email) != null)
					throw new Fail(422, "ValidationError", "EMAIL_EXISTS", "Email already exists");
				var account = new Account { id = NextId(), name = name, email = email, password = password };
				accounts.Add(account);
				return account.id;
			}
		}

		/// <summary>Accounts are verified unless a test says otherwise (before or after the account is made).</summary>
		public void SetEmailVerified(string email, bool verified)
		{
			lock (gate) { if (verified) unverified.Remove(email); else unverified.Add(email); }
		}

		/// <summary>Adds or changes a kit (KitData fields and tiles); the next /fetch reports it.</summary>
		public void PutKit(string json)
		{
			lock (gate)
			{
				var data = JsonNode.Parse(json, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
				kits[(int)data["id"]] = new StoredKit { data = data, changedAt = Stamp() };
			}
		}

		/// <summary>Deletes a kit; the next /fetch reports it with isDeleted true.</summary>
		public void DeleteKit(int kitId)
		{
			lock (gate)
			{
				var kit = Kit(kitId);
				kit.data["isDeleted"] = true;
				kit.changedAt = Stamp();
			}
		}

		/// <summary>A purchase for an account (its id or email), as POST /accounts/me/purchases makes.</summary>
		public void AddPurchase(string account, int kitId)
		{
			lock (gate) Buy(FindAccount(account) ?? throw new ArgumentException("no account " + account), kitId);
		}

		/// <summary>A score for an account (its id or email), as POST /accounts/me/scores/save makes.</summary>
		public void AddScore(string account, int kitId, int difficult, int score, float hits)
		{
			lock (gate) Save(FindAccount(account) ?? throw new ArgumentException("no account " + account), kitId, difficult, score, hits);
		}

		#endregion

		#region HTTP

		async Task Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			var req = context.Request;
			var res = context.Response;
			int status = 200;
			byte[] body;
			string type = "application/json";
			try
			{
				var input = new MemoryStream();
				req.InputStream.CopyTo(input);
				object answer;
				lock (gate) answer = Route(req.HttpMethod, req.Url.AbsolutePath, Parse(req.Url.Query.TrimStart('?')), input.ToArray(), req.ContentType,
					req.Url.GetLeftPart(UriPartial.Authority));
				if (answer is Raw raw) { body = raw.bytes; type = raw.type; }
				else if (answer == null) { body = new byte[0]; status = 204; }
				else body = JsonSerializer.SerializeToUtf8Bytes(answer);
			}
			catch (Exception e)
			{
				var fail = e as Fail ?? new Fail(500, "Error", "INTERNAL", e.Message);
				status = fail.status;
				body = JsonSerializer.SerializeToUtf8Bytes(new { error = new { statusCode = fail.status, fail.name, fail.code, message = fail.Message } });
			}
			Log?.WriteLine($"{req.HttpMethod} {req.Url.PathAndQuery} -> {status}");
			try
			{
				res.StatusCode = status;
				res.ContentType = type;
				res.ContentLength64 = body.Length;
				res.OutputStream.Write(body, 0, body.Length);
				res.Close();
			}
			catch (Exception) { }
		}

		object Route(string method, string path, Dictionary<string, string> q, byte[] body, string contentType, string baseUrl)
		{
			var f = method == "POST" ? Parse(Encoding.UTF8.GetString(body)) : new Dictionary<string, string>();
			string[] p = path.Trim('/').Split('/');

			if (path.StartsWith("/accounts/me"))
			{
				var me = Me(q);
				switch (method + " " + path)
				{
					case "GET /accounts/me": return User(me, true);
					case "PUT /accounts/me/edit":
						me.imageUrl = (string)JsonNode.Parse(body)?["imageUrl"];
						return User(me, true);
					case "GET /accounts/me/coins":
						me.coins = Int(q, "coins");
						return User(me, true);
					case "POST /accounts/me/scores/save":
						return Item(Save(me, Int(f, "kitId"), Int(f, "difficult"), Int(f, "score"), Float(f, "hits")));
					case "POST /accounts/me/purchases":
						var purchase = Buy(me, Int(f, "kitId"));
						return new { purchase.id, purchase.kitId };
					case "GET /accounts/me/purchases/list":
						long since = Long(q, "timestamp");
						return new
						{
							result = purchases.Where(x => x.user == me && x.at > since).Select(x => new { x.id, x.kitId }).ToList(),
							timestamp = Stamp()
						};
				}
			}

			switch (method + " " + path)
			{
				case "POST /accounts/register":
					return User(FindAccount(AddAccount(f.GetValueOrDefault("name"), f.GetValueOrDefault("email"), f.GetValueOrDefault("password"))), true);
				case "POST /accounts/login":
				{
					var account = FindAccount(f.GetValueOrDefault("email"));
					if (account == null || account.email == null || account.password != f.GetValueOrDefault("password"))
						throw new Fail(401, "Error", "LOGIN_FAILED", "login failed");
					if (unverified.Contains(account.email))
						throw new Fail(401, "Error", "LOGIN_FAILED_EMAIL_NOT_VERIFIED", "login failed as the email has not been verified");
					return new { id = NewToken(account), userId = account.id };
				}
				case "GET /auth/facebook-token/callback":
				{
					string fbToken = q.GetValueOrDefault("access_token");
					if (string.IsNullOrEmpty(fbToken))
						throw new Fail(401, "Error", "AUTHORIZATION_REQUIRED", "access_token is required");
					var account = accounts.FirstOrDefault(x => x.facebookToken == fbToken);
					if (account == null)
					{
						account = new Account { id = NextId(), facebookToken = fbToken };
						account.name = "Facebook user " + account.id;
						accounts.Add(account);
					}
					return new { id = NewToken(account), userId = account.id };
				}
				case "POST /accounts/reset":
					if (FindAccount(f.GetValueOrDefault("email")) == null)
						throw new Fail(404, "Error", "EMAIL_NOT_FOUND", "Email not found");
					return null;
				case "GET /storage-credential/user-profile":
				{
					var me = Me(q);
					string key = "profiles/" + me.id + "-" + NextId() + ".jpg";
					signatures[key] = RandomHex();
					return new { signedUrl = $"{baseUrl}/storage/{key}?signature={signatures[key]}", path = $"{baseUrl}/storage/{key}" };
				}
				case "GET /fetch":
				{
					long since = Long(q, "timestamp");
					var changed = kits.Values.Where(x => x.changedAt > since && !(since == 0 && x.Deleted)).Select(x =>
					{
						var fields = x.data.DeepClone().AsObject();
						fields.Remove("tiles");
						return fields;
					}).ToList();
					return new { kits = changed, timestamp = Stamp() };
				}
				case "GET /stats":
				{
					long since = Long(q, "timestamp");
					long now = Now();
					int season = SeasonAt(now);
					return new
					{
						timestamp = Stamp(),
						hasNewKits = kits.Values.Any(x => !x.Deleted && x.changedAt > since),
						currentSeason = new { number = season, endsIn = SeasonEnd(season) - now }
					};
				}
				case "GET /seasons/ranking":
					return SeasonRanking(Long(q, "skip"));
			}

			if (p[0] == "kits" && p.Length >= 3 && int.TryParse(p[1], out int kitId) && method == "GET")
			{
				var kit = Kit(kitId);
				if (p.Length == 3 && p[2] == "bundle") return new Raw { bytes = Bundle(kit), type = "application/zip" };
				if (p[2] == "ranking" && (p.Length == 3 || p.Length == 4 && p[3] == "friends"))
				{
					string token = q.GetValueOrDefault("access_token");
					return Ranking(kitId, Int(q, "difficult"), string.IsNullOrEmpty(token) ? null : Me(q), p.Length == 4);
				}
			}

			if (p[0] == "storage")
			{
				string key = path.Substring("/storage/".Length);
				if (method == "PUT")
				{
					if (!signatures.TryGetValue(key, out string signature) || signature != q.GetValueOrDefault("signature"))
						throw new Fail(403, "Error", "SIGNATURE_DOES_NOT_MATCH", "Bad signature");
					files[key] = new Raw { bytes = body, type = contentType ?? "application/octet-stream" };
					return new { };
				}
				if (method == "GET" && files.TryGetValue(key, out Raw file)) return file;
			}

			throw new Fail(404, "Error", "NOT_FOUND", $"Cannot {method} {path}");
		}

		#endregion

		#region Rules

		Account Me(Dictionary<string, string> q)
		{
			if (tokens.TryGetValue(q.GetValueOrDefault("access_token") ?? "", out Account me)) return me;
			throw new Fail(401, "Error", "AUTHORIZATION_REQUIRED", "Authorization Required");
		}

		Account FindAccount(string idOrEmail)
		{
			return accounts.FirstOrDefault(x => x.id == idOrEmail || idOrEmail != null && string.Equals(x.email, idOrEmail, StringComparison.OrdinalIgnoreCase));
		}

		StoredKit Kit(int id)
		{
			if (kits.TryGetValue(id, out StoredKit kit)) return kit;
			throw new Fail(404, "Error", "MODEL_NOT_FOUND", "Unknown kit " + id);
		}

		StoredKit LiveKit(int id)
		{
			var kit = Kit(id);
			if (kit.Deleted) throw new Fail(404, "Error", "MODEL_NOT_FOUND", "Deleted kit " + id);
			return kit;
		}

		Score Save(Account user, int kitId, int difficult, int score, float hits)
		{
			LiveKit(kitId);
			var item = new Score { id = NextId(), user = user, kitId = kitId, difficult = difficult, score = score, hits = hits, at = Now() };
			scores.Add(item);
			return item;
		}

		Purchase Buy(Account user, int kitId)
		{
			LiveKit(kitId);
			var purchase = purchases.FirstOrDefault(x => x.user == user && x.kitId == kitId);
			if (purchase == null) purchases.Add(purchase = new Purchase { id = NextId(), user = user, kitId = kitId, at = Stamp() });
			return purchase;
		}

		// A kit's ranking in the current season: each player's best score, highest first; friends = Facebook accounts
		object Ranking(int kitId, int difficult, Account me, bool friends)
		{
			long now = Now();
			int season = SeasonAt(now);
			var best = scores.Where(x => x.kitId == kitId && x.difficult == difficult && SeasonAt(x.at) == season && (!friends || x.user.facebookToken != null))
				.GroupBy(x => x.user).Select(g => g.OrderByDescending(x => x.score).ThenBy(x => x.at).First())
				.OrderByDescending(x => x.score).ThenBy(x => x.at).ToList();
			int mine = best.FindIndex(x => x.user == me);
			return new
			{
				seasonEndsAt = SeasonEnd(season) - now,
				highScores = best.Take(50).Select(Item).ToList(),
				userScore = mine < 0 ? null : new { score = Item(best[mine]), ranking = mine + 1 },
				countScores = best.Count
			};
		}

		// A season's ranking: each player's best scores (per kit and difficulty) in that season, summed
		object SeasonRanking(long skip)
		{
			int current = SeasonAt(Now());
			int number = current - (int)skip;
			if (number < 1 || skip < 0) throw new Fail(404, "Error", "MODEL_NOT_FOUND", "No season " + number);
			var rows = scores.Where(x => SeasonAt(x.at) == number).GroupBy(x => x.user).Select(g => new
			{
				id = number + "-" + g.Key.id,
				score = g.GroupBy(x => (x.kitId, x.difficult)).Sum(k => k.Max(x => x.score)),
				hits = g.Max(x => x.hits),
				user = User(g.Key, false)
			}).OrderByDescending(x => x.score).Take(50).ToList();
			return new
			{
				seasonCount = current,
				season = new { number, startDate = Iso(SeasonStart(number)), endDate = Iso(SeasonEnd(number)), seasonRankings = rows }
			};
		}

		object Item(Score s)
		{
			return new { s.id, s.score, s.hits, user = User(s.user, false) };
		}

		static object User(Account a, bool full)
		{
			return full ? new { a.id, a.name, a.email, a.imageUrl, a.coins } : new { a.id, a.name, a.imageUrl };
		}

		static int SeasonAt(long ms)
		{
			var date = DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
			return (date.Year - FirstSeason.Year) * 12 + date.Month - FirstSeason.Month + 1;
		}

		static long SeasonStart(int number) { return new DateTimeOffset(FirstSeason.AddMonths(number - 1)).ToUnixTimeMilliseconds(); }
		static long SeasonEnd(int number) { return SeasonStart(number + 1); }
		static string Iso(long ms) { return DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture); }

		// The stand-in's asset bundle: a zip named by its comment, with "json" (KitData fields and the level's tiles) and
		// blank "back"/"front" WAVs as long as the level (its last tile's time, TileData.CalculateTime's rule, plus 2 s)
		static byte[] Bundle(StoredKit kit)
		{
			if (kit.Deleted) throw new Fail(404, "Error", "MODEL_NOT_FOUND", "Deleted kit");
			float bpm = (float)kit.data["bpm"];
			var tiles = kit.data["tiles"]?.AsArray() ?? new JsonArray();
			double seconds = 2 + tiles.Select(t => 60 / bpm * ((int)t["beat"] - 1 + ((int?)t["position"] ?? 0) / 8.0)).DefaultIfEmpty(0).Max();
			byte[] wav = Wav(seconds);
			var output = new MemoryStream();
			using (var zip = new ZipArchive(output, ZipArchiveMode.Create, true))
			{
				zip.Comment = kit.data["id"] + ".kit"; // the bundle's name (Kit.AssetBundleName)
				foreach (var (name, bytes) in new[] { ("json", Encoding.UTF8.GetBytes(kit.data.ToJsonString())), ("back", wav), ("front", wav) })
					using (var stream = zip.CreateEntry(name).Open()) stream.Write(bytes, 0, bytes.Length);
			}
			return output.ToArray();
		}

		// 16-bit mono PCM silence
		static byte[] Wav(double seconds)
		{
			const int rate = 8000;
			int size = (int)(seconds * rate) * 2;
			var output = new MemoryStream();
			var w = new BinaryWriter(output);
			w.Write("RIFF"u8); w.Write(36 + size); w.Write("WAVE"u8);
			w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
			w.Write("data"u8); w.Write(size); w.Write(new byte[size]);
			return output.ToArray();
		}

		#endregion

		#region Helpers

		static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

		// A unique, increasing time (ms): whatever changes after a stamp gets a later one
		long Stamp() { return lastStamp = Math.Max(Now(), lastStamp + 1); }

		string NextId() { return (++lastId).ToString(); }

		string NewToken(Account account)
		{
			string token = RandomHex();
			tokens[token] = account;
			return token;
		}

		static string RandomHex() { return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(); }

		static Dictionary<string, string> Parse(string encoded)
		{
			var fields = new Dictionary<string, string>();
			foreach (string pair in encoded.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Split('=', 2);
				fields[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : "";
			}
			return fields;
		}

		static string Unescape(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

		static int Int(Dictionary<string, string> d, string key) { return (int)Number(d, key, false); }
		static long Long(Dictionary<string, string> d, string key) { return (long)Number(d, key, true); }
		static float Float(Dictionary<string, string> d, string key) { return (float)Number(d, key, false); }

		static double Number(Dictionary<string, string> d, string key, bool optional)
		{
			string s = d.GetValueOrDefault(key);
			if (string.IsNullOrEmpty(s) && optional) return 0;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)) return value;
			throw new Fail(422, "ValidationError", "INVALID_" + key.ToUpperInvariant(), $"'{key}' must be a number");
		}

		#endregion
	}
}
