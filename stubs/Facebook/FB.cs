// Stand-in for the Facebook SDK for Unity (Facebook.Unity): answers from an in-memory graph seeded by a JSON file; no network.
//
// The graph file's path comes from the environment variable FB_GRAPH_FILE, read when FB.Init is called (no variable
// or no file: the player {"id": "1000", "name": "Player"} with no friends and no requests). Every key is optional:
// { "me": {"id": "1000", "name": "Player"},
//   "cancelLogin": false,
//   "friends": [ {"id": "2001", "name": "Ann", "scores": [3200, 4100]} ],
//   "requests": [ {"id": "r1", "to": "1000", "from": {"id": "2001", "name": "Ann"}, "message": "Give you one heart", "data": "{\"sendheart\": 1}"} ] }
// "cancelLogin": true makes every login a cancel. "scores" (per-level best scores, index = level-1) is read only by
// ScoreServer. Callbacks run at the start of a later frame of the engine stand-in, as the SDK answers later.
// The SDK keeps its session across starts: who logged in is kept in fbsession.txt beside the saved data
// (PLAYERPREFS_FILE) until LogOut, and FB.Init starts logged in as them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook.Unity {
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult {
		string Error { get; }
		string RawResult { get; }
	}
	public interface IGraphResult : IResult {}
	public interface ILoginResult : IResult {}
	public interface IAppRequestResult : IResult {}

	internal class Result : IGraphResult, ILoginResult, IAppRequestResult {
		public string Error { get; }
		public string RawResult { get; }
		public Result(string error, string rawResult) { Error = error; RawResult = rawResult; }
		public static Result Fail(string error) => new Result(error, null);
		public static Result Ok(object value) => new Result(null, JsonSerializer.Serialize(value, Options));
		static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	}

	public enum HttpMethod { GET, DELETE }

	public class AccessToken {
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; }
		internal AccessToken(string userId) { UserId = userId; }
	}

	internal class Person {
		public string Id, Name;
		public List<int> Scores;
	}

	internal class Request {
		public string Id, To, Message, Data;
		public Person From;
	}

	/// <summary>The in-memory graph: the player, friends and app requests.</summary>
	internal static class Graph {
		internal static bool Loaded;
		internal static bool CancelLogin;
		internal static Person Me;
		internal static List<Person> Friends = new List<Person>();
		internal static List<Request> Requests = new List<Request>();
		static int lastId;

		internal static void Load() {
			Drop();
			Me = new Person { Id = "1000", Name = "Player" };
			string path = Environment.GetEnvironmentVariable("FB_GRAPH_FILE");
			if (!string.IsNullOrEmpty(path) && File.Exists(path)) {
				using var doc = JsonDocument.Parse(File.ReadAllText(path));
				JsonElement root = doc.RootElement, e;
				if (root.TryGetProperty("me", out e)) Me = ReadPerson(e);
				if (root.TryGetProperty("cancelLogin", out e)) CancelLogin = e.GetBoolean();
				if (root.TryGetProperty("friends", out e))
					foreach (JsonElement f in e.EnumerateArray()) Friends.Add(ReadPerson(f));
				if (root.TryGetProperty("requests", out e))
					foreach (JsonElement r in e.EnumerateArray())
						Requests.Add(new Request {
							Id = Str(r, "id"), To = Str(r, "to"), Message = Str(r, "message"), Data = Str(r, "data"),
							From = r.TryGetProperty("from", out JsonElement from) ? ReadPerson(from) : new Person()
						});
			}
			Loaded = true;
		}

		internal static void Drop() {
			Loaded = false;
			CancelLogin = false;
			Me = null;
			Friends.Clear();
			Requests.Clear();
			lastId = 0;
		}

		internal static string NewRequestId() {
			string id;
			do id = "req" + (++lastId); while (Requests.Any(r => r.Id == id));
			return id;
		}

		static Person ReadPerson(JsonElement e) {
			var p = new Person { Id = Str(e, "id"), Name = Str(e, "name") };
			if (e.TryGetProperty("scores", out JsonElement s))
				p.Scores = s.EnumerateArray().Select(x => x.GetInt32()).ToList();
			return p;
		}

		static string Str(JsonElement e, string name) =>
			e.TryGetProperty(name, out JsonElement v) && v.ValueKind != JsonValueKind.Null ? v.GetString() : null;
	}

	public static class FB {
		const string ProfileQuery = "/me?fields=id,name,friends.limit(100).fields(name,id)";

		public static bool IsInitialized { get; internal set; }
		public static bool IsLoggedIn { get; internal set; }

		static string SessionFile => Path.Combine(Path.GetDirectoryName(UnityEngine.PlayerPrefs.FilePath), "fbsession.txt");

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null) {
			Graph.Load();
			if (File.Exists(SessionFile)) {
				IsLoggedIn = true;
				AccessToken.CurrentAccessToken = new AccessToken(File.ReadAllText(SessionFile));
			}
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp() {}

		// Answers arrive on the main thread in a later frame, as the SDK's do.
		static void Reply<T>(FacebookDelegate<T> callback, T result) where T : IResult {
			if (callback != null) UnityStandIn.Engine.Later(() => callback(result));
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
			if (!IsInitialized) {
				Reply(callback, Result.Fail("FB is not initialized"));
				return;
			}
			if (Graph.CancelLogin) {
				Reply(callback, new Result(null, "{\"cancelled\":true}"));
				return;
			}
			IsLoggedIn = true;
			AccessToken.CurrentAccessToken = new AccessToken(Graph.Me.Id);
			File.WriteAllText(SessionFile, Graph.Me.Id);
			Reply(callback, Result.Ok(new Dictionary<string, object> { ["user_id"] = Graph.Me.Id }));
		}

		public static void LogOut() {
			IsLoggedIn = false;
			AccessToken.CurrentAccessToken = null;
			File.Delete(SessionFile);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null) {
			Result result = Answer(query ?? "", method);
			Reply(callback, result);
		}

		static Result Answer(string query, HttpMethod method) {
			if (!IsLoggedIn) return Result.Fail("not logged in");
			string[] parts = query.Split('/');
			if (method == HttpMethod.GET && query == ProfileQuery) {
				var friends = Graph.Friends.Take(100).Select(f => new { id = f.Id, name = f.Name });
				return Result.Ok(new { id = Graph.Me.Id, name = Graph.Me.Name, friends = new { data = friends } });
			}
			if (method == HttpMethod.GET && parts.Length == 3 && parts[0] == "" && parts[2] == "apprequests") {
				var data = Graph.Requests.Where(r => r.To == parts[1]).Select(r => new {
					id = r.Id, from = new { id = r.From.Id, name = r.From.Name }, message = r.Message, data = r.Data
				});
				return Result.Ok(new { data });
			}
			if (method == HttpMethod.DELETE && parts.Length == 2 && parts[0] == "") {
				if (Graph.Requests.RemoveAll(r => r.Id == parts[1]) == 0) return Result.Fail("request not found");
				return Result.Ok(new { success = true });
			}
			return Result.Fail("unsupported query: " + method + " " + query);
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null) {
			if (!IsLoggedIn) {
				Reply(callback, Result.Fail("not logged in"));
				return;
			}
			// With no recipients the SDK shows a friend picker; here every friend is picked.
			List<string> recipients = (to ?? Graph.Friends.Select(f => f.Id)).ToList();
			var ids = new List<string>();
			foreach (string id in recipients) {
				var request = new Request { Id = Graph.NewRequestId(), To = id, From = Graph.Me, Message = message, Data = data };
				Graph.Requests.Add(request);
				ids.Add(request.Id);
			}
			Reply(callback, Result.Ok(new { requests = ids, to = recipients }));
		}
	}

	/// <summary>Puts FB back to its state at process start (the kept session stays), so a process can boot the game twice.</summary>
	public static class FacebookStandIn {
		public static void Reset() {
			FB.IsInitialized = false;
			FB.IsLoggedIn = false;
			AccessToken.CurrentAccessToken = null;
			Graph.Drop();
		}
	}
}
