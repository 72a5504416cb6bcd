// The back end stand-in: the shop catalogue of the app's web back end. Loads the sample data in
// data/, filters and pages product and collection listings as the app queries them, answers the
// menu and featured banner, and zips a book folder on request.
using System.IO.Compression;
using System.Text.Json.Nodes;

/// <summary>
/// The constructor reads catalogue.json, menu.json and featured.json once from the data folder, and
/// this class's own methods only read what it loaded. Page chains query filters over a listing,
/// each one narrowing the last, and matches query values ignoring case and surrounding spaces. It
/// then builds the list once and cuts out the requested page. Output and Featured work on deep
/// copies, so turning /images/ paths into URLs never changes the loaded data.
/// </summary>
class Catalogue
{
	const int DefaultPerPage = 15;

	readonly string folder;
	public readonly List<JsonObject> Products;
	public readonly List<JsonObject> Collections;
	public readonly JsonNode Menu;
	readonly List<JsonObject> featured;
	readonly List<string> popular;

	public Catalogue(string dataFolder)
	{
		folder = dataFolder;
		var data = Load("catalogue.json").AsObject();
		Products = data["products"].AsArray().Select(n => n.AsObject()).ToList();
		Collections = data["collections"].AsArray().Select(n => n.AsObject()).ToList();
		popular = data["popular"].AsArray().Select(n => (string)n).ToList();
		Menu = Load("menu.json");
		featured = Load("featured.json").AsArray().Select(n => n.AsObject()).OrderBy(n => (int)n["display_order"]).ToList();
	}

	JsonNode Load(string file)
	{
		return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, file)), null, StubServer.Input);
	}

	/// <summary>A file under data/&lt;sub&gt;/, or null when missing or outside that folder.</summary>
	public string DataFile(string sub, string relative)
	{
		string root = Path.GetFullPath(Path.Combine(folder, sub)) + Path.DirectorySeparatorChar;
		string file = Path.GetFullPath(Path.Combine(root, relative ?? string.Empty));
		return file.StartsWith(root) && File.Exists(file) ? file : null;
	}

	public JsonObject Find(List<JsonObject> list, string appStoreID)
	{
		return list.FirstOrDefault(b => string.Equals((string)b["app_store_id"], appStoreID, StringComparison.OrdinalIgnoreCase));
	}

	public JsonObject FindAny(string appStoreID)
	{
		return Find(Products, appStoreID) ?? Find(Collections, appStoreID);
	}

	public static bool IsFree(JsonObject book)
	{
		return (bool)book["free"];
	}

	public static bool IsFreeForRegistered(JsonObject book)
	{
		return IsFree(book) || (bool)book["free_for_registered"];
	}

	public static bool IsCollection(JsonObject book)
	{
		return ((string)book["app_store_id"]).Contains("_collection_");
	}

	/// <summary>The Book object as sent: the stand-in's own marks dropped, a collection's product ids as
	/// product summaries, /images/ paths as URLs on the server's origin.</summary>
	public JsonObject Output(JsonObject book, string origin)
	{
		if (book == null) return null;
		var copy = book.DeepClone().AsObject();
		copy.Remove("free");
		if (copy["products"] is JsonArray ids)
		{
			var summaries = new JsonArray();
			foreach (var id in ids)
			{
				var product = Products.FirstOrDefault(p => (int)p["id"] == (int)id);
				if (product == null) continue;
				summaries.Add(new JsonObject
				{
					["id"] = (int)product["id"],
					["title"] = (string)product["title"],
					["type"] = (string)product["type"],
					["app_store_id"] = (string)product["app_store_id"],
					["image_thumbnail"] = (string)product["image_thumbnail"]
				});
			}
			copy["products"] = summaries;
		}
		Absolute(copy, origin);
		return copy;
	}

	static void Absolute(JsonNode node, string origin)
	{
		if (node is JsonObject obj)
		{
			foreach (var key in obj.Select(p => p.Key).ToList())
			{
				if (obj[key] is JsonValue v && v.TryGetValue(out string s) && s.StartsWith("/images/")) obj[key] = origin + s;
				else Absolute(obj[key], origin);
			}
		}
		else if (node is JsonArray arr)
		{
			for (int i = 0; i < arr.Count; i++)
			{
				if (arr[i] is JsonValue v && v.TryGetValue(out string s) && s.StartsWith("/images/")) arr[i] = origin + s;
				else Absolute(arr[i], origin);
			}
		}
	}

	public JsonArray Featured(string origin)
	{
		var list = new JsonArray();
		foreach (var item in featured)
		{
			var copy = item.DeepClone();
			Absolute(copy, origin);
			list.Add(copy);
		}
		return list;
	}

	/// <summary>The page envelope of a listing filtered by the query: type, age, theme, character,
	/// language, category ("popular" = the popular list, in its order), search (title/author), free.</summary>
	public JsonObject Page(HttpRequest req, List<JsonObject> source)
	{
		var q = req.Query;
		IEnumerable<JsonObject> books = source;

		string type = Norm(q["type"]).Replace('+', ' ');
		if (type.Length > 0) books = books.Where(b => Norm((string)b["type"]) == type);

		string age = Norm(((string)q["age"] ?? string.Empty).Replace(' ', '+'));
		if (age.Length > 0) books = books.Where(b => Norm((string)b["age_range"]) == age);

		books = AnyOf(books, q["theme"], "themes");
		books = AnyOf(books, q["character"], "characters");
		books = AnyOf(books, q["language"], "language");

		var categories = List(q["category"]);
		if (categories.Remove("popular"))
		{
			books = books.Where(b => popular.Contains((string)b["app_store_id"])).OrderBy(b => popular.IndexOf((string)b["app_store_id"]));
		}
		if (categories.Count > 0) books = AnyOf(books, q["category"], "categories", categories);

		var words = Norm(q["search"]).Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length > 0)
		{
			books = books.Where(b => words.All(w => Norm((string)b["title"]).Contains(w) || Norm((string)b["author"]).Contains(w)));
		}

		string free = Norm(q["free"]);
		// Free for everyone or for registered users: the app marks every book of this listing freeForRegistered.
		if (free == "true" || free == "1") books = books.Where(IsFreeForRegistered);

		var all = books.ToList();
		int perPage = Int(q["items"], 0);
		if (perPage <= 0) perPage = DefaultPerPage;
		int lastPage = Math.Max(1, (all.Count + perPage - 1) / perPage);
		int page = Math.Max(1, Int(q["page"], 1));
		var slice = all.Skip((page - 1) * perPage).Take(perPage).ToList();
		string origin = StubServer.Origin(req);
		var data = new JsonArray();
		foreach (var book in slice) data.Add(Output(book, origin));

		return new JsonObject
		{
			["total"] = all.Count,
			["per_page"] = perPage,
			["current_page"] = page,
			["last_page"] = lastPage,
			["next_page_url"] = page < lastPage ? StubServer.PageUrl(req, page + 1) : null,
			["prev_page_url"] = page > 1 ? StubServer.PageUrl(req, page - 1) : null,
			["from"] = slice.Count > 0 ? (page - 1) * perPage + 1 : (int?)null,
			["to"] = slice.Count > 0 ? (page - 1) * perPage + slice.Count : (int?)null,
			["data"] = data
		};
	}

	static IEnumerable<JsonObject> AnyOf(IEnumerable<JsonObject> books, string query, string field, List<string> wanted = null)
	{
		wanted = wanted ?? List(query);
		if (wanted.Count == 0) return books;
		return books.Where(b => Values(b[field]).Any(wanted.Contains));
	}

	static IEnumerable<string> Values(JsonNode node)
	{
		if (node is JsonArray arr) return arr.Select(n => Norm((string)n));
		return node == null ? Enumerable.Empty<string>() : new[] { Norm((string)node) };
	}

	static List<string> List(string query)
	{
		return Norm(query).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
	}

	static string Norm(string text)
	{
		return (text ?? string.Empty).Trim().ToLowerInvariant();
	}

	static int Int(string text, int fallback)
	{
		return int.TryParse(text, out int value) ? value : fallback;
	}

	/// <summary>data/books/&lt;id&gt;/ zipped with its files at the root (the app unzips into
	/// products/&lt;id&gt;/content/), or null when there is no such book folder.</summary>
	public byte[] BookZip(string zipName)
	{
		if (!zipName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) return null;
		string id = zipName.Substring(0, zipName.Length - 4);
		string bookFolder = Path.Combine(folder, "books", id);
		if (id.Length == 0 || id.Contains("..") || !Directory.Exists(bookFolder)) return null;
		using var stream = new MemoryStream();
		using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
		{
			foreach (string file in Directory.GetFiles(bookFolder).OrderBy(f => f, StringComparer.Ordinal))
			{
				zip.CreateEntryFromFile(file, Path.GetFileName(file));
			}
		}
		return stream.ToArray();
	}
}
