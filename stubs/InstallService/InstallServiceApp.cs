// Stand-in for the install service and the Dozuki guide search, which are not part of this project.
// The routes are the app's own addresses (src/Util.cs); JSON is read and written with Newtonsoft.Json
// as the app does (PascalCase names, enums as numbers), request names in any case.
using System.Net;
using System.Text;
using BrameBex.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace BrameBex.InstallService
{
	public static class InstallServiceApp
	{
		/// <summary>Request bodies: sign-in, password change and the app's one-member wrappers.</summary>
		class Body
		{
			public string Username { get; set; }
			public string Password { get; set; }
			public string TokenId { get; set; }
			public string NewPassword { get; set; }
			public string OldPassword { get; set; }
			public ConfiguredDevice ConfiguredDevice { get; set; }
			public LinkRecord Link { get; set; }
			public SwapRecord SwapRecord { get; set; }
		}

		/// <summary>Builds the service with fresh state from the seed (next to the assembly, or the config key Seed).</summary>
		public static WebApplication Build(string[] args)
		{
			var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args });
			if (string.IsNullOrEmpty(builder.Configuration["urls"]))
				builder.WebHost.UseUrls("http://127.0.0.1:5080");
			var app = builder.Build();
			// A network's latency: no answer reaches the app while it is still sending the request.
			app.Use(async (context, next) =>
			{
				await Task.Delay(20);
				await next();
			});

			var seed = app.Configuration["Seed"]
				?? Path.Combine(Path.GetDirectoryName(typeof(InstallServiceApp).Assembly.Location), "seed.json");
			var store = Store.Load(seed);
			store.SessionLength = TimeSpan.FromMinutes(app.Configuration.GetValue("SessionMinutes", 60.0));

			// Runs one call on the store under its lock; 401 for an unknown or expired token.
			IResult Auth(string token, Func<User, IResult> f)
			{
				lock (store)
				{
					var u = store.Session(token);
					return u == null ? Results.Unauthorized() : f(u);
				}
			}

			app.MapPost("/api/login", async (HttpRequest r) =>
			{
				var b = await Read(r);
				JWTToken t;
				lock (store) t = store.Login(b?.Username, b?.Password);
				return t == null ? Results.Unauthorized() : Json(t);
			});

			app.MapPost("/api/user/password", async (HttpRequest r) =>
			{
				var b = await Read(r);
				return Auth(b?.TokenId, u =>
				{
					if (u.Password != b.OldPassword || string.IsNullOrEmpty(b.NewPassword)) return Json(false);
					u.Password = b.NewPassword;
					return Json(true);
				});
			});

			IResult Vehicles(string token, string status, string text, string customer) =>
				Auth(token, u => store.FindVehicles(u, status, text, customer) is { } l ? Json(l) : Results.BadRequest());

			app.MapGet("/api/vehicles/{status}/{token}", (string status, string token) => Vehicles(token, status, null, null));
			app.MapGet("/api/vehicles/{status}/find/{text}/{token}", (string status, string text, string token) => Vehicles(token, status, text, null));
			app.MapGet("/api/vehicles/{status}/find/{text}/customer/{customerId}/{token}",
				(string status, string text, string customerId, string token) => Vehicles(token, status, text, customerId));

			app.MapGet("/api/vehicle/{id}/{token}", (string id, string token) => Auth(token, u => Found(store.Vehicle(id))));

			app.MapPost("/api/vehicle/update/{token}", async (HttpRequest r, string token) =>
			{
				var v = await Read<Vehicle>(r);
				return Auth(token, u => store.UpdateVehicle(v) ? Json(true) : Results.NotFound());
			});

			app.MapPost("/api/vehicle/unlink/{id}/performedBy/{userId}/{token}", (string id, string userId, string token) => Auth(token, u =>
			{
				var v = store.Vehicle(id);
				if (v == null) return Results.NotFound();
				var by = Guid.TryParse(userId, out var g) ? g : Guid.Parse(u.UserId);
				return store.Unlink(v, by) ? Json(true) : Results.BadRequest();
			}));

			app.MapGet("/api/device/search/{serial}/{token}", (string serial, string token) => Auth(token, u =>
				Found(store.Devices.FirstOrDefault(d => string.Equals(d.SerialNumber, serial.Trim(), StringComparison.OrdinalIgnoreCase)))));

			app.MapGet("/api/device/{id}/{token}", (string id, string token) => Auth(token, u => Found(store.Device(id))));

			app.MapGet("/api/vehicle/installRecords/{vehicleId}/{token}", (string vehicleId, string token) =>
				Auth(token, u => Json(store.ServicesOf(vehicleId))));

			app.MapGet("/api/device/modelConfiguration/{deviceId}/{token}", (string deviceId, string token) => Auth(token, u =>
			{
				var d = store.Device(deviceId);
				return Found(d != null && store.ModelConfigurations.TryGetValue(d.DeviceTypeID, out var c) ? c : null);
			}));

			app.MapPost("/api/installTypes/match/{token}", async (HttpRequest r, string token) =>
			{
				var b = await Read(r);
				return Auth(token, u => b?.ConfiguredDevice == null ? Results.BadRequest()
					: Json(new InstallTypeSearchResult { MatchingInstallTypes = store.MatchInstallTypes(b.ConfiguredDevice) }));
			});

			app.MapPost("/api/install/link/{token}", async (HttpRequest r, string token) =>
			{
				var b = await Read(r);
				return Auth(token, u => Id(store.Link(u, b?.Link)));
			});

			app.MapPost("/api/install/swap/{token}", async (HttpRequest r, string token) =>
			{
				var b = await Read(r);
				return Auth(token, u => Id(store.Swap(u, b?.SwapRecord)));
			});

			app.MapPost("/api/install/changeDiagnostics/{token}", async (HttpRequest r, string token) =>
			{
				var b = await Read(r);
				return Auth(token, u => Id(store.ChangeDiagnostics(u, b?.Link)));
			});

			app.MapGet("/api/qa/vehicleId/{id}/{token}", (HttpRequest r, string id, string token) => Auth(token, u =>
			{
				if (store.Vehicle(id) == null) return Results.NotFound();
				return Json(store.ServicesOf(id).Count == 0 ? "" : $"{r.Scheme}://{r.Host}/qa/{id}/sessionId/{token}");
			}));

			app.MapPost("/api/qa/start/{vehicleId}/{token}", (string vehicleId, string token) => Auth(token, u =>
			{
				var v = store.Vehicle(vehicleId);
				if (v == null) return Results.NotFound();
				var q = store.StartQA(v);
				return q == null ? Results.BadRequest() : Json(q.QAId);
			}));

			app.MapGet("/qa/{vehicleId}/sessionId/{token}", (string vehicleId, string token) => Auth(token, u =>
			{
				var v = store.Vehicle(vehicleId);
				if (v == null) return Results.NotFound();
				var d = store.Device(v.LinkedDeviceID?.ToString());
				var t = store.InstallType(v.InstallTypeId);
				var h = new StringBuilder();
				h.Append($"<h1>QA: {E(v.Tag ?? v.Vin)}</h1><p>Vehicle {E(v.Id)}: {E(v.Detail)}, VIN {E(v.Vin)}, customer {E(v.CustomerName)}</p>");
				h.Append(d == null ? "<p>No device is linked.</p>"
					: $"<p>Device {E(d.SerialNumber)} ({E(d.DeviceTypeName)}), linked {E(v.LinkedDate)}, install type {E(t?.Name)}</p>");
				var qas = store.QAsOf(v.Id);
				if (qas.Count == 0) h.Append("<p>No QA records.</p>");
				else
				{
					h.Append("<table><tr><th>QA</th><th>Install</th><th>Opened</th><th>Status</th><th>Notes</th></tr>");
					foreach (var q in qas.OrderByDescending(q => q.QAId))
						h.Append($"<tr><td>{q.QAId}</td><td>{q.InstallId}</td><td>{q.OpenedOn:yyyy-MM-dd HH:mm}</td><td>{q.Status}</td><td>{E(q.Notes)}</td></tr>");
					h.Append("</table>");
				}
				h.Append($"<p>Current QA status: {v.CurrentQAStatus}</p>");
				return Page("QA " + v.Id, h.ToString());
			}));

			app.MapGet("/images/{vehicleId}/sessionId/{token}", (string vehicleId, string token) => Auth(token, u =>
			{
				var v = store.Vehicle(vehicleId);
				if (v == null) return Results.NotFound();
				var names = store.Images.TryGetValue(v.Id, out var l) ? l : new List<string>();
				var body = $"<h1>Install images: {E(v.Tag ?? v.Vin)}</h1>" + (names.Count == 0
					? "<p>There are no install images for this vehicle.</p>"
					: "<ul>" + string.Concat(names.Select(n => $"<li>{E(n)}</li>")) + "</ul>");
				return Page("Images " + v.Id, body);
			}));

			app.MapGet("/dozuki/api/2.0/search/{text}", (string text) =>
			{
				// The Dozuki search takes limit and offset parameters, but this stub reads
				// neither: it always answers with offset 0 and at most 20 results, while
				// TotalResults and MoreResults still count every match.
				const int limit = 20;
				List<DozukiGuideSearchResult> found;
				lock (store) found = store.SearchGuides(text);
				return Json(new DozukiSearchResult
				{
					Search = text, Offset = 0, Limit = limit, TotalResults = found.Count,
					MoreResults = found.Count > limit, Results = found.Take(limit).ToList()
				});
			});

			return app;
		}

		static IResult Json(object o) => Results.Content(JsonConvert.SerializeObject(o), "application/json");

		static IResult Found(object o) => o == null ? Results.NotFound() : Json(o);

		static IResult Id(long? id) => id == null ? Results.BadRequest() : Json(id.Value);

		static string E(string s) => WebUtility.HtmlEncode(s ?? "");

		static IResult Page(string title, string body) => Results.Content(
			$"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{E(title)}</title></head><body>{body}</body></html>",
			"text/html; charset=utf-8");

		static Task<Body> Read(HttpRequest r) => Read<Body>(r);

		/// <summary>The request's JSON body; null when it is empty or not JSON of that shape.</summary>
		static async Task<T> Read<T>(HttpRequest r) where T : class
		{
			try { return JsonConvert.DeserializeObject<T>(await new StreamReader(r.Body).ReadToEndAsync()); }
			catch (JsonException) { return null; }
		}
	}
}
