/*
 * Drives visitor registration, pre-registration, checkout and directory lookup against a Graph
 * tenant that is built here as JSON and loaded into TestSetup.Graph. Tenant describes the staff
 * users, a reception group whose site holds the Visitors and PreRegisteredVisitors lists, and a
 * second group. SignedIn loads that tenant, builds the container and plants the app and delegate
 * tokens before any page is opened. Tests open pages through the home buttons, fill in fields as
 * the views would, then read the lists back with List to see what the kiosk wrote. Every time is
 * set relative to now, so the same rows fall in or out of each filter whenever the tests run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using GarreNex.AzureAPI.ACS;
using GarreNex.AzureAPI.Graph;
using GarreNex.AzureAPI.Identity;
using GarreNex.Models;
using GarreNex.Models.AzureApi;
using GarreNex.Services;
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
    [Collection("Kiosk")]
    public class GraphJobsTests
    {
        /// <summary>
        /// Gives a round-trip ("o") time that lies the span before now. A negative span gives a
        /// future time, as for the appointment two hours ahead.
        /// </summary>
        static string Ago(TimeSpan time) => DateTime.Now.Subtract(time).ToString("o");

        /// <summary>
        /// In this Graph user shape, mail and userPrincipalName are the same address.
        /// </summary>
        static JObject User(string id, string name, string mail, string job = "") =>
            new JObject { ["id"] = id, ["displayName"] = name, ["userPrincipalName"] = mail, ["mail"] = mail, ["jobTitle"] = job };

        /// <summary>
        /// The id is written both on the list item and inside its fields.
        /// </summary>
        static JObject Item(string id, JObject fields)
        {
            fields["id"] = id;
            return new JObject { ["id"] = id, ["fields"] = fields };
        }

        /// <summary>
        /// The email is the lower-cased first name at a fixed domain. For a visitor who is still
        /// in, CheckOutDateTime is left out entirely rather than set to null.
        /// </summary>
        static JObject Visitor(string id, string first, string last, string checkIn, string? checkOut = null)
        {
            var fields = new JObject { ["FirstName"] = first, ["LastName"] = last, ["Email"] = first.ToLower() + "@acme.example", ["CheckInDateTime"] = checkIn };
            if (checkOut != null) fields["CheckOutDateTime"] = checkOut;
            return Item(id, fields);
        }

        /// <summary>
        /// A pre-registered row carries its appointment time and the host's address in
        /// PersonToInformAboutVisit.
        /// </summary>
        static JObject Expected(string id, string first, string last, string company, string host, string appointment) =>
            Item(id, new JObject
            {
                ["FirstName"] = first, ["LastName"] = last, ["Company"] = company, ["Email"] = first.ToLower() + "@acme.example",
                ["PersonToInformAboutVisit"] = host, ["AppointmentDateTime"] = appointment,
            });

        /// <summary>The tenant: staff, the reception group whose site holds the visitor lists, and a second group.</summary>
        static JObject Tenant(bool withCleo = true)
        {
            // Visitor 1 checked in an hour ago and is still in, 2 has checked out, 3 checked in
            // three days ago, and 4 half an hour ago. The checkout tests expect only 1 and 4 to be
            // offered.
            var visitors = new JArray(
                Visitor("1", "Ann", "Lee", Ago(TimeSpan.FromHours(1))),
                Visitor("2", "Bob", "Ray", Ago(TimeSpan.FromHours(2)), Ago(TimeSpan.FromHours(1))),
                Visitor("3", "Carla", "Old", Ago(TimeSpan.FromDays(3))));
            // Passing withCleo as false rebuilds the tenant without visitor 4. The failed-checkout
            // test uses this to make that row vanish after it has been listed.
            if (withCleo) visitors.Add(Visitor("4", "Cleo", "Stone", Ago(TimeSpan.FromMinutes(30))));
            return new JObject
            {
                ["users"] = new JArray(
                    User("user-reception", "Reception", "reception@reception-demo.example", "Front desk"),
                    User("user-backoffice", "Back Office", "backoffice@reception-demo.example"),
                    User("user-security", "Sam Security", "security@reception-demo.example", "Security"),
                    User("user-obrien", "Pat O'Brien", "o'brien@reception-demo.example")),
                ["groups"] = new JArray(
                    new JObject
                    {
                        ["id"] = "group-reception", ["displayName"] = "Reception", ["members"] = new JArray("user-security", "user-reception"),
                        ["site"] = new JObject
                        {
                            ["id"] = "site-reception", ["name"] = "Reception",
                            ["lists"] = new JArray(
                                new JObject { ["id"] = "list-visitors", ["displayName"] = "Visitors", ["items"] = visitors },
                                new JObject
                                {
                                    ["id"] = "list-prereg", ["displayName"] = "PreRegisteredVisitors",
                                    ["items"] = new JArray(
                                        Expected("11", "Dana", "Fox", "Acme", "reception@reception-demo.example", Ago(TimeSpan.FromHours(-2))),
                                        Expected("12", "Eve", "Past", "Acme", "reception@reception-demo.example", Ago(TimeSpan.FromDays(5))))
                                }),
                        },
                    },
                    new JObject { ["id"] = "group-facilities", ["displayName"] = "Facilities", ["members"] = new JArray("user-backoffice") }),
            };
        }

        /// <summary>
        /// Reads one list's items from the first group's site in a fresh snapshot, so it reflects
        /// what the kiosk has written.
        /// </summary>
        static JToken List(string id) =>
            TestSetup.Graph.Snapshot()["groups"]![0]!["site"]!["lists"]!.Single(l => (string?)l["id"] == id)["items"]!;

        /// <summary>The kiosk as it runs after its start: tokens fetched as AppIdentity and DelegateIdentity keep them.</summary>
        static async Task<ServiceProvider> SignedIn(Action<XElement>? settings = null)
        {
            TestSetup.LoadGraph(Tenant());
            var services = await Kiosk.Services(settings);
            // GetService may return null here, and then only the delegate token is planted.
            var appIdentity = services.GetService<AppIdentity>();
            if (appIdentity != null) appIdentity.CurrentAppToken = "app-token";
            services.GetRequiredService<DelegateIdentity>().authResultGraphScope = new AuthenticationResult(
                "graph-token", false, "user-kiosk", DateTimeOffset.Now.AddHours(1), DateTimeOffset.Now.AddHours(1),
                "tenant", null, null, new[] { "Chat.ReadWrite" }, Guid.Empty);
            return services;
        }

        /// <summary>
        /// Runs a home button's command and returns the page inside the new layout. The casts throw
        /// if the page is of another type.
        /// </summary>
        static T Open<T>(IServiceProvider services, MenuHomeSelectionItem item) where T : BaseViewModel
        {
            item.Command.Execute(null);
            return (T)((LayoutViewModel)services.GetRequiredService<NavigationStore>().CurrentViewModel).ContentViewModel;
        }

        /// <summary>
        /// Holds only while the current layout contains this same home instance.
        /// </summary>
        static bool AtHome(IServiceProvider services, HomeViewModel home) =>
            ((LayoutViewModel)services.GetRequiredService<NavigationStore>().CurrentViewModel).ContentViewModel == home;

        [Fact]
        public async Task AnIncompleteOrMalformedRegistrationIsRefusedAndNothingIsAdded()
        {
            using var services = await SignedIn();
            var registration = Open<RegistrationViewModel>(services, GoHome(services).registerItem);
            await Until(() => registration.TextInputIsEnabled);
            RegistrationField Field(string name) => registration.RegistrationFields.Single(f => f.name == name);
            Field("FirstName").FieldValue = "Ann";
            Field("LastName").FieldValue = "Lee";
            Field("Email").FieldValue = "ann@acme.example";
            // A whitespace-only last name must be flagged by the first submit.
            Field("LastName").FieldValue = " ";
            registration.AcceptedChecked(Field("NDA"));

            registration.SubmitRegister();
            Assert.True(Field("LastName").HasErrors);
            Field("LastName").FieldValue = "Lee";
            // The second attempt has a valid name but a malformed address, which must give the
            // single error Invalid Email.
            Field("Email").FieldValue = "not-an-email";
            registration.SubmitRegister();
            Assert.Equal("Invalid Email.", Field("Email").GetErrors("FieldValue")!.Cast<string>().Single());
            Field("Email").FieldValue = "ann@acme.example";
            // The third attempt has every field valid but the NDA refused.
            registration.NotAcceptedChecked(Field("NDA"));
            registration.SubmitRegister();

            // Half a second later there is still no popup and the Visitors list still has its four
            // rows, so none of the three submits reached Graph.
            await Task.Delay(500);
            Assert.Null(services.GetRequiredService<ModalNavigationStore>().CurrentModalViewModel);
            Assert.Equal(4, List("list-visitors").Count());
        }

        [Fact]
        public async Task ARegisteredVisitorIsAddedTheHostIsMessagedTheBadgePrintedAndHomeShown()
        {
            // The printer variables are set before SignedIn so that the host the kiosk starts
            // inherits them.
            string badges = FnHelpersTests.UsePrinter();
            using var services = await SignedIn();
            try
            {
                var home = GoHome(services);
                var registration = Open<RegistrationViewModel>(services, home.registerItem);
                await Until(() => registration.TextInputIsEnabled);
                RegistrationField Field(string name) => registration.RegistrationFields.Single(f => f.name == name);
                Field("FirstName").FieldValue = "Ann";
                Field("LastName").FieldValue = "Lee";
                Field("Email").FieldValue = "ann@acme.example";
                Field("Company").FieldValue = "Acme";
                // The host is picked as the view would, by handing the contact for user-security
                // to the page.
                registration.PersonToVisitSelectionChanged(new VideoContact { userId = "user-security", displayName = "Sam Security" });
                registration.AcceptedChecked(Field("NDA"));

                registration.SubmitRegister();
                // Submitting adds a fifth row to Visitors. It holds the typed fields, the host's
                // display name in PersonToVisit, "accept" for the NDA and a check-in time.
                await Until(() => List("list-visitors").Count() == 5);
                var added = List("list-visitors").Last()["fields"]!;
                Assert.Equal("Ann", (string?)added["FirstName"]);
                Assert.Equal("Acme", (string?)added["Company"]);
                Assert.Equal("Sam Security", (string?)added["PersonToVisit"]);
                Assert.Equal("accept", (string?)added["NDA"]);
                Assert.NotNull(added["CheckInDateTime"]);

                await Until(() => TestSetup.Graph.Snapshot()["chats"]!.Any());
                var chat = TestSetup.Graph.Snapshot()["chats"]![0]!;
                // The host is messaged in a new chat whose members are the kiosk account and the
                // chosen host.
                Assert.Equal(new[] { "user-kiosk", "user-security" }, chat["members"]!.Values<string>());
                Assert.Equal("Ann Lee has arrived at reception and is waiting for you.", (string?)chat["messages"]![0]!["body"]!["content"]);

                await Until(() => Directory.GetFiles(badges).Any());
                string badge = File.ReadAllText(Directory.GetFiles(badges).Single());
                // The badge file shows the first name after a "Name :" prefix, together with the
                // header line.
                Assert.Contains("lblFirstName: Name : Ann", badge);
                Assert.Contains("lblHeader: RECEPTION-DEMO - Visitor Registration", badge);

                // The page returns home by itself after a delay, so the test waits five seconds
                // before it starts polling.
                await Task.Delay(5000);
                await Until(() => AtHome(services, home));
            }
            finally
            {
                DataValues.dymoProcess?.Kill();
            }
        }

        [Fact]
        public async Task APreRegisteredVisitorIsFoundPrintedAndTheirHostCalled()
        {
            string badges = FnHelpersTests.UsePrinter();
            // The call timeout is cut to one second.
            using var services = await SignedIn(r => r.Element("CallTimeoutInSeconds")!.Value = "1");
            try
            {
                var calls = services.GetRequiredService<CallChatManager>();
                // The call client and a Teams token are set up here so that the host call can be
                // placed.
                await calls.createCallClient();
                calls.CurrentAcsTeamsToken = "acs-teams-token";
                var home = GoHome(services);
                var preRegistration = Open<RegistrationViewModel>(services, home.preRegisterItem);
                await Until(() => preRegistration.TextInputIsEnabled);

                // A search by surname finds row 11 alone. A search by company must also give one
                // row, because row 12 is in the past.
                preRegistration.PreRegTextInput = "fox";
                await Until(() => preRegistration.FilterGraphPreRegVisitors?.Count == 1);
                preRegistration.PreRegTextInput = "acme";
                await Task.Delay(500);
                var found = Assert.Single(preRegistration.FilterGraphPreRegVisitors!);
                Assert.Equal("Dana Fox, Company: Acme", found.fields.TitleCompany);

                // The pick, as the view makes it.
                preRegistration.PreRegPopupSelectionChanged();
                RegistrationField Field(string name) => preRegistration.RegistrationFields.Single(f => f.name == name);
                // Copies the found row into the form, including the host address that decides whom
                // to call.
                preRegistration.SelectedPreRegVisitor = found;
                Field("FirstName").FieldValue = found.fields.FirstName;
                Field("LastName").FieldValue = found.fields.LastName;
                Field("Company").FieldValue = found.fields.Company;
                Field("Email").FieldValue = found.fields.Email;
                Field("PersonToInformAboutVisit").FieldValue = found.fields.PersonToInformAboutVisit;

                // Submitting prints the badge and then calls the host. The host's address resolves
                // to user-reception, which the call's remote Teams participant must carry.
                preRegistration.SubmitRegister();
                await Until(() => Directory.GetFiles(badges).Any());
                Assert.Contains("lblFirstName: Name : Dana", File.ReadAllText(Directory.GetFiles(badges).Single()));
                await Task.Delay(3000);
                await Until(() => calls.directCallAgentGroup?.DirectCallAgent?.Calls.Any() == true);
                var call = calls.directCallAgentGroup!.DirectCallAgent.Calls.Single();
                Assert.Equal("user-reception", ((Azure.Communication.Calling.WindowsClient.MicrosoftTeamsUserCallIdentifier)call.RemoteParticipants[0].Identifier).UserId);
                await Until(() => AtHome(services, home));
            }
            finally
            {
                DataValues.dymoProcess?.Kill();
            }
        }

        [Fact]
        public async Task CheckingOutListsTheVisitorsStillInAndStampsThePickedOne()
        {
            using var services = await SignedIn();
            var home = GoHome(services);
            var checkout = Open<CheckoutViewModel>(services, home.checkoutItem);
            await Until(() => checkout.TextInputIsEnabled);

            // Bob has left and Carla came in days ago: the list holds only those still in today.
            checkout.TextInput = "o";
            await Until(() => checkout.FilterCheckoutVisitors?.Count > 0);
            // A short pause lets any later filter pass settle before the single result is read.
            await Task.Delay(300);
            Assert.Equal("Cleo", Assert.Single(checkout.FilterCheckoutVisitors!).fields.FirstName);
            checkout.TextInput = "ann";
            await Until(() => checkout.FilterCheckoutVisitors?.FirstOrDefault()?.fields.FirstName == "Ann");
            var ann = Assert.Single(checkout.FilterCheckoutVisitors!);
            Assert.Equal("Ann Lee", ann.fields.Title);

            // The pick, as the view makes it.
            checkout.SelectedVisitor = ann;
            // The text box is set to the picked visitor's title, as the view does after a pick.
            checkout.TextInput = ann.fields.Title;
            checkout.SubmitCheckout();
            // Only row 0, the picked visitor, gets a CheckOutDateTime. Row 3, the other visitor
            // still in, stays without one.
            await Until(() => List("list-visitors")[0]!["fields"]!["CheckOutDateTime"] != null);
            Assert.Null(List("list-visitors")[3]!["fields"]!["CheckOutDateTime"]);
            // The page then returns home by itself.
            await Task.Delay(2000);
            await Until(() => AtHome(services, home));
        }

        [Fact]
        public async Task AFailedCheckOutShowsTheErrorAndKeepsTheVisitor()
        {
            using var services = await SignedIn();
            var checkout = Open<CheckoutViewModel>(services, GoHome(services).checkoutItem);
            await Until(() => checkout.TextInputIsEnabled);
            checkout.TextInput = "cleo";
            await Until(() => checkout.FilterCheckoutVisitors?.Count == 1);
            var cleo = checkout.FilterCheckoutVisitors![0];
            // The tenant is replaced by one without visitor 4 after that visitor was listed, so
            // stamping the checkout fails.
            TestSetup.LoadGraph(Tenant(withCleo: false));

            checkout.SelectedVisitor = cleo;
            checkout.TextInput = cleo.fields.Title;
            checkout.SubmitCheckout();
            // The error shows on the page, the pick is kept and a closable popup opens.
            await Until(() => checkout.IsShowError);
            Assert.Equal("* You could not be checked out. Please try again.", checkout.ErrorForm);
            Assert.Same(cleo, checkout.SelectedVisitor);
            var popup = Assert.IsType<PopupViewModel>(services.GetRequiredService<ModalNavigationStore>().CurrentModalViewModel);
            Assert.True(popup.IsShowCloseButton);
        }

        [Fact]
        public async Task TheVisitorListsAreFetchedWhateverTheMachinesCulture()
        {
            using var services = await SignedIn();
            var culture = CultureInfo.CurrentCulture;
            // A Thai machine writes dates in the Buddhist era, with its own names for AM and PM.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            // Both searches must still find their single match under this culture. The finally
            // restores the previous culture even when an assertion fails.
            try
            {
                var preRegistration = Open<RegistrationViewModel>(services, GoHome(services).preRegisterItem);
                await Until(() => preRegistration.TextInputIsEnabled);
                preRegistration.PreRegTextInput = "fox";
                await Until(() => preRegistration.FilterGraphPreRegVisitors?.Count == 1);
                var checkout = Open<CheckoutViewModel>(services, GoHome(services).checkoutItem);
                await Until(() => checkout.TextInputIsEnabled);
                checkout.TextInput = "ann";
                await Until(() => checkout.FilterCheckoutVisitors?.Count == 1);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// "local" reads the local file. "teams" with no scope lists every tenant user. "teams"
        /// scoped to Reception lists only that group's members. Each comes back sorted by display
        /// name.
        /// </summary>
        [Theory]
        [InlineData("local", "", new[] { "Facilities", "Reception" })]
        [InlineData("teams", "", new[] { "Back Office", "Pat O'Brien", "Reception", "Sam Security" })]
        [InlineData("teams", "Reception", new[] { "Reception", "Sam Security" })]
        public async Task TheDirectoryIsReadFromItsSourceInNameOrder(string source, string scope, string[] names)
        {
            using var services = await SignedIn(r =>
            {
                r.Element("ShowRegistration")!.Value = "false";
                r.Element("DirectoryLookupConnection")!.Value = source;
                r.Element("GarreNexSearchScope")!.Value = scope;
            });
            var directory = services.GetRequiredService<DirLookUpStore>();
            directory.startFetchDefaultWorker(TimeSpan.Zero, services.GetRequiredService<SettingStore>());
            // The worker sets CurrentFetchingStatus to "done" once it has finished.
            await Until(() => directory.CurrentFetchingStatus == "done");
            Assert.Equal(names, directory.DefaultDirContacts.Select(c => c.displayName));
            if (source == "teams")
                Assert.All(directory.DefaultDirContacts, c => Assert.Equal(c.id, c.userId));
            // The worker is disposed by hand, before the container is.
            directory.Dispose();
        }

        [Fact]
        public async Task AnUnknownSearchScopeIsReportedAsAFetchError()
        {
            using var services = await SignedIn(r =>
            {
                r.Element("ShowRegistration")!.Value = "false";
                // No group in the tenant has this name, so the fetch must end in an error status
                // that names it.
                r.Element("GarreNexSearchScope")!.Value = "Visitors Desk";
            });
            var directory = services.GetRequiredService<DirLookUpStore>();
            directory.startFetchDefaultWorker(TimeSpan.Zero, services.GetRequiredService<SettingStore>());
            await Until(() => directory.CurrentFetchingStatus?.StartsWith(DataValues.errorFetching) == true);
            Assert.Equal("Error Fetching - No Visitors Desk Group in Azure Directory.", directory.CurrentFetchingStatus);
            directory.Dispose();
        }

        [Fact]
        public async Task TheContactsUserIdsAreLookedUpByAddress()
        {
            TestSetup.LoadGraph(Tenant());
            // Lookup is by address. The apostrophe address must resolve, an unknown address gives
            // null, and an empty token also gives null.
            Assert.Equal("user-reception", await GraphApiHelper.GetUserIDAsync("app-token", "reception@reception-demo.example"));
            Assert.Equal("user-obrien", await GraphApiHelper.GetUserIDAsync("app-token", "o'brien@reception-demo.example"));
            Assert.Null(await GraphApiHelper.GetUserIDAsync("app-token", "nobody@reception-demo.example"));
            Assert.Null(await GraphApiHelper.GetUserIDAsync("", "reception@reception-demo.example"));
        }
    }
}
