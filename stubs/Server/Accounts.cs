// The back end stand-in: accounts, sessions and purchases of the app's web back end, and the
// newsletter service's contact list. Kept in memory. Errors are answered as the app reads them:
// 422 {"error":{"email"|"password"|"general"|"device":[{"rule","code"}]}} with the codes the app
// knows (100 missing, 101 bad email, 102 unknown, 103 taken, 104 short password, 105 not matching,
// 106 wrong/refused, 108 too many devices).
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

/// <summary>
/// Account requests first check their fields, then read or change the shared users, sessions, reset
/// codes and contacts only while holding the one lock, gate, and answer through StubServer.Json.
/// Register and Login end in SignedIn, which maps a new random token to the user in sessions. Later
/// requests find their user through Session by the "token" header, and get 401 when no session has
/// that token. Users and newsletter members are keyed by e-mail, ignoring case. Owned books are
/// stored only as app store ids, which Purchases looks up in the Catalogue again on each call.
/// </summary>
class Accounts
{
	const int MaxDevices = 3;
	const int MinPasswordLength = 3;	// as the app's OnlineServiceAPI.MIN_PASSWORD_LENGTH

	class User
	{
		public string Email;
		public string Password;
		public readonly HashSet<string> Devices = new HashSet<string>();
		public readonly List<string> Products = new List<string>();
		public readonly List<string> Collections = new List<string>();
	}

	readonly Catalogue shop;
	readonly object gate = new object();
	readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
	readonly Dictionary<string, User> sessions = new Dictionary<string, User>();
	readonly Dictionary<string, User> resetCodes = new Dictionary<string, User>();
	readonly Dictionary<string, Dictionary<string, JsonObject>> contacts = new Dictionary<string, Dictionary<string, JsonObject>>();

	public Accounts(Catalogue shop)
	{
		this.shop = shop;
	}

	static readonly Regex EmailFormat = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

	static string Text(JsonNode node)
	{
		return node is JsonValue ? node.ToString() : string.Empty;
	}

	/// <summary>422 with each failed (field, rule, code).</summary>
	static IResult Refuse(params (string field, string rule, int code)[] failures)
	{
		var fields = new JsonObject();
		foreach (var f in failures)
		{
			if (fields[f.field] == null) fields[f.field] = new JsonArray();
			fields[f.field].AsArray().Add(new JsonObject { ["rule"] = f.rule, ["code"] = f.code });
		}
		return StubServer.Json(new JsonObject { ["error"] = fields }, 422);
	}

	static IResult Unauthorized()
	{
		return StubServer.Json(StubServer.Error("Unauthorized"), 401);
	}

	static (string, string, int)? CheckEmail(string email)
	{
		if (email.Length == 0) return ("email", "required", 100);
		if (!EmailFormat.IsMatch(email)) return ("email", "email", 101);
		return null;
	}

	static List<(string, string, int)> CheckNewPassword(string password, string confirmation)
	{
		var failures = new List<(string, string, int)>();
		if (password.Length == 0) failures.Add(("password", "required", 100));
		else if (password.Length < MinPasswordLength) failures.Add(("password", "min", 104));
		else if (password != confirmation) failures.Add(("password", "confirmed", 105));
		return failures;
	}

	/// <summary>A new session for the user: the token goes in the "token" response header.</summary>
	IResult SignedIn(HttpContext ctx, User user)
	{
		string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
		sessions[token] = user;
		ctx.Response.Headers["token"] = token;
		// New accounts get no subscription and no trial.
		return StubServer.Json(new JsonObject
		{
			["devices"] = user.Devices.Count,
			["max_devices"] = MaxDevices,
			["subscriptionExpiration"] = null,
			["trialExpiration"] = null
		});
	}

	public IResult Register(HttpContext ctx, JsonObject body)
	{
		if (body == null) return Refuse(("general", "json", 100));
		string email = Text(body["email"]).Trim();
		string password = Text(body["password"]);
		string uuid = Text(body["device"]?["uuid"]);
		lock (gate)
		{
			var failures = new List<(string, string, int)>();
			var emailFailure = CheckEmail(email);
			if (emailFailure != null) failures.Add(emailFailure.Value);
			else if (users.ContainsKey(email)) failures.Add(("email", "unique", 103));
			failures.AddRange(CheckNewPassword(password, Text(body["password_confirmation"])));
			if (failures.Count > 0) return Refuse(failures.ToArray());

			var user = new User { Email = email, Password = password };
			if (uuid.Length > 0) user.Devices.Add(uuid);
			users[email] = user;
			return SignedIn(ctx, user);
		}
	}

	public IResult Login(HttpContext ctx, JsonObject body)
	{
		if (body == null) return Refuse(("general", "json", 100));
		string email = Text(body["email"]).Trim();
		string password = Text(body["password"]);
		string uuid = Text(body["device"]?["uuid"]);
		lock (gate)
		{
			var emailFailure = CheckEmail(email);
			if (emailFailure != null) return Refuse(emailFailure.Value);
			if (!users.TryGetValue(email, out User user)) return Refuse(("email", "exists", 102));
			if (password.Length == 0) return Refuse(("password", "required", 100));
			if (password != user.Password) return Refuse(("password", "password", 106));
			if (uuid.Length > 0 && !user.Devices.Contains(uuid))
			{
				if (user.Devices.Count >= MaxDevices) return Refuse(("device", "max_devices", 108));
				user.Devices.Add(uuid);
			}
			return SignedIn(ctx, user);
		}
	}

	User Session(HttpRequest req)
	{
		string token = req.Headers["token"].ToString();
		lock (gate)
		{
			return token.Length > 0 && sessions.TryGetValue(token, out User user) ? user : null;
		}
	}

	public IResult Logout(HttpRequest req)
	{
		string token = req.Headers["token"].ToString();
		lock (gate)
		{
			if (token.Length == 0 || !sessions.Remove(token)) return Unauthorized();
		}
		return StubServer.Json(new JsonObject { ["status"] = "logged out" });
	}

	/// <summary>Makes a reset code; printed here, as it stands for the e-mail the user would get.</summary>
	public IResult ForgotPassword(JsonObject body)
	{
		string email = Text(body?["email"]).Trim();
		var emailFailure = CheckEmail(email);
		if (emailFailure != null) return Refuse(emailFailure.Value);
		string code;
		lock (gate)
		{
			if (!users.TryGetValue(email, out User user)) return Refuse(("email", "exists", 102));
			foreach (var old in resetCodes.Where(p => p.Value == user).Select(p => p.Key).ToList()) resetCodes.Remove(old);
			do { code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(); } while (resetCodes.ContainsKey(code));
			resetCodes[code] = user;
		}
		Console.WriteLine("[server] password reset code for " + email + ": " + code);
		return StubServer.Json(new JsonObject { ["status"] = "reset code sent" });
	}

	public IResult ResetPassword(JsonObject body)
	{
		if (body == null) return Refuse(("general", "json", 100));
		string code = Text(body["code"]).Trim();
		string password = Text(body["password"]);
		lock (gate)
		{
			var failures = new List<(string, string, int)>();
			if (code.Length == 0) failures.Add(("general", "required", 100));
			else if (!resetCodes.ContainsKey(code)) failures.Add(("general", "code", 106));
			failures.AddRange(CheckNewPassword(password, Text(body["password_confirmation"])));
			if (failures.Count > 0) return Refuse(failures.ToArray());

			User user = resetCodes[code];
			resetCodes.Remove(code);
			user.Password = password;
			return StubServer.Json(new JsonObject { ["email"] = user.Email });
		}
	}

	public IResult Purchases(HttpRequest req)
	{
		User user = Session(req);
		if (user == null) return Unauthorized();
		string origin = StubServer.Origin(req);
		var books = new JsonArray();
		var collections = new JsonArray();
		lock (gate)
		{
			foreach (string id in user.Products) books.Add(new JsonObject { ["product"] = shop.Output(shop.Find(shop.Products, id), origin) });
			foreach (string id in user.Collections) collections.Add(new JsonObject { ["product"] = shop.Output(shop.Find(shop.Collections, id), origin) });
		}
		return StubServer.Json(new JsonObject { ["books"] = books, ["collections"] = collections });
	}

	void Own(User user, JsonObject book)
	{
		var list = Catalogue.IsCollection(book) ? user.Collections : user.Products;
		string id = (string)book["app_store_id"];
		if (!list.Contains(id)) list.Add(id);
	}

	/// <summary>Registers for the user only the ids that are free (or free for registered users);
	/// the rest are refused and listed as such.</summary>
	public IResult Redeem(HttpRequest req, JsonObject body)
	{
		User user = Session(req);
		if (user == null) return Unauthorized();
		if (body == null) return Refuse(("general", "json", 100));
		var registered = new JsonObject { ["products"] = new JsonArray(), ["collections"] = new JsonArray(), ["refused"] = new JsonArray() };
		lock (gate)
		{
			foreach (var (key, list) in new[] { ("products", shop.Products), ("collections", shop.Collections) })
			{
				if (!(body[key] is JsonArray ids)) continue;
				foreach (var node in ids)
				{
					string id = Text(node);
					JsonObject book = shop.Find(list, id);
					if (book != null && Catalogue.IsFreeForRegistered(book))
					{
						Own(user, book);
						registered[key].AsArray().Add((string)book["app_store_id"]);
					}
					else registered["refused"].AsArray().Add(id);
				}
			}
		}
		return StubServer.Json(registered);
	}

	/// <summary>Store purchases cannot be registered: no receipt can be checked with a store here.</summary>
	public IResult Make(HttpRequest req, Dictionary<string, string> form)
	{
		if (Session(req) == null) return Unauthorized();
		return Refuse(("general", "receipt", 106));
	}

	public IResult Free(HttpRequest req, Dictionary<string, string> form)
	{
		User user = Session(req);
		if (user == null) return Unauthorized();
		form.TryGetValue("item", out string id);
		if (string.IsNullOrEmpty(id)) return Refuse(("general", "required", 100));
		JsonObject book = shop.FindAny(id);
		if (book == null) return Refuse(("general", "exists", 102));
		if (!Catalogue.IsFreeForRegistered(book)) return Refuse(("general", "free", 106));
		lock (gate)
		{
			Own(user, book);
		}
		return StubServer.Json(new JsonObject { ["item"] = (string)book["app_store_id"] });
	}

	/// <summary>The newsletter service: stores the contact in the list.</summary>
	public IResult AddContact(string list, Dictionary<string, string> form)
	{
		form.TryGetValue("api_key", out string apiKey);
		form.TryGetValue("email_address", out string email);
		form.TryGetValue("subscribed", out string subscribed);
		if (string.IsNullOrEmpty(apiKey)) return OctopusError(403, "API_KEY_INVALID", "Your API key is invalid.");
		email = (email ?? string.Empty).Trim();
		if (!EmailFormat.IsMatch(email)) return OctopusError(400, "INVALID_PARAMETERS", "Parameters are missing or invalid.");
		lock (gate)
		{
			if (!contacts.TryGetValue(list, out var members)) contacts[list] = members = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
			if (members.ContainsKey(email)) return OctopusError(409, "MEMBER_EXISTS_WITH_EMAIL_ADDRESS", "A contact already exists with this email address.");
			var contact = new JsonObject
			{
				["id"] = Guid.NewGuid().ToString(),
				["email_address"] = email,
				["first_name"] = string.Empty,
				["last_name"] = string.Empty,
				["subscribed"] = subscribed == "1" || string.Equals(subscribed, "true", StringComparison.OrdinalIgnoreCase),
				["created_at"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'")
			};
			members[email] = contact;
			return StubServer.Json(contact.DeepClone());
		}
	}

	static IResult OctopusError(int status, string code, string message)
	{
		return StubServer.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, status);
	}
}
