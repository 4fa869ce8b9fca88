// Stand-in for the travel company's mobile backend: the in-memory state (clients, accounts, bookings, tokens, links,
// notes, devices and the outbox), loaded from the seed file, and the JSON shapes the app reads (shared/ref/endpoints.md §11).
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MelvaDex.Server;

public class Client
{
	public long ClientId { get; set; }
	public long PaxId { get; set; }
	public string Title { get; set; }
	public string FirstName { get; set; }
	public string Surname { get; set; }
	public List<string> Emails { get; set; } = new();
	public long CompanyId { get; set; }
	public bool Developer { get; set; }
}

public class Account
{
	public long LoginId { get; set; }
	public long ClientId { get; set; }
	public string Username { get; set; }
	public string Password { get; set; }
	public bool Verified { get; set; }
	public bool HideCancelledBookings { get; set; }
	public bool SuppressSharedData { get; set; }
	public bool PricelessItineraries { get; set; }
	public long MaxLinkedAccounts { get; set; }
	public string VerificationCode { get; set; }
	public string ResetCode { get; set; }
	/// <summary>The hand-added bookings: replaced by booking/sync, added to by an authenticated add.</summary>
	public HashSet<long> Added { get; set; } = new();
}

public class Token
{
	public string Access { get; init; }
	public string Refresh { get; init; }
	public long LoginId { get; init; }
	public DateTimeOffset Expires { get; init; }
	public bool Revoked { get; set; }
}

public record Link(long Linker, long Linkee, DateTimeOffset At);
public record Note(string Content, DateTimeOffset LastSaved);
public record Device(long LoginId, string Os, string AppVersion, string DeviceType);

public class Store
{
	public const int TokenLifetimeSeconds = 3600;
	static readonly string[] ServerOnlyKeys = { "passengers", "weather", "itinerary", "cancelled", "localCurrencies" };

	readonly JsonObject m_seed;

	public List<Client> Clients { get; }
	public List<Account> Accounts { get; }
	public List<JsonObject> Bookings { get; }
	public List<Token> Tokens { get; } = new();
	public List<Link> Links { get; } = new();
	public Dictionary<(long LoginId, long BookingId), Note> Notes { get; } = new();
	public Dictionary<string, Device> Devices { get; } = new();
	/// <summary>Every email the real service would send, one line each (also printed).</summary>
	public List<string> Outbox { get; } = new();

	public Store(string path)
	{
		this.m_seed = JsonNode.Parse(File.ReadAllText(path), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
		var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
		this.Clients = this.m_seed["clients"].Deserialize<List<Client>>(options);
		this.Accounts = this.m_seed["accounts"].Deserialize<List<Account>>(options);
		this.Bookings = this.m_seed["bookings"].AsArray().Select(b => b.AsObject()).ToList();
	}

	#region Lookups

	public static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

	public static long Id(JsonObject booking) => (long)booking["id"];

	public JsonObject Booking(string id) => this.Bookings.FirstOrDefault(b => Id(b).ToString() == id?.Trim());

	public Client Client(long clientId) => clientId == 0 ? null : this.Clients.FirstOrDefault(c => c.ClientId == clientId);

	public Account Account(long loginId) => this.Accounts.FirstOrDefault(a => a.LoginId == loginId);

	public Account AccountOfClient(long clientId) => clientId == 0 ? null : this.Accounts.FirstOrDefault(a => a.ClientId == clientId);

	public Account AccountByUsername(string username) => this.Accounts.FirstOrDefault(a => Same(a.Username, username));

	/// <summary>The booking with this reference and the passenger on it with these names (case-insensitive, trimmed).</summary>
	public (JsonObject Booking, JsonObject Passenger) FindPassenger(string shortRef, string firstName, string surname)
	{
		foreach (var booking in this.Bookings.Where(b => Same((string)b["shortRef"], shortRef)))
		{
			var passenger = booking["passengers"].AsArray().Select(p => p.AsObject())
				.FirstOrDefault(p => Same((string)p["firstName"], firstName) && Same((string)p["surname"], surname));
			if (passenger != null)
			{
				return (booking, passenger);
			}
		}

		return (null, null);
	}

	public Client ClientOf(JsonObject passenger) => this.Client((long?)passenger?["clientId"] ?? 0);

	public Account AccountOf(string shortRef, string firstName, string surname) =>
		this.ClientOf(this.FindPassenger(shortRef, firstName, surname).Passenger) is { } client ? this.AccountOfClient(client.ClientId) : null;

	public static bool IsOwner(Account account, JsonObject booking) =>
		account != null && booking["passengers"].AsArray().Any(p => (long?)p["clientId"] == account.ClientId);

	public Account Owner(JsonObject booking) => this.Accounts.FirstOrDefault(a => IsOwner(a, booking));

	public static bool Cancelled(JsonObject booking) => (bool?)booking["cancelled"] ?? false;

	public static DateTime Departure(JsonObject booking) => DateTime.Parse((string)booking["departureDate"]);

	public static DateTimeOffset Generated(JsonObject booking) => DateTimeOffset.Parse((string)booking["itinerary"]["GeneratedDate"]);

	/// <summary>A JSON union of "one object or an array of them" as a sequence.</summary>
	public static IEnumerable<JsonObject> Many(JsonNode node) =>
		node is JsonArray array ? array.Select(n => n.AsObject()) : node is JsonObject obj ? new[] { obj } : Enumerable.Empty<JsonObject>();

	/// <summary>Every JSON object inside a node, depth first (products, rooms, segments...).</summary>
	public static IEnumerable<JsonObject> Objects(JsonNode node)
	{
		if (node is JsonObject obj)
		{
			yield return obj;
		}

		var children = node switch { JsonObject o => o.Select(p => p.Value), JsonArray a => a.AsEnumerable(), _ => Enumerable.Empty<JsonNode>() };
		foreach (var child in children.SelectMany(Objects))
		{
			yield return child;
		}
	}

	/// <summary>Offers kept per website location, priced in GBP in the seed.</summary>
	public JsonArray Offers(long locationId) =>
		this.m_seed["excursions"]?.AsArray().FirstOrDefault(e => (long)e["locationId"] == locationId)?["offers"]?.AsArray();

	/// <summary>The rate per pound of a currency; 1 for GBP or none, null when unknown.</summary>
	public double? Rate(string currency) =>
		string.IsNullOrWhiteSpace(currency) || Same(currency, "GBP") ? 1
		: (double?)this.m_seed["rates"].AsArray().FirstOrDefault(r => Same((string)r["currencyCode"], currency))?["rate"];

	public JsonNode Flights => this.m_seed["flights"]?.DeepClone() ?? new JsonArray();

	#endregion

	#region Accounts and tokens

	public Account Login(string username, string password)
	{
		var parts = username.Split('|');
		var account = parts.Length == 3 ? this.AccountOf(parts[0], parts[1], parts[2]) : this.AccountByUsername(username);
		return account != null && account.Password == password ? account : null;
	}

	public Token Issue(Account account)
	{
		var token = new Token
		{
			Access = NewSecret(), Refresh = NewSecret(), LoginId = account.LoginId,
			Expires = DateTimeOffset.UtcNow.AddSeconds(TokenLifetimeSeconds)
		};
		this.Tokens.Add(token);
		return token;
	}

	/// <summary>The live token named by an Authorization header ("Bearer xyz"), or null.</summary>
	public Token Check(string authorization)
	{
		var value = authorization?.Split(' ', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
		var token = this.Tokens.FirstOrDefault(t => t.Access == value);
		return token == null || token.Revoked || token.Expires < DateTimeOffset.UtcNow || this.Account(token.LoginId) == null ? null : token;
	}

	public JsonObject UserToken(Account account, Token token, long code = 0, string message = null) => new()
	{
		["login_id"] = account.LoginId,
		["access_token"] = token.Access,
		["access_token_expires_at"] = token.Expires.ToString("o"),
		["expires_in"] = (long)(token.Expires - DateTimeOffset.UtcNow).TotalSeconds,
		["is_verified"] = account.Verified,
		["is_corporate"] = false,
		["is_client"] = this.Client(account.ClientId) != null,
		["refresh_token"] = token.Refresh,
		["token_type"] = "Bearer",
		["status"] = Status(code, message)
	};

	public static JsonObject Status(long code, string message) => new() { ["code"] = code, ["message"] = message, ["data"] = null };

	public static string NewCode() => RandomNumberGenerator.GetInt32(100000, 1000000).ToString();

	static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

	/// <summary>"alex.morgan@example.com" becomes "a***@example.com".</summary>
	public static string Obscure(string email) => email.IndexOf('@') is var at and > 0 ? email[0] + "***" + email[at..] : "***";

	/// <summary>Stands in for the email the real service sends: one line on the console, kept in the outbox.</summary>
	public void Mail(string to, string text)
	{
		var line = $"outbox: to={to} {text}";
		this.Outbox.Add(line);
		Console.WriteLine(line);
	}

	public void DeleteAccount(Account account)
	{
		this.Accounts.Remove(account);
		this.Tokens.ForEach(t => t.Revoked |= t.LoginId == account.LoginId);
		this.Links.RemoveAll(l => l.Linker == account.LoginId || l.Linkee == account.LoginId);
		foreach (var key in this.Notes.Keys.Where(k => k.LoginId == account.LoginId).ToList())
		{
			this.Notes.Remove(key);
		}

		foreach (var key in this.Devices.Where(d => d.Value.LoginId == account.LoginId).Select(d => d.Key).ToList())
		{
			this.Devices.Remove(key);
		}
	}

	#endregion

	#region Booking shapes

	/// <summary>Whether the caller sees this booking as its own account booking or as a linkee's.</summary>
	public (bool IsAccount, bool IsLinkee) Flags(JsonObject booking, Account caller)
	{
		var isAccount = IsOwner(caller, booking);
		var isLinkee = !isAccount && caller != null
			&& this.Links.Any(l => l.Linker == caller.LoginId && IsOwner(this.Account(l.Linkee), booking));
		return (isAccount, isLinkee);
	}

	/// <summary>The caller's bookings: its account bookings, its linkees' and the hand-added set.</summary>
	public List<JsonObject> ListFor(Account caller)
	{
		var list = new List<JsonObject>();
		var seen = new HashSet<long>();
		var linked = this.Links.Where(l => l.Linker == caller.LoginId).Select(l => this.Account(l.Linkee)).ToList();
		void Add(JsonObject booking, bool isAccount, bool isLinkee)
		{
			if (seen.Add(Id(booking)) && !(caller.HideCancelledBookings && Cancelled(booking)))
			{
				list.Add(this.BookingJson(booking, isAccount, isLinkee));
			}
		}

		this.Bookings.Where(b => IsOwner(caller, b)).ToList().ForEach(b => Add(b, true, false));
		this.Bookings.Where(b => linked.Any(a => IsOwner(a, b))).ToList().ForEach(b => Add(b, false, true));
		caller.Added.Select(id => this.Booking(id.ToString())).Where(b => b != null).ToList().ForEach(b => Add(b, false, false));
		return list;
	}

	/// <summary>The Booking JSON (endpoints.md §11.1): the stored fields plus what is computed for the caller.</summary>
	public JsonObject BookingJson(JsonObject booking, bool isAccount, bool isLinkee)
	{
		var json = new JsonObject();
		foreach (var (key, value) in booking.Where(p => !ServerOnlyKeys.Contains(p.Key)))
		{
			json[key] = value?.DeepClone();
		}

		var generated = (string)booking["itinerary"]["GeneratedDate"];
		json["lastSaved"] ??= generated;
		json["lastStatusChanged"] ??= generated;
		json["contactDetails"] ??= this.m_seed["contact"]?.DeepClone();
		// The pound (rate 1.0) first, then the currencies the seed names for the booking's destination.
		var codes = (booking["localCurrencies"]?.AsArray().Select(c => (string)c) ?? Enumerable.Empty<string>()).Prepend("GBP").ToList();
		json["currencies"] = new JsonArray(this.m_seed["rates"].AsArray()
			.Where(r => codes.Any(c => Same(c, (string)r["currencyCode"])))
			.OrderBy(r => codes.FindIndex(c => Same(c, (string)r["currencyCode"])))
			.Select(r => (JsonNode)new JsonObject
			{
				["name"] = (string)r["name"], ["rate"] = (double)r["rate"],
				["lastUpdated"] = (string)this.m_seed["ratesUpdated"], ["currencyCode"] = (string)r["currencyCode"]
			}).ToArray());
		json["isTravelled"] = Departure(booking) < DateTime.Today;
		json["isSuspended"] ??= false;
		json["hasExcursions"] = this.Offers((long?)booking["websiteLocationNodeId"] ?? 0)?.Count > 0;
		json["isAccountBooking"] = isAccount;
		json["isLinkeeBooking"] = isLinkee;
		return json;
	}

	/// <summary>The BookingDetails JSON (endpoints.md §11.2): summary plus the itinerary document.</summary>
	public JsonObject Details(JsonObject booking, Account caller)
	{
		var (isAccount, isLinkee) = this.Flags(booking, caller);
		var owner = this.Owner(booking);
		var summary = this.BookingJson(booking, isAccount, isLinkee);
		summary["suppressSharedData"] = owner?.SuppressSharedData ?? false;

		var document = booking["itinerary"].DeepClone().AsObject();
		var info = document["Booking"] as JsonObject ?? new JsonObject();
		document["Booking"] = info;
		info["BookingNodeId"] = Id(booking);
		info["BookingReference"] = (string)booking["shortRef"];
		info["ShortReference"] = (string)booking["shortRef"];
		info["DepartureDate"] = (string)booking["departureDate"];
		info["DaysBeforeDeparture"] = Math.Max(0, (Departure(booking) - DateTime.Today).Days);
		foreach (var day in Many(document["Itinerary"]?["Day"]))
		{
			day["Weekday"] ??= DateTime.Parse((string)day["Date"]).DayOfWeek.ToString();
		}

		// A linkee who suppresses shared data keeps prices and payments from the accounts linked to it.
		if (isLinkee && owner?.SuppressSharedData == true)
		{
			document.Remove("Pricing");
			document.Remove("Payments");
		}

		return new JsonObject
		{
			["summary"] = summary,
			["itineraryJson"] = new JsonObject { ["ItineraryDocument"] = document },
			["notes"] = new JsonArray(),
			["reminders"] = new JsonArray()
		};
	}

	/// <summary>The WeatherForecast JSON: every forecast location of the booking, or the one a product lies in.</summary>
	public JsonObject Forecast(JsonObject booking, string productId)
	{
		var locations = booking["weather"]?.AsArray().Select(l => l.AsObject()).ToList() ?? new();
		bool IsDestination(JsonObject l) => Same((string)l["name"], (string)booking["destination"]);
		if (productId != null)
		{
			var ofProduct = locations.Where(l => l["productIds"]?.AsArray().Any(p => p.ToString() == productId) == true).ToList();
			locations = ofProduct.Count > 0 ? ofProduct : locations.Where(IsDestination).ToList();
		}

		return locations.Count == 0 ? null : new JsonObject
		{
			["forecastLocations"] = new JsonArray(locations.Select(l => (JsonNode)new JsonObject
			{
				["location"] = new JsonObject { ["name"] = (string)l["name"], ["isBookingDestination"] = IsDestination(l) },
				["forecast"] = new JsonObject
				{
					["daily"] = new JsonArray(l["daily"].AsArray().Select((d, i) =>
					{
						var day = d.DeepClone().AsObject();
						day["date"] = DateTime.Today.AddDays(i).ToString("yyyy-MM-dd");
						return (JsonNode)day;
					}).ToArray())
				}
			}).ToArray())
		};
	}

	#endregion
}
