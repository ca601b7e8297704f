// Stand-in for the install service and the Dozuki guide search, which are not part of this project.
// The service's data: loaded from seed.json at start, kept in memory, read and changed by every call.
using BrameBex.Models;
using Newtonsoft.Json;
using static BrameBex.Enumerations;

namespace BrameBex.InstallService
{
	public class User
	{
		public string UserId { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public List<string> Customers { get; set; } = new List<string>();
		public List<Permission> Permissions { get; set; } = new List<Permission>();
	}

	public class QARecord
	{
		public long QAId { get; set; }
		public long InstallId { get; set; }
		public QAStatus Status { get; set; }
		public DateTime OpenedOn { get; set; }
		public string Notes { get; set; }
	}

	/// <summary>The shape of seed.json; the lists keyed by a vehicle id hold that vehicle's records.</summary>
	public class Store
	{
		public List<User> Users { get; set; } = new List<User>();
		public List<Customer> Customers { get; set; } = new List<Customer>();
		public Dictionary<int, ModelConfiguration> ModelConfigurations { get; set; } = new Dictionary<int, ModelConfiguration>();
		public List<Vehicle> Vehicles { get; set; } = new List<Vehicle>();
		public List<Device> Devices { get; set; } = new List<Device>();
		public List<InstallTypeRecord> InstallTypes { get; set; } = new List<InstallTypeRecord>();
		public Dictionary<string, List<Models.InstallService>> Services { get; set; } = new Dictionary<string, List<Models.InstallService>>();
		public Dictionary<string, List<QARecord>> QAs { get; set; } = new Dictionary<string, List<QARecord>>();
		public Dictionary<string, List<string>> Images { get; set; } = new Dictionary<string, List<string>>();
		public List<DozukiGuideSearchResult> Guides { get; set; } = new List<DozukiGuideSearchResult>();

		static readonly string[] ServiceTypes = { "", "Install", "Uninstall", "Swap", "Change Diagnostics" };
		readonly Dictionary<string, (User User, DateTime Until)> sessions = new Dictionary<string, (User, DateTime)>();
		[JsonIgnore] public TimeSpan SessionLength { get; set; } = TimeSpan.FromMinutes(60);

		public static Store Load(string path) => JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));

		// Sessions

		public JWTToken Login(string username, string password)
		{
			var u = Users.FirstOrDefault(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase) && x.Password == password);
			if (u == null || string.IsNullOrEmpty(password)) return null;
			var id = Guid.NewGuid().ToString("N");
			sessions[id] = (u, DateTime.UtcNow + SessionLength);
			return new JWTToken
			{
				Username = u.Username,
				UserId = u.UserId,
				CustomerList = Customers.Where(c => u.Customers.Contains(c.ID)).ToList(),
				Permissions = u.Permissions.ToList(),
				SessionId = id
			};
		}

		/// <summary>The signed-in user of a token, null when the token is unknown or expired.</summary>
		public User Session(string token)
		{
			if (token == null || !sessions.TryGetValue(token, out var s)) return null;
			if (s.Until > DateTime.UtcNow) return s.User;
			sessions.Remove(token);
			return null;
		}

		// Look-ups

		public Vehicle Vehicle(string id) => Shown(Vehicles.FirstOrDefault(v => v.Id == id));

		public Device Device(string id) => Devices.FirstOrDefault(d => d.Id == id);

		public InstallTypeRecord InstallType(long? id) => InstallTypes.FirstOrDefault(t => t.InstallTypeId == id);

		public List<Models.InstallService> ServicesOf(string vehicleId) =>
			Services.TryGetValue(vehicleId, out var l) ? l : new List<Models.InstallService>();

		public List<QARecord> QAsOf(string vehicleId) => QAs.TryGetValue(vehicleId, out var l) ? l : new List<QARecord>();

		/// <summary>Fills the derived fields of a vehicle before it is answered.</summary>
		Vehicle Shown(Vehicle v)
		{
			if (v == null) return null;
			v.CustomerName = Customers.FirstOrDefault(c => c.ID == v.CustomerID)?.Name;
			v.CurrentQAStatus = QAsOf(v.Id).OrderBy(q => q.QAId).LastOrDefault()?.Status ?? QAStatus.Unknown;
			return v;
		}

		/// <summary>The user's customers' vehicles in a state (Linked, Unlinked, All), null for an unknown state.</summary>
		public List<Vehicle> FindVehicles(User u, string status, string text, string customerId)
		{
			Func<Vehicle, bool> state;
			if (status.Equals("Linked", StringComparison.OrdinalIgnoreCase)) state = v => v.LinkedDeviceID > 0;
			else if (status.Equals("Unlinked", StringComparison.OrdinalIgnoreCase)) state = v => !(v.LinkedDeviceID > 0);
			else if (status.Equals("All", StringComparison.OrdinalIgnoreCase)) state = v => true;
			else return null;
			bool Has(string field) => field != null && field.Contains(text, StringComparison.OrdinalIgnoreCase);
			return Vehicles.Where(v => u.Customers.Contains(v.CustomerID) && (customerId == null || v.CustomerID == customerId)
					&& state(v) && (text == null || Has(v.Tag) || Has(v.Vin) || Has(v.Id)))
				.Select(Shown).ToList();
		}

		public List<InstallTypeRecord> MatchInstallTypes(ConfiguredDevice cd)
		{
			var tids = new HashSet<int>((cd.Inputs ?? new List<Input>()).Select(i => i.TID));
			var diagnostics = cd.DiagnosticType != DiagnosticConnectionType.None;
			return InstallTypes.Where(t => tids.SetEquals(t.DigitalInputs.Select(i => i.TID)) && t.DiagnosticParameters.Count > 0 == diagnostics).ToList();
		}

		// Changes

		public bool UpdateVehicle(Vehicle from)
		{
			var v = Vehicle(from?.Id);
			if (v == null) return false;
			v.Tag = from.Tag; v.Vin = from.Vin; v.Year = from.Year; v.Make = from.Make; v.Model = from.Model;
			v.Odometer = from.Odometer; v.TotalEngineHour = from.TotalEngineHour; v.License = from.License;
			v.Color = from.Color; v.FuelType = from.FuelType;
			return true;
		}

		/// <summary>Links a free device to a vehicle with no device. The new service's id, null when refused.</summary>
		public long? Link(User u, LinkRecord link)
		{
			var cd = link?.ConfiguredDevice;
			var v = Vehicle(cd?.SelectedVehicle?.Id);
			var d = Device(cd?.SelectedDevice?.Id);
			var t = InstallType(link?.InstallType?.InstallTypeId);
			if (v == null || d == null || t == null || v.LinkedDeviceID > 0 || !FreeFor(d, v)) return null;
			Attach(v, d, t);
			var s = Record(v, 1, Guid.Parse(u.UserId), d.SerialNumber, t.Name);
			OpenQA(v, s.InstallId, "Opened by the install");
			return s.InstallServiceId;
		}

		/// <summary>Replaces the vehicle's device by a free one. The new service's id, null when refused.</summary>
		public long? Swap(User u, SwapRecord swap)
		{
			var cd = swap?.ConfiguredDevice;
			var v = Vehicle(cd?.SelectedVehicle?.Id);
			var d = Device(cd?.SelectedDevice?.Id);
			var old = Device(swap?.OldDeviceId.ToString());
			var t = InstallType(swap?.InstallType?.InstallTypeId);
			if (v == null || d == null || old == null || t == null || d == old || v.LinkedDeviceID != swap.OldDeviceId || !FreeFor(d, v)) return null;
			old.LinkedUnitID = null;
			Attach(v, d, t);
			var s = Record(v, 3, Guid.Parse(u.UserId), d.SerialNumber, "Replaced " + old.SerialNumber);
			OpenQA(v, s.InstallId, "Opened by the swap");
			return s.InstallServiceId;
		}

		/// <summary>Gives the vehicle's install another install type. The new service's id, null when refused.</summary>
		public long? ChangeDiagnostics(User u, LinkRecord link)
		{
			var v = Vehicle(link?.ConfiguredDevice?.SelectedVehicle?.Id);
			var d = Device(link?.ConfiguredDevice?.SelectedDevice?.Id);
			var t = InstallType(link?.InstallType?.InstallTypeId);
			if (v == null || d == null || t == null || v.LinkedDeviceID?.ToString() != d.Id) return null;
			v.InstallTypeId = t.InstallTypeId;
			return Record(v, 4, Guid.Parse(u.UserId), d.SerialNumber, t.Name).InstallServiceId;
		}

		/// <summary>Frees the vehicle and its device. False when the vehicle holds no device.</summary>
		public bool Unlink(Vehicle v, Guid performedBy)
		{
			var d = Device(v.LinkedDeviceID?.ToString());
			if (d == null) return false;
			d.LinkedUnitID = null;
			v.LinkedDeviceID = null; v.DeviceSerialNumber = null; v.LinkedDate = null; v.InstallTypeId = null;
			Record(v, 2, performedBy, d.SerialNumber, null);
			return true;
		}

		/// <summary>Opens a QA on the vehicle's latest install; null when it has none.</summary>
		public QARecord StartQA(Vehicle v)
		{
			var last = ServicesOf(v.Id).OrderBy(s => s.InstallServiceId).LastOrDefault();
			return last == null ? null : OpenQA(v, last.InstallId, "Started by the installer");
		}

		static bool FreeFor(Device d, Vehicle v) => d.LinkedUnitID == null || d.LinkedUnitID.ToString() == v.Id;

		void Attach(Vehicle v, Device d, InstallTypeRecord t)
		{
			v.LinkedDeviceID = long.Parse(d.Id);
			v.DeviceSerialNumber = d.SerialNumber;
			v.LinkedDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
			v.InstallTypeId = t.InstallTypeId;
			d.LinkedUnitID = uint.Parse(v.Id);
		}

		static DateTime Now => new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);

		/// <summary>Adds a service to the vehicle's records; an Install starts a new install, the others continue the latest.</summary>
		Models.InstallService Record(Vehicle v, int type, Guid by, string serial, string notes)
		{
			var all = Services.Values.SelectMany(l => l).ToList();
			var last = ServicesOf(v.Id).OrderBy(s => s.InstallServiceId).LastOrDefault();
			var s = new Models.InstallService
			{
				InstallServiceId = all.Select(x => x.InstallServiceId).DefaultIfEmpty().Max() + 1,
				InstallId = type == 1 || last == null ? all.Select(x => x.InstallId).DefaultIfEmpty().Max() + 1 : last.InstallId,
				InstallServiceTypeId = type,
				InstallServiceType = ServiceTypes[type],
				PerformedOn = Now,
				PerformedBy = by,
				SerialNumber = serial,
				ServiceNotes = notes
			};
			if (!Services.ContainsKey(v.Id)) Services[v.Id] = new List<Models.InstallService>();
			Services[v.Id].Add(s);
			return s;
		}

		QARecord OpenQA(Vehicle v, long installId, string notes)
		{
			var q = new QARecord
			{
				QAId = QAs.Values.SelectMany(l => l).Select(x => x.QAId).DefaultIfEmpty().Max() + 1,
				InstallId = installId,
				Status = QAStatus.Open,
				OpenedOn = Now,
				Notes = notes
			};
			if (!QAs.ContainsKey(v.Id)) QAs[v.Id] = new List<QARecord>();
			QAs[v.Id].Add(q);
			return q;
		}

		public List<DozukiGuideSearchResult> SearchGuides(string text) =>
			Guides.Where(g => (g.Title ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)
				|| (g.Subject ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
	}
}
