// The back end stand-in: stands in for the app's web back end (shop API, accounts, purchases, book
// downloads) and the newsletter service. One minimal API answers every host the app names; the paths
// are what matter. Sample data comes from data/ (copied to the output as ServerData/); users, tokens
// and purchases are kept in memory.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.WebUtilities;

public static class StubServer
{
	static readonly object gate = new object();
	static string runningUrl;

	/// <summary>Starts the stand-in in this process on 127.0.0.1 (0 = a free port); returns the base URL.</summary>
	public static string Start(int port = 0)
	{
		lock (gate)
		{
			if (runningUrl != null) return runningUrl;
			WebApplication app = Build(new string[0], port);
			app.StartAsync().GetAwaiter().GetResult();
			runningUrl = app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
				.Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
			return runningUrl;
		}
	}

	/// <summary>Command line: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080</summary>
	public static void Main(string[] args)
	{
		Build(args, -1).Run();
	}

	static WebApplication Build(string[] args, int port)
	{
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
		if (port >= 0)
		{
			builder.WebHost.UseUrls("http://127.0.0.1:" + port);
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
		}
		else
		{
			if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
			builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
		}
		var app = builder.Build();
		var shop = new Catalogue(Path.Combine(AppContext.BaseDirectory, "ServerData"));
		var accounts = new Accounts(shop);
		Map(app, shop, accounts);
		return app;
	}

	static void Map(WebApplication app, Catalogue shop, Accounts accounts)
	{
		// Shop catalogue
		app.MapGet("/api/meta/menu", () => Json(shop.Menu));
		app.MapGet("/api/featured", (HttpRequest req) => Json(shop.Featured(Origin(req))));
		app.MapGet("/api/products", (HttpRequest req) => Json(shop.Page(req, shop.Products)));
		app.MapGet("/api/products/{id:int}", (HttpRequest req, int id) => One(shop.Output(shop.Products.FirstOrDefault(b => (int)b["id"] == id), Origin(req))));
		app.MapGet("/api/products/appstore/{appStoreID}", (HttpRequest req, string appStoreID) => One(shop.Output(shop.Find(shop.Products, appStoreID), Origin(req))));
		app.MapGet("/api/collections", (HttpRequest req) => Json(shop.Page(req, shop.Collections)));
		app.MapGet("/api/collections/{id:int}", (HttpRequest req, int id) => One(shop.Output(shop.Collections.FirstOrDefault(b => (int)b["id"] == id), Origin(req))));
		app.MapGet("/api/collections/appstore/{appStoreID}", (HttpRequest req, string appStoreID) => One(shop.Output(shop.Find(shop.Collections, appStoreID), Origin(req))));

		// Files: images, and a book folder zipped on request (/books/<id>/<id>.zip, any folder before the name)
		app.MapGet("/images/{**path}", (string path) =>
		{
			string file = shop.DataFile("images", path);
			return file == null ? Json(Error("not found"), 404) : Results.File(File.ReadAllBytes(file), path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "application/octet-stream");
		});
		app.MapGet("/books/{**path}", (string path) =>
		{
			byte[] zip = shop.BookZip(Path.GetFileName(path ?? string.Empty));
			return zip == null ? Json(Error("not found"), 404) : Results.File(zip, "application/zip");
		});

		// Accounts
		app.MapPost("/api/user/register", Handler(async ctx => accounts.Register(ctx, await ReadJson(ctx.Request))));
		app.MapPost("/api/user/login", Handler(async ctx => accounts.Login(ctx, await ReadJson(ctx.Request))));
		app.MapDelete("/api/user/logout", (HttpRequest req) => accounts.Logout(req));
		app.MapPost("/api/user/forgot-password", Handler(async ctx => accounts.ForgotPassword(await ReadJson(ctx.Request))));
		app.MapPost("/api/user/reset-password", Handler(async ctx => accounts.ResetPassword(await ReadJson(ctx.Request))));

		// Purchases of the user whose session token is in the "token" header
		app.MapGet("/api/purchases", (HttpRequest req) => accounts.Purchases(req));
		app.MapPost("/api/purchases/redeem", Handler(async ctx => accounts.Redeem(ctx.Request, await ReadJson(ctx.Request))));
		app.MapPost("/api/purchases/make", Handler(async ctx => accounts.Make(ctx.Request, await ReadForm(ctx.Request))));
		app.MapPost("/api/purchases/free", Handler(async ctx => accounts.Free(ctx.Request, await ReadForm(ctx.Request))));

		// Newsletter service
		app.MapPost("/api/1.1/lists/{list}/contacts", async (HttpContext ctx, string list) => accounts.AddContact(list, await ReadForm(ctx.Request)));
	}

	/// <summary>Keeps a handler that only takes the HttpContext from being taken for a RequestDelegate
	/// (which would drop the IResult it returns).</summary>
	static Delegate Handler(Func<HttpContext, Task<IResult>> handler)
	{
		return handler;
	}

	internal static string Origin(HttpRequest req)
	{
		return req.Scheme + "://" + req.Host.Value;
	}

	internal static readonly JsonSerializerOptions Output = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	internal static readonly JsonDocumentOptions Input = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

	internal static IResult Json(JsonNode node, int status = 200)
	{
		return Results.Text(node == null ? "null" : node.ToJsonString(Output), "application/json; charset=utf-8", Encoding.UTF8, status);
	}

	static IResult One(JsonNode book)
	{
		return book == null ? Json(Error("not found"), 404) : Json(book);
	}

	internal static JsonObject Error(string message)
	{
		return new JsonObject { ["error"] = message };
	}

	static async Task<JsonObject> ReadJson(HttpRequest req)
	{
		string text = await new StreamReader(req.Body).ReadToEndAsync();
		try { return JsonNode.Parse(text, null, Input) as JsonObject; }
		catch (JsonException) { return null; }
	}

	/// <summary>The fields of a form post (urlencoded or multipart, with or without its content type).</summary>
	static async Task<Dictionary<string, string>> ReadForm(HttpRequest req)
	{
		var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		if (req.HasFormContentType)
		{
			foreach (var pair in await req.ReadFormAsync()) fields[pair.Key] = pair.Value.ToString();
		}
		else
		{
			string text = await new StreamReader(req.Body).ReadToEndAsync();
			foreach (var pair in QueryHelpers.ParseQuery(text)) fields[pair.Key] = pair.Value.ToString();
		}
		return fields;
	}

	internal static string PageUrl(HttpRequest req, int page)
	{
		var query = new QueryBuilder();
		query.Add("page", page.ToString());
		foreach (var pair in req.Query)
		{
			if (!pair.Key.Equals("page", StringComparison.OrdinalIgnoreCase)) query.Add(pair.Key, pair.Value.ToString());
		}
		return Origin(req) + req.Path + query.ToQueryString();
	}
}
