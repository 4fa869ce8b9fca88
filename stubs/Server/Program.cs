// Stand-in for the travel company's mobile backend: an HTTPS server on 127.0.0.1 that answers every route the app's
// data services call (shared/ref/endpoints.md), with and without the "/app" prefix, from the state in Store.
// Start: dotnet run --project stubs/Server [-- --urls https://127.0.0.1:5443 --data PATH]
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace MelvaDex.Server;

public static class Program
{
	enum Auth { None, Optional, Required }

	/// <summary>One request: its form, the caller named by a valid bearer token (if any) and that token.</summary>
	record Req(HttpContext Http, IFormCollection Form, Account Caller, Token Token)
	{
		public string F(string key) => this.Form?[key].ToString() ?? "";
		public string R(string key) => this.Http.Request.RouteValues[key]?.ToString() ?? "";
		/// <summary>The address this server was reached on, as a link in an email would name it.</summary>
		public string Origin => $"https://{Local(this.Http)}";
	}

	public static void Main(string[] args) => Build(args).Run();

	/// <summary>Builds the server: --urls (default https://127.0.0.1:5443) and --data (default data.json beside the binary).</summary>
	public static WebApplication Build(string[] args)
	{
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
		var dataPath = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
		var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(AppContext.BaseDirectory, "localhost.crt"),
		                                                     Path.Combine(AppContext.BaseDirectory, "localhost.key"));
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "https://127.0.0.1:5443");
		builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
		var store = new Store(dataPath);
		builder.Services.AddSingleton(store);

		var app = builder.Build();
		app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"MelvaDex server on {string.Join(", ", app.Urls)}, data {dataPath}"));
		app.Use(async (context, next) =>
		{
			// The app's weather paths use backslashes; System.Uri usually turns them into slashes already.
			context.Request.Path = context.Request.Path.Value.Replace('\\', '/');
			await next();
			Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} {context.Response.StatusCode}");
		});
		app.UseRouting();
		MapRoutes(app, store);
		return app;
	}

	#region Helpers

	static IResult Json(JsonNode node, int status = 200) => Results.Json(node, statusCode: status);

	static IResult Ok(string message) => Json(Store.Status(0, message));

	static IResult Err(int status, long code, string message) => Json(Store.Status(code, message), status);

	static IResult NoBooking() => Err(404, 3001, "No booking was found matching the details supplied.");

	static IResult WrongPassword() => Err(400, 1004, "The password is not correct.");

	static IResult IdentityError(string description, long code) =>
		Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = description, ["error_code"] = code }, 400);

	static string Local(HttpContext http)
	{
		var ip = http.Connection.LocalIpAddress;
		return $"{(ip?.IsIPv4MappedToIPv6 == true ? ip.MapToIPv4() : ip)}:{http.Connection.LocalPort}";
	}

	/// <summary>Maps a route at /app/PATTERN and /PATTERN; checks the bearer token; runs the handler under the store's lock.</summary>
	static void Map(WebApplication app, Store store, string method, string pattern, Auth auth, Func<Req, IResult> handler)
	{
		RequestDelegate run = async http =>
		{
			var form = http.Request.HasFormContentType ? await http.Request.ReadFormAsync() : null;
			var header = http.Request.Headers.Authorization.ToString();
			IResult result;
			lock (store)
			{
				var checkToken = auth == Auth.Required || (auth == Auth.Optional && header.Length > 0);
				var token = checkToken ? store.Check(header) : null;
				try
				{
					result = checkToken && token == null
						? Err(401, 0, "The access token is missing, unknown or revoked.")
						: handler(new Req(http, form, token == null ? null : store.Account(token.LoginId), token));
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					result = Err(500, 0, ex.Message);
				}
			}

			await result.ExecuteAsync(http);
		};
		app.MapMethods("/app/" + pattern, new[] { method }, run);
		app.MapMethods("/" + pattern, new[] { method }, run);
	}

	#endregion

	static void MapRoutes(WebApplication app, Store s)
	{
		void Get(string pattern, Auth auth, Func<Req, IResult> handler) => Map(app, s, "GET", pattern, auth, handler);
		void Post(string pattern, Auth auth, Func<Req, IResult> handler) => Map(app, s, "POST", pattern, auth, handler);
		void Put(string pattern, Auth auth, Func<Req, IResult> handler) => Map(app, s, "PUT", pattern, auth, handler);

		#region Token

		Post("authentication/token", Auth.None, r =>
		{
			if (r.Form?.ContainsKey("refresh_token") == true)
			{
				var old = s.Tokens.FirstOrDefault(t => t.Refresh == r.F("refresh_token") && !t.Revoked);
				var owner = old == null ? null : s.Account(old.LoginId);
				if (owner == null)
				{
					return IdentityError("The refresh token is not valid.", 0);
				}

				old.Revoked = true;
				return Json(s.UserToken(owner, s.Issue(owner)));
			}

			var account = s.Login(r.F("username"), r.F("password"));
			return account == null
				? IdentityError("The username or password is incorrect.", 1004)
				: Json(s.UserToken(account, s.Issue(account)));
		});

		#endregion

		#region Account

		Post("account/identify", Auth.None, r =>
		{
			var (booking, passenger) = s.FindPassenger(r.F("shortBookingRef"), r.F("firstName"), r.F("surname"));
			if (passenger == null)
			{
				return NoBooking();
			}

			var client = s.ClientOf(passenger);
			return Json(new JsonObject
			{
				["clientNodeId"] = client?.ClientId ?? 0,
				["clientPaxId"] = client?.PaxId ?? 0,
				["loginId"] = client == null ? 0 : s.AccountOfClient(client.ClientId)?.LoginId ?? 0,
				["companyId"] = client?.CompanyId ?? 0,
				["clientFirstName"] = client?.FirstName ?? (string)passenger["firstName"],
				["clientSurname"] = client?.Surname ?? (string)passenger["surname"],
				["travellerType"] = client == null ? 2 : 1,
				["isOverTravelled"] = Store.Departure(booking) < DateTime.Today,
				["bookingCurrency"] = (string)booking["currency"],
				["isDeveloper"] = client?.Developer ?? false,
				["emailAddresses"] = new JsonArray((client?.Emails ?? new()).Select(e => (JsonNode)e).ToArray())
			});
		});

		Get("account/username/{username}", Auth.None, r =>
			s.AccountByUsername(r.R("username")) == null ? Ok("The username is available.") : Err(400, 1005, "That username is already taken."));

		void SendVerification(Account account, Req r)
		{
			account.VerificationCode ??= Store.NewCode();
			s.Mail(account.Username, $"verification code {account.VerificationCode} link {r.Origin}/app/account/verify?loginId={account.LoginId}&code={account.VerificationCode}");
		}

		Post("account/create", Auth.None, r =>
		{
			var passenger = s.FindPassenger(r.F("shortBookingRef"), r.F("firstName"), r.F("surname")).Passenger;
			var client = s.ClientOf(passenger);
			var username = r.F("username").Trim();
			if (client == null)
			{
				return passenger == null ? NoBooking() : Err(400, 1007, "Only a client of the company can create an account.");
			}

			if (s.AccountOfClient(client.ClientId) != null || s.AccountByUsername(username) != null)
			{
				return Err(400, 1005, "An account already exists for these details or that username. Please sign in.");
			}

			if (client.Emails.Count > 0 && !client.Emails.Any(e => Store.Same(e, username)))
			{
				return Err(400, 1007, "The username must be the email address on your booking.");
			}

			var account = new Account
			{
				LoginId = s.Accounts.Select(a => a.LoginId).DefaultIfEmpty(1000).Max() + 1,
				ClientId = client.ClientId, Username = username, Password = r.F("password"), MaxLinkedAccounts = 5
			};
			s.Accounts.Add(account);
			SendVerification(account, r);
			return Json(s.UserToken(account, s.Issue(account)));
		});

		Post("account/delete", Auth.Required, r =>
		{
			if (r.Caller.Password != r.F("password"))
			{
				return WrongPassword();
			}

			s.DeleteAccount(r.Caller);
			return Ok("Your account has been deleted.");
		});

		Get("account/verificationcode", Auth.Required, r =>
		{
			if (r.Caller.Verified)
			{
				return Json(s.UserToken(r.Caller, r.Token, 0, "Your account is already verified."));
			}

			r.Caller.VerificationCode = null;
			SendVerification(r.Caller, r);
			return Json(s.UserToken(r.Caller, r.Token, 2501, $"We have sent a verification code to {Store.Obscure(r.Caller.Username)}."));
		});

		Get("account/verificationcode/resend", Auth.Required, r =>
		{
			if (r.Caller.Verified)
			{
				return Err(400, 1000, "Your account is already verified.");
			}

			SendVerification(r.Caller, r);
			return Json(s.UserToken(r.Caller, r.Token));
		});

		Get("account/verificationcode/{code}", Auth.Required, r =>
		{
			if (!r.Caller.Verified && r.Caller.VerificationCode != r.R("code").Trim())
			{
				return Err(400, 1004, "That verification code is not correct.");
			}

			r.Caller.Verified = true;
			r.Caller.VerificationCode = null;
			return Json(s.UserToken(r.Caller, r.Token));
		});

		Get("account/verificationstatus", Auth.Required, r => Json(s.UserToken(r.Caller, r.Token)));

		// The link in the verification email.
		Get("account/verify", Auth.None, r =>
		{
			var account = s.Account(long.TryParse(r.Http.Request.Query["loginId"], out var id) ? id : 0);
			if (account == null || (!account.Verified && account.VerificationCode != r.Http.Request.Query["code"]))
			{
				return Err(400, 1004, "This verification link is not valid.");
			}

			account.Verified = true;
			account.VerificationCode = null;
			return Ok("Your account is verified. You can go back to the app.");
		});

		Post("account/usernamereminder", Auth.None, r =>
		{
			var account = s.AccountOf(r.F("shortBookingRef"), r.F("firstname"), r.F("surname"));
			if (account == null)
			{
				return Err(404, 3001, "No account was found for these details.");
			}

			s.Mail(account.Username, $"username reminder: your username is {account.Username}");
			return Json(Store.Status(2502, $"We have sent your username to {Store.Obscure(account.Username)}."));
		});

		Put("account/username", Auth.Required, r =>
		{
			var proposed = r.F("proposedUsername").Trim();
			if (!Store.Same(r.Caller.Username, r.F("username")) || r.Caller.Password != r.F("password"))
			{
				return Err(400, 1004, "The username or password is not correct.");
			}

			if (proposed.Length == 0 || s.AccountByUsername(proposed) is { } other && other != r.Caller)
			{
				return Err(400, 1005, "That username is already taken.");
			}

			r.Caller.Username = proposed;
			return Ok("Your username has been changed.");
		});

		IResult SendResetCode(Account account)
		{
			if (account == null)
			{
				return Err(404, 1004, "No account was found for these details.");
			}

			account.ResetCode = Store.NewCode();
			s.Mail(account.Username, $"password reset code {account.ResetCode}");
			return Json(Store.Status(2503, $"We have sent a password reset code to {Store.Obscure(account.Username)}."));
		}

		Post("account/password", Auth.None, r => SendResetCode(s.AccountByUsername(r.F("username"))));

		Post("account/passwordreset", Auth.None, r => SendResetCode(s.AccountOf(r.F("shortBookingRef"), r.F("firstName"), r.F("surname"))));

		Post("account/password/{code}", Auth.None, r =>
		{
			var account = s.AccountByUsername(r.F("username"));
			if (account?.ResetCode == null || account.ResetCode != r.R("code").Trim() || r.F("password").Length == 0)
			{
				return Err(400, 1004, "The username or reset code is not correct.");
			}

			account.Password = r.F("password");
			account.ResetCode = null;
			return Json(s.UserToken(account, s.Issue(account)));
		});

		Put("account/changepassword", Auth.Required, r =>
		{
			if (r.Caller.Password != r.F("password"))
			{
				return WrongPassword();
			}

			r.Caller.Password = r.F("newPassword");
			return Ok("Your password has been changed.");
		});

		Get("account", Auth.Required, r =>
		{
			var client = s.Client(r.Caller.ClientId);
			return Json(new JsonObject
			{
				["clientId"] = r.Caller.ClientId,
				["paxId"] = client?.PaxId ?? 0,
				["isClient"] = client != null,
				["title"] = client?.Title,
				["firstName"] = client?.FirstName,
				["surname"] = client?.Surname,
				["hideCancelledBookings"] = r.Caller.HideCancelledBookings,
				["suppressSharedData"] = r.Caller.SuppressSharedData,
				["pricelessItineraries"] = r.Caller.PricelessItineraries,
				["developer"] = client?.Developer ?? false,
				["altServerIpAddress"] = Local(r.Http),
				["altServerHostHeader"] = r.Http.Request.Host.Host,
				["maxLinkedAccounts"] = r.Caller.MaxLinkedAccounts
			});
		});

		Get("account/settings/{setting}", Auth.Required, r =>
		{
			switch (r.R("setting").ToLowerInvariant())
			{
				case "hidecancelledbookings": r.Caller.HideCancelledBookings = true; break;
				case "unhidecancelledbookings": r.Caller.HideCancelledBookings = false; break;
				case "suppressshareddata": r.Caller.SuppressSharedData = true; break;
				case "unsuppressshareddata": r.Caller.SuppressSharedData = false; break;
				default: return Err(404, 1000, "Unknown setting.");
			}

			return Ok("Your settings have been saved.");
		});

		Post("account/logout", Auth.Required, r =>
		{
			var global = bool.TryParse(r.F("globalLogout"), out var g) && g;
			var named = r.F("accessToken");
			s.Tokens.ForEach(t => t.Revoked |= t.LoginId == r.Caller.LoginId && (global || t == r.Token || t.Access == named));
			s.Devices.Remove(r.F("installId"));
			return Ok(global ? "Signed out on every device." : "Signed out.");
		});

		Post("account/biometrics/verify/password", Auth.Required, r => r.Caller.Password == r.F("password") ? Ok("Unlocked.") : WrongPassword());

		Post("account/biometrics/verify/usernameAndPassword", Auth.Required, r =>
			Store.Same(r.Caller.Username, r.F("username")) && r.Caller.Password == r.F("password")
				? Ok("Unlocked.") : Err(400, 1004, "The username or password is not correct."));

		Post("account/linking/link", Auth.Required, r =>
		{
			var linkee = s.AccountOf(r.F("shortBookingRef"), r.F("firstName"), r.F("surname"));
			var count = s.Links.Count(l => l.Linker == r.Caller.LoginId);
			if (linkee == null)
			{
				return Err(404, 3001, "No account was found for these details.");
			}

			if (linkee == r.Caller || s.Links.Any(l => l.Linker == r.Caller.LoginId && l.Linkee == linkee.LoginId))
			{
				return Err(400, 1000, "This account is already linked.");
			}

			if (r.Caller.MaxLinkedAccounts == 0 || (r.Caller.MaxLinkedAccounts > 0 && count >= r.Caller.MaxLinkedAccounts))
			{
				return Err(400, 1000, "This account cannot link any more accounts.");
			}

			s.Links.Add(new Link(r.Caller.LoginId, linkee.LoginId, DateTimeOffset.UtcNow));
			return Ok("The account has been linked.");
		});

		Post("account/linking/unlink", Auth.Required, r =>
			s.Links.RemoveAll(l => l.Linker == r.Caller.LoginId && l.Linkee.ToString() == r.F("linkeeLoginId")) > 0
				? Ok("The account has been unlinked.") : Err(404, 1000, "No such link."));

		Post("account/linking/unlinkthirdparty", Auth.Required, r =>
			s.Links.RemoveAll(l => l.Linkee == r.Caller.LoginId && l.Linker.ToString() == r.F("linkerLoginId")) > 0
				? Ok("The account has been unlinked.") : Err(404, 1000, "No such link."));

		Get("account/linking/list", Auth.Required, r => Json(new JsonArray(s.Links
			.Where(l => l.Linker == r.Caller.LoginId || l.Linkee == r.Caller.LoginId)
			.Select(l =>
			{
				var linkee = s.Account(l.Linkee);
				var linked = s.Client(linkee?.ClientId ?? 0);
				var by = s.Client(s.Account(l.Linker)?.ClientId ?? 0);
				return (JsonNode)new JsonObject
				{
					["loginId"] = l.Linker, ["linkedLoginId"] = l.Linkee, ["linkedDateTime"] = l.At.ToString("o"),
					["linkedSalutation"] = linked?.Title, ["linkedFirstName"] = linked?.FirstName, ["linkedSurname"] = linked?.Surname,
					["linkedBySalutation"] = by?.Title, ["linkedByFirstName"] = by?.FirstName, ["linkedBySurname"] = by?.Surname,
					["isVerified"] = linkee?.Verified ?? false, ["isLinkedByMe"] = l.Linker == r.Caller.LoginId
				};
			}).ToArray())));

		#endregion

		#region Booking

		Get("booking/list", Auth.Required, r =>
		{
			var list = s.ListFor(r.Caller);
			return list.Count == 0 ? Err(404, 3006, "You have no current bookings.") : Json(new JsonArray(list.ToArray<JsonNode>()));
		});

		Get("booking/detail/{id}", Auth.Optional, r => s.Booking(r.R("id")) is { } b ? Json(s.Details(b, r.Caller)) : NoBooking());

		Get("booking/detail/update/{id}", Auth.Optional, r =>
		{
			var booking = s.Booking(r.R("id"));
			if (booking == null)
			{
				return NoBooking();
			}

			var since = r.Http.Request.GetTypedHeaders().IfModifiedSince;
			var generated = Store.Generated(booking);
			return since.HasValue && since.Value >= generated.AddTicks(-(generated.Ticks % TimeSpan.TicksPerSecond))
				? Results.StatusCode(304) : Json(s.Details(booking, r.Caller));
		});

		Post("booking/sync", Auth.Required, r =>
		{
			var ids = r.F("bookings").Split('|', StringSplitOptions.RemoveEmptyEntries).Select(id => s.Booking(id)).Where(b => b != null);
			r.Caller.Added = ids.Select(Store.Id).ToHashSet();
			return Ok($"{r.Caller.Added.Count} bookings synchronised.");
		});

		Get("booking/flightstatus/{airline}/{flight}/{year:int}/{month:int}/{day:int}", Auth.None, r =>
		{
			var date = new DateTime(int.Parse(r.R("year")), int.Parse(r.R("month")), int.Parse(r.R("day")));
			var flight = r.R("flight");
			var segment = s.Bookings.SelectMany(b => Store.Objects(b["itinerary"])).FirstOrDefault(o =>
				o["FlightNumber"] != null && Store.Same((string)o["AirlineCode"], r.R("airline"))
				&& (Store.Same((string)o["FlightNumberOnly"], flight) || Store.Same((string)o["FlightNumber"], flight) || Store.Same((string)o["FlightNumber"], r.R("airline") + flight))
				&& DateTime.Parse((string)o["DepartureDate"]).Date == date);
			if (segment == null)
			{
				return Err(404, 1000, "No such flight.");
			}

			var delay = (long?)segment["Statistics"]?["DepartureDelay"] ?? 0;
			return Json(new JsonObject { ["departureGateDelayMinutes"] = delay, ["arrivalGateDelayMinutes"] = delay });
		});

		Get("booking/{shortRef}/{firstName}/{surname}", Auth.Optional, r =>
		{
			var (booking, _) = s.FindPassenger(r.R("shortRef"), r.R("firstName"), r.R("surname"));
			if (booking == null)
			{
				return NoBooking();
			}

			var (isAccount, isLinkee) = s.Flags(booking, r.Caller);
			if (r.Caller != null && !isAccount && !isLinkee)
			{
				r.Caller.Added.Add(Store.Id(booking));
			}

			return Json(s.BookingJson(booking, isAccount, isLinkee));
		});

		Get("booking/{id:long}", Auth.None, r => s.Booking(r.R("id")) is { } b ? Json(s.BookingJson(b, false, false)) : NoBooking());

		#endregion

		#region Correspondence

		Post("correspondence/itinerary", Auth.Optional, r =>
		{
			var booking = s.Booking(r.F("bookingNodeId"));
			var to = r.F("recipientEmailAddress").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			if (booking == null || to.Length == 0)
			{
				return booking == null ? NoBooking() : Err(400, 1000, "Enter at least one email address.");
			}

			var prices = bool.TryParse(r.F("includeSensitiveData"), out var p) && p ? "with" : "without";
			foreach (var address in to)
			{
				s.Mail(address, $"itinerary for booking {booking["shortRef"]} to {booking["destination"]} ({prices} price summary)");
			}

			return Ok("Your itinerary has been sent.");
		});

		Post("correspondence/vouchers", Auth.None, r =>
		{
			var booking = s.Booking(r.F("bookingNodeId"));
			var to = r.F("recipientEmailAddress").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			var ids = r.F("productNodeIds").Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			if (booking == null || to.Length == 0 || ids.Length == 0)
			{
				return booking == null ? NoBooking() : Err(400, 1000, "Choose a voucher and enter at least one email address.");
			}

			var products = Store.Objects(booking["itinerary"]).Where(o => o.ContainsKey("VoucherReady")).ToList();
			foreach (var id in ids)
			{
				var product = products.FirstOrDefault(o => o["ProductId"]?.ToString() == id);
				if (product == null || !(bool)product["VoucherReady"])
				{
					return product == null
						? Err(404, 1000, $"Product {id} is not on this booking.")
						: Err(400, 1000, $"The voucher for {product["Description"]} is not ready yet.");
				}
			}

			foreach (var address in to)
			{
				s.Mail(address, $"vouchers for booking {booking["shortRef"]}: products {string.Join(", ", ids)}");
			}

			return Ok("Your vouchers have been sent.");
		});

		#endregion

		#region Marketing and weather

		Get("marketing/flights", Auth.None, r => Json(s.Flights));

		Get("marketing/excursions/{locationId:long}/{currency?}", Auth.None, r =>
		{
			var offers = s.Offers(long.Parse(r.R("locationId")));
			var rate = s.Rate(r.R("currency"));
			if (offers == null || rate == null)
			{
				return Err(404, 1000, "No excursions are available for this destination and currency.");
			}

			return Json(new JsonArray(offers.Select(o => (JsonNode)new JsonObject
			{
				["id"] = (long)o["id"], ["name"] = (string)o["name"], ["displayName"] = (string)o["name"],
				["webDescriptionHeader"] = (string)o["header"], ["webDescription"] = (string)o["description"],
				["imageUri"] = (string)o["imageUri"], ["websiteUrl"] = (string)o["websiteUrl"],
				["primaryWebLocation"] = true, ["primaryWebLocationId"] = long.Parse(r.R("locationId")),
				["price"] = Math.Round((decimal)o["price"] * (decimal)rate.Value, 2)
			}).ToArray()));
		});

		IResult Weather(JsonObject booking, string productId) =>
			booking == null ? NoBooking()
			: s.Forecast(booking, productId) is { } forecast ? Json(forecast) : Err(404, 1000, "No forecast is available for this booking.");

		foreach (var kind in new[] { "generic", "intelligent" })
		{
			Get($"weather/{kind}/{{id}}", Auth.None, r => Weather(s.Booking(r.R("id")), null));
			Get($"weather/{kind}/{{id}}/{{productId}}/{{forceTimeMachine?}}", Auth.None, r => Weather(s.Booking(r.R("id")), r.R("productId")));
		}

		Get("weather/{id:long}", Auth.None, r => Weather(s.Booking(r.R("id")), null));

		Get("weather/{country}/{destination}", Auth.None, r => Weather(s.Bookings.FirstOrDefault(b =>
			Store.Same((string)b["destinationCountry"], r.R("country")) && Store.Same((string)b["destination"], r.R("destination"))), null));

		#endregion

		#region Notes, notification and status

		Get("notes/{id}", Auth.Required, r =>
		{
			var booking = s.Booking(r.R("id"));
			if (booking == null)
			{
				return NoBooking();
			}

			var notes = new JsonObject { ["content"] = "" };
			if (s.Notes.TryGetValue((r.Caller.LoginId, Store.Id(booking)), out var note))
			{
				notes["content"] = note.Content;
				notes["lastSaved"] = note.LastSaved.ToString("o");
			}

			return Json(notes);
		});

		Post("notes/{id}", Auth.Required, r =>
		{
			var booking = s.Booking(r.R("id"));
			if (booking == null)
			{
				return NoBooking();
			}

			var note = new Note(r.F("notes"), DateTimeOffset.UtcNow);
			s.Notes[(r.Caller.LoginId, Store.Id(booking))] = note;
			return Json(new JsonObject { ["content"] = note.Content, ["lastSaved"] = note.LastSaved.ToString("o") });
		});

		Post("notification/register", Auth.Required, r =>
		{
			if (r.F("installId").Length == 0)
			{
				return Err(400, 1000, "The install id is missing.");
			}

			s.Devices[r.F("installId")] = new Device(r.Caller.LoginId, r.F("os"), r.F("appVersion"), r.F("deviceType"));
			return Ok("This device will receive booking notifications.");
		});

		Post("notification/unregister", Auth.None, r =>
			Ok(s.Devices.Remove(r.F("installId")) ? "This device will no longer receive notifications." : "This device was not registered."));

		Get("status", Auth.None, r => Ok("The service is running."));

		Get("status/database", Auth.None, r => Ok($"The database is reachable: {s.Bookings.Count} bookings, {s.Accounts.Count} accounts."));

		#endregion
	}
}
