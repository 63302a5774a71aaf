/*
 * Runs the kiosk's start-up after a passed licence check against the MQTT broker, token exchange
 * and Graph servers held by TestSetup. It checks three things: that start-up finishes, the alert
 * popups while the broker is down or the network is lost, and a door relay opened by a chat
 * command from the called staff member. PassLicence builds the container, plants the signed-in
 * tokens and invokes the private licence callback. Ready polls until start-up has finished. Stop
 * runs in finally, so the root page, the container and the printer host process end even when an
 * assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CommunityToolkit.Mvvm.Messaging;
using GarreNex.AzureAPI.ACS;
using GarreNex.AzureAPI.Identity;
using GarreNex.Store;
using GarreNex.Utils;
using GarreNex.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using Xunit;
using static GarreNex.Tests.HomeAndCallTests;

namespace GarreNex.Tests
{
    /// <summary>Start-up after the licence check, its alerts and the door relay, against the backend stand-in.</summary>
    [Collection("Kiosk")]
    public class BackendTests
    {
        /// <summary>
        /// The licence key is also part of the MQTT topic chat/{Licence}/incoming that the door
        /// test publishes on.
        /// </summary>
        const string Licence = "licence-under-test";

        /// <summary>
        /// Settings that need no app token: no registration, the local directory, and the user id of every staff
        /// member and directory entry known.
        /// </summary>
        static void NoAppToken(XElement settings)
        {
            settings.Element("ShowRegistration")!.Value = "false";
            settings.Element("DirectoryLookupConnection")!.Value = "local";
            // The first Contact element's sipaddress entries are the staff, and the first two get
            // the ids that the Graph and call checks look for. With fewer than two entries, the
            // indexing throws.
            var staff = settings.Element("Contacts")!.Element("Contact")!.Elements("sipaddress").ToList();
            staff[0].SetAttributeValue("userId", "user-reception");
            staff[1].SetAttributeValue("userId", "user-backoffice");
            // The local directory file is edited as well. Each contact's userId is built from its
            // lower-cased displayName, so Reception becomes user-reception.
            Kiosk.Edit(Path.Combine(DataValues.ProgramDataFilePath, DataValues.LocalDirLookUpFileName), directory =>
            {
                foreach (var contact in directory.Elements("contact"))
                    contact.SetAttributeValue("userId", "user-" + contact.Attribute("displayName")!.Value.ToLower());
            });
        }

        /// <summary>
        /// Builds an MSAL AuthenticationResult for the account user-kiosk that stays valid for an
        /// hour. Only the token string varies between calls.
        /// </summary>
        static AuthenticationResult SignIn(string token) => new AuthenticationResult(token, false, "user-kiosk",
            DateTimeOffset.Now.AddHours(1), DateTimeOffset.Now.AddHours(1), "tenant-kiosk", null, null, new[] { "scope" }, Guid.Empty);

        /// <summary>The kiosk signed in, its licence check passed: start-up begins.</summary>
        static async Task<(ServiceProvider, RootPageViewModel)> PassLicence(Action<XElement>? settings = null)
        {
            // The printer variables are set first, because start-up launches the printer host,
            // which inherits them.
            FnHelpersTests.UsePrinter();
            // Loads an empty tenant, so the subscription and chat the tests count later are ones
            // this start-up created.
            TestSetup.LoadGraph(new JObject());
            var services = await Kiosk.Services(r => { NoAppToken(r); settings?.Invoke(r); });
            var identity = services.GetRequiredService<DelegateIdentity>();
            // Both delegate tokens are planted directly. Ready later expects the ACS one to have
            // been exchanged for a token starting with "teams.".
            identity.authResultAcsScope = SignIn("acs-user-token");
            identity.authResultGraphScope = SignIn("graph-user-token");
            var root = services.GetRequiredService<RootPageViewModel>();

            var licence = services.GetRequiredService<LicenseStore>();
            licence.LicenseKey = Licence;
            // onLicenseCompleted is a private Action<bool, string> field. The test reads it by
            // reflection and invokes it with true and an empty message to report a passed check,
            // which is what starts start-up.
            var completed = (Action<bool, string>)typeof(LicenseStore).GetField(nameof(LicenseStore.onLicenseCompleted), BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(licence)!;
            completed(true, string.Empty);
            return (services, root);
        }

        /// <summary>Start-up has run to its end: the Teams token and the chat subscription are in (both come after MQTT's connection), and the alerts have closed.</summary>
        static Task Ready(ServiceProvider services, RootPageViewModel root)
        {
            var manager = services.GetRequiredService<CallChatManager>();
            // Polls through Until. The subscription id counts only once it parses as an int, so a
            // null or empty id does not count. Enabled buttons with no modal show that the
            // initialising popup has gone.
            return Until(() => manager.CurrentAcsTeamsToken?.StartsWith("teams.") == true && int.TryParse(manager.CurrentChatSubscriptionID, out _)
                               && root.IsEnabledButtons && root.CurrentModalViewModel == null);
        }

        /// <summary>Ends the kiosk: the root page first, and with it the settings watcher start-up started (the app's restart cannot run here).</summary>
        static void Stop(ServiceProvider services, RootPageViewModel root)
        {
            root.Dispose();
            services.Dispose();
            // The printer host is a separate process that the container does not end, so it is
            // killed here. dymoProcess is null if the host never started.
            DataValues.dymoProcess?.Kill();
        }

        [Fact]
        public async Task StartUpRunsToItsEndAndFreesTheButtons()
        {
            var (services, root) = await PassLicence();
            try
            {
                // Right after the licence passes, the initialising popup is up and the buttons
                // stay disabled until Ready's conditions hold.
                Assert.Equal("GarreNexV4 Initialising", Assert.IsType<PopupViewModel>(root.CurrentModalViewModel).Header);
                Assert.False(root.IsEnabledButtons);

                await Ready(services, root);
                // The printer host process launched during start-up must still be running.
                Assert.False(DataValues.dymoProcess!.HasExited);
                var manager = services.GetRequiredService<CallChatManager>();
                // The Teams token must be exactly the one TestSetup.TokenExchange issued for
                // user-kiosk, the account that SignIn uses.
                Assert.Equal(TestSetup.TokenExchange.TeamsTokens["user-kiosk"], manager.CurrentAcsTeamsToken);
                // Exactly one Graph subscription exists, and its id is the one the manager holds.
                var subscription = Assert.Single(TestSetup.Graph.Snapshot()["subscriptions"]!);
                Assert.Equal(manager.CurrentChatSubscriptionID, (string?)subscription["id"]);
                Assert.Contains("kiosk@reception-demo.example-sessionx", await TestSetup.Broker.ClientIdsAsync());
                // With DirectoryLookupConnection set to local, the default contacts come from the
                // edited local file, in name order.
                Assert.Equal(new[] { "Facilities", "Reception" }, root.DefaultDirContacts.Select(c => c.displayName));
            }
            finally
            {
                Stop(services, root);
            }
        }

        [Fact]
        public async Task TheAlertsBlockTheScreenUntilTheBrokerIsBackAndNoInternetIsNotReplaced()
        {
            var (services, root) = await PassLicence();
            try
            {
                await Ready(services, root);

                // Stopping the broker must raise the service-unavailable popup and disable the
                // buttons again.
                await TestSetup.Broker.StopAsync();
                await Until(() => root.CurrentModalViewModel is PopupViewModel);
                Assert.Contains("Could not connect Mqtt Broker", ((PopupViewModel)root.CurrentModalViewModel).Detail);
                Assert.StartsWith("The service is not available at the moment.", ((PopupViewModel)root.CurrentModalViewModel).Detail);
                Assert.False(root.IsEnabledButtons);

                // Once the broker is back, Ready's conditions must hold again: the popup closes
                // and the buttons come back.
                await TestSetup.Broker.StartAsync();
                await Ready(services, root);

                // Losing the network opens its popup at once, without any polling.
                root.IsConnectedNetwork = false;
                var noInternet = Assert.IsType<PopupViewModel>(root.CurrentModalViewModel);
                Assert.EndsWith("No Internet Connection", noInternet.Detail);
                // A later NoTeamsToken alert must not replace the no-internet popup, so the same
                // instance stays the modal.
                StrongReferenceMessenger.Default.Send(new AlertMessage(new AlertMessage.AlertMessageOpenResult(AlertMessage.AlertMessageType.NoTeamsToken, DataValues.startFetching)));
                Assert.Same(noInternet, root.CurrentModalViewModel);
            }
            finally
            {
                // The broker is also restarted here, so a failure between the stop and the start
                // does not leave it down for the next test.
                await TestSetup.Broker.StartAsync();
                Stop(services, root);
            }
        }

        [Fact]
        public async Task TheCalledStaffMembersOpenCommandOpensTheDoorAndIsAnswered()
        {
            // Binding port 0 lets the system pick a free port. That port is released and then
            // reused for the HttpListener relay.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var relay = new HttpListener();
            relay.Prefixes.Add($"http://127.0.0.1:{port}/");
            relay.Start();
            int opened = 0;
            // Runs unawaited for the rest of the test and answers each request with an empty
            // response. The count uses Interlocked because it runs on another thread.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var context = await relay.GetContextAsync();
                    Interlocked.Increment(ref opened);
                    context.Response.Close();
                }
            });

            // Points the first relay's web service URL at the local listener.
            var (services, root) = await PassLicence(r =>
                r.Element("OpenRelays")!.Element("OpenRelay")!.Element("webservice")!.SetAttributeValue("url", $"http://127.0.0.1:{port}/relay/1/on"));
            try
            {
                await Ready(services, root);
                var manager = services.GetRequiredService<CallChatManager>();
                // GoHome, ClickReception and CallTo come from HomeAndCallTests. Here the kiosk
                // calls the reception staff member.
                ClickReception(GoHome(services));
                await Until(() => CallTo(manager, "user-reception") != null);
                var call = CallTo(manager, "user-reception")!;
                call.RemoteAnswers();
                var callScreen = (CallViewModel)((LayoutViewModel)services.GetRequiredService<NavigationStore>().CurrentViewModel).ContentViewModel;

                string topic = $"chat/{Licence}/incoming";
                // Two commands arrive on the licence's incoming topic. The first is from a user
                // who is not in the call, the second from the called user-reception, and only the
                // second may open the door.
                await TestSetup.Broker.PublishAsync(topic, "chat::user-stranger_split_content::<p> Open Door 1 </p>");
                await TestSetup.Broker.PublishAsync(topic, "chat::user-reception_split_content::<p> Open Door 1 </p>");

                // The relay must be hit exactly once, and the call screen must show the door
                // opening.
                await Until(() => opened == 1 && callScreen.IsShowOpeningDoor);
                // The reply the kiosk sends to the chat is the trimmed text of
                // DoorCommandAnswer.txt in ProgramDataFilePath.
                string answer = File.ReadAllText(Path.Combine(DataValues.ProgramDataFilePath, "DoorCommandAnswer.txt")).Trim();
                await Until(() => TestSetup.Graph.Snapshot()["chats"]!.SelectMany(c => c["messages"]!).Any(m => (string?)m["body"]!["content"] == answer));
                var chat = Assert.Single(TestSetup.Graph.Snapshot()["chats"]!);
                // The reply goes into a single chat whose members are the kiosk account and the
                // caller.
                Assert.Equal(new[] { "user-kiosk", "user-reception" }, chat["members"]!.Values<string>());
                // A further half-second wait gives a late request from the first message the
                // chance to show up in the count.
                await Task.Delay(500);
                Assert.Equal(1, opened);

                // Hanging up must clear the active contact's call flag before Stop runs.
                call.RemoteHangsUp();
                await Until(() => !manager.ActiveContact.isActiveCall);
            }
            finally
            {
                Stop(services, root);
            }
        }
    }
}
