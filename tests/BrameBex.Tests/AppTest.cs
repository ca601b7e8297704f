using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BrameBex.Host;
using BrameBex.InstallService;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrameBex.Tests
{
    /// <summary>
    /// Each test gets the install service stand-in on a free port with fresh seed data, a fresh
    /// data folder, and a new App started through the host's platform classes.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        protected readonly string BaseUrl;
        readonly WebApplication service;
        string serviceToken;

        protected AppTest()
        {
            // A data folder that does not exist yet, as on a first start.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Directory.CreateTempSubdirectory().FullName, "data"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("BRAMEBEX_BASE_URL", BaseUrl);
            service = InstallServiceApp.Build(new[] { "--urls", BaseUrl, "--Logging:LogLevel:Default=Warning" });
            service.StartAsync().Wait();
            Platform.Init();
            DozukiApiClient.BaseUrl = BaseUrl + "/dozuki/api/2.0";
            Platform.StartApp();
            Platform.Invoke(Util.SetCultureAndLanguage);
        }

        public void Dispose()
        {
            // The app leaves the screen, as when the phone closes it: the next start shows its pages anew.
            Platform.Invoke(() => Application.Current.MainPage = new ContentPage());
            Platform.RunUntilIdle();
            Assert.Empty(Platform.Errors);
            service.StopAsync().Wait();
        }

        protected static Page Shown => Platform.ShownPage;

        protected static string LastAlert => Platform.Alerts.LastOrDefault()?.Message;

        protected static T Named<T>(string name) => Platform.Invoke(() => Shown.FindByName<T>(name));

        protected static object Property(string key) =>
            Platform.Invoke(() => Application.Current.Properties.TryGetValue(key, out var value) ? value : null);

        static string TextOf(object element) => element.GetType().GetProperty("Text")?.GetValue(element) as string;

        /// <summary>The toolbar item, table cell, list row or view on the shown page with this text.</summary>
        protected static Element Find(string text) => Platform.Invoke(() =>
        {
            var pages = Platform.ShownPages();
            var page = pages.Last();
            return pages.SelectMany(p => p.ToolbarItems).Cast<Element>()
                .Concat(Platform.FindAll<TableView>(page).SelectMany(t => t.Root.SelectMany(section => section)))
                .Concat(Platform.FindAll<ListView>(page).SelectMany(l => l.TemplatedItems))
                .Concat(Platform.FindAll<Element>(page))
                .FirstOrDefault(e => TextOf(e) == text);
        });

        protected static void Tap(string text) => Assert.True(Platform.Tap(Find(text) ?? throw new Exception("nothing shows " + text)));

        protected static void Type(string name, string text) => Assert.True(Platform.Type(Named<Element>(name), text));

        protected static void SignIn(string username = "installer", string password = "install123")
        {
            Type("usernameEntry", username);
            Type("passwordEntry", password);
            Tap(resx.AppResources.SignInText);
        }

        /// <summary>Asks the service directly, with a session of its own.</summary>
        protected T Get<T>(string path)
        {
            if (serviceToken == null)
            {
                var login = new StringContent("{\"username\":\"installer\",\"password\":\"install123\"}", Encoding.UTF8, "application/json");
                serviceToken = JsonConvert.DeserializeObject<Models.JWTToken>(http.PostAsync(BaseUrl + "/api/login", login).Result.Content.ReadAsStringAsync().Result).SessionId;
            }
            return JsonConvert.DeserializeObject<T>(http.GetStringAsync(BaseUrl + path + "/" + serviceToken).Result);
        }

        protected Models.Vehicle Vehicle(string id) => Get<Models.Vehicle>("/api/vehicle/" + id);

        /// <summary>Waits for what the app sends without awaiting it.</summary>
        protected static void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
