/*
 * Drives the kiosk's home menu and its outgoing staff calls through the app's own service
 * provider, then checks the screens and call state that result. Each test builds services from a
 * tweaked settings root with Kiosk.Services and reaches the home page through GoHome. Calls move
 * forward asynchronously, so the tests poll with Until. ReadyToCall has to run before a contact is
 * clicked, because it starts the call client and gives it a Teams token. CallTo finds the call to
 * one staff member, and the tests play that person's side with RemoteAnswers and RemoteHangsUp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Azure.Communication.Calling.WindowsClient;
using CommunityToolkit.Mvvm.Messaging;
using GarreNex.AzureAPI.ACS;
using GarreNex.Models;
using GarreNex.Services;
using GarreNex.Store;
using GarreNex.Utils;
using GarreNex.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GarreNex.Tests
{
    /// <summary>
    /// Shares the Kiosk collection with the other kiosk tests so xUnit runs them one after another,
    /// as they edit files under DataValues.ProgramDataFilePath.
    /// </summary>
    [Collection("Kiosk")]
    public class HomeAndCallTests
    {
        /// <summary>
        /// Polls up to 200 times, 50 ms apart, about ten seconds in all, then asserts once more, so
        /// a condition that never turns true fails the test instead of hanging it.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Reads back the page that navigation put inside the LayoutViewModel; either cast throws
        /// if something other than the home page is showing.
        /// </summary>
        internal static HomeViewModel GoHome(IServiceProvider services)
        {
            services.GetRequiredService<LayoutNavigationService<HomeViewModel>>().Navigate();
            return (HomeViewModel)((LayoutViewModel)services.GetRequiredService<NavigationStore>().CurrentViewModel).ContentViewModel;
        }

        /// <summary>
        /// Each row gives a case name, an edit to the settings root, and the expected buttons in
        /// order.
        /// </summary>
        public static TheoryData<string, Action<XElement>, string[]> Menus => new()
        {
            { "every option", r => { }, new[] { "register", "checkout", "preRegister", "info", "lookup", "contact" } },
            { "pre-registration without registration", r => r.Element("PreRegListWithoutRegistration")!.Value = "true", new[] { "preRegister", "info", "lookup", "contact" } },
            { "contacts only", r =>
                {
                    // With registration and directory search off and ShowInformation set to the
                    // text "null", only the contact buttons are expected to remain.
                    r.Element("ShowRegistration")!.Value = "false";
                    r.Element("ShowSearchDir")!.Value = "false";
                    r.Element("ShowInformation")!.Value = "null";
                }, new[] { "contact" } },
        };

        [Theory]
        [MemberData(nameof(Menus))]
        public async Task TheHomeMenuHasAButtonForEachOptionSetAndTheContactsLast(string name, Action<XElement> settings, string[] expected)
        {
            using var services = await Kiosk.Services(settings);
            var home = GoHome(services);

            // Items are matched by reference against the view model's own item fields, any contact
            // button becomes "contact", and an unknown item becomes "?" so the comparison fails.
            var names = home.HomeSelectionItems.Select(item =>
                item == home.registerItem ? "register" : item == home.checkoutItem ? "checkout" : item == home.preRegisterItem ? "preRegister"
                : item == home.infoItem ? "info" : item == home.lookupItem ? "lookup" : item is MenuHomeSelectionItem<RootVideoContact> ? "contact" : "?");
            // Sequence equality also checks order, so the contact button must come after every
            // other option.
            Assert.Equal(expected, names);
            var contacts = home.HomeSelectionItems.OfType<MenuHomeSelectionItem<RootVideoContact>>().Select(c => c.Parameter);
            // The contact buttons carry the SettingContacts entries themselves as parameters, in
            // the same order.
            Assert.Equal(services.GetRequiredService<SettingStore>().AppSettings.SettingContacts, contacts);
        }

        /// <summary>Two staff members to call in turn, a one-second timeout, and the call client started as after the licence check.</summary>
        static async Task<(ServiceProvider, HomeViewModel, CallChatManager)> ReadyToCall()
        {
            // A one-second timeout lets the unanswered first call give up quickly, and the first
            // contact's first two sipaddress entries get the user ids that CallTo looks for.
            var services = await Kiosk.Services(r =>
            {
                r.Element("CallTimeoutInSeconds")!.Value = "1";
                var staff = r.Element("Contacts")!.Element("Contact")!.Elements("sipaddress").ToList();
                staff[0].SetAttributeValue("userId", "user-reception");
                staff[1].SetAttributeValue("userId", "user-backoffice");
            });
            // No reminder: sending one needs the staff member's Graph sign-in.
            File.Delete(Path.Combine(DataValues.ProgramDataFilePath, "DoorCommandAnnounce.txt"));
            var manager = services.GetRequiredService<CallChatManager>();
            // Awaited so the client exists before the reception button tries to place a call.
            await manager.createCallClient();
            manager.CurrentAcsTeamsToken = "acs-teams-token";
            return (services, GoHome(services), manager);
        }

        /// <summary>
        /// Null until a call agent exists; SingleOrDefault throws if two calls to the same user
        /// exist, and the cast throws if the first remote participant is not a Teams user.
        /// </summary>
        internal static TeamsCall? CallTo(CallChatManager manager, string userId) =>
            manager.directCallAgentGroup?.DirectCallAgent?.Calls
                .SingleOrDefault(c => ((MicrosoftTeamsUserCallIdentifier)c.RemoteParticipants[0].Identifier).UserId == userId);

        internal static void ClickReception(HomeViewModel home)
        {
            // Contacts come last, so the final menu item is the reception contact, and its command
            // runs with its own contact as the parameter.
            var reception = (MenuHomeSelectionItem<RootVideoContact>)home.HomeSelectionItems.Last();
            reception.Command.Execute(reception.Parameter);
        }

        [Fact]
        public async Task AnUnansweredCallTimesOutAndTheNextStaffMemberIsCalled()
        {
            var (services, home, manager) = await ReadyToCall();
            // The deconstructed provider is disposed at the end of the test even though it came
            // out of a tuple.
            using var _ = services;
            var navigation = services.GetRequiredService<NavigationStore>();

            ClickReception(home);
            await Until(() => CallTo(manager, "user-reception") != null);
            Assert.IsType<CallViewModel>(((LayoutViewModel)navigation.CurrentViewModel).ContentViewModel);

            // Nobody answers reception, so after the one-second timeout the queue moves on to the
            // back office.
            await Until(() => CallTo(manager, "user-backoffice") != null);
            var second = CallTo(manager, "user-backoffice")!;
            // The next call reuses the same microphone stream.
            Assert.Same(manager.micStream, second.OutgoingAudioStream);
            second.RemoteAnswers();
            second.RemoteHangsUp();

            // Once the call ends, the queue is marked done, home is shown again, and the history
            // holds exactly one entry.
            await Until(() => !manager.ActiveContact.isActiveCall);
            Assert.True(manager.ActiveContact.isCallDoneInQueue);
            Assert.Same(home, ((LayoutViewModel)navigation.CurrentViewModel).ContentViewModel);
            Assert.Single(services.GetRequiredService<HistoryStackStore<BaseViewModel>>().Items);
        }

        [Fact]
        public async Task AnAnsweredCallEndsTheQueueAndTheStaffHangingUpReturnsHome()
        {
            var (services, home, manager) = await ReadyToCall();
            using var _ = services;
            var navigation = services.GetRequiredService<NavigationStore>();

            ClickReception(home);
            await Until(() => CallTo(manager, "user-reception") != null);
            var call = CallTo(manager, "user-reception")!;
            var callScreen = (CallViewModel)((LayoutViewModel)navigation.CurrentViewModel).ContentViewModel;
            // The status reads "Calling..." until the remote side answers, and it changes at once
            // on answer, with no polling.
            Assert.Equal("Calling...", callScreen.CallStatus);

            call.RemoteAnswers();
            Assert.Equal("Connected", callScreen.CallStatus);
            call.RemoteParticipantJoins("user-security", "Security");
            Assert.Equal("Security", manager.remoteParticipantDictionary["user-security"]);
            // An empty string sent on the "showOpeningDoor" channel turns on the door banner of
            // the call screen.
            WeakReferenceMessenger.Default.Send(string.Empty, "showOpeningDoor");
            Assert.True(callScreen.IsShowOpeningDoor);
            // Waits longer than the one-second timeout to show that an answered call is not ended
            // by it.
            await Task.Delay(1500);
            Assert.Equal(CallState.Connected, call.State);

            call.RemoteHangsUp();
            await Until(() => !manager.ActiveContact.isActiveCall);
            Assert.True(manager.ActiveContact.isCallDoneInQueue);
            Assert.Same(home, ((LayoutViewModel)navigation.CurrentViewModel).ContentViewModel);
            // Waits past the timeout again to show that an answered call stops the queue from
            // calling the back office.
            await Task.Delay(1500);
            Assert.Null(CallTo(manager, "user-backoffice"));
        }
    }
}
