/*
 * Wraps Microsoft Graph REST calls made through ApiHelper for three jobs: keeping a chat-message
 * change subscription alive for a user, sending one-on-one chat messages and reading directory
 * users, and reading and writing visitor items in SharePoint lists. Every call treats a null
 * ApiHelper result as failure. The registration flow shares static state: GetGraphStaticID
 * resolves a group, its root site, a registration list and optionally a pre-registration list, and
 * caches them. RegisterSharepointList, GetPreRegisteredData and CheckOutSharepointItem read those
 * caches directly, so GetGraphStaticID must have succeeded first.
 * FetchVisitorSharepointForCheckout calls GetGraphStaticID itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarreNex.Utils;
using GarreNex.Models;
using GarreNex.Models.AzureApi;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using System.Reflection;
using log4net;

namespace GarreNex.AzureAPI.Graph
{
    /// <summary>
    /// Static-only helper, so the cached Graph objects below are shared by every caller in the
    /// process and only one site and list pair is in force at a time.
    /// </summary>
    public class GraphApiHelper
    {
        /// <summary>
        /// Ends with "/" so relative paths are appended without a leading slash. The environment
        /// variable GARRENEX_GRAPH_ENDPOINT can point it elsewhere, such as a stand-in on this machine.
        /// </summary>
        static readonly string graphAPIEndpoint = Environment.GetEnvironmentVariable("GARRENEX_GRAPH_ENDPOINT") ?? "https://graph.microsoft.com/v1.0/";
        /// <summary>
        /// Query suffix placed after a trailing slash in the user-listing URLs; it limits each
        /// returned user to these six properties, which are then read into VideoContact items.
        /// </summary>
        private const string userURLwithSelection = "?$select=displayName,jobTitle,companyName,userPrincipalName,id,mail";
        /// <summary>
        /// Base64 of the embedded subscription certificate's raw bytes; null until Cert64Sub is
        /// first read, then reused.
        /// </summary>
        private static string _cert64_sub;
        public static string Cert64Sub
        {
            get
            {
                // Loads on first access only; every later read returns the cached string without
                // touching the resource again.
                if (_cert64_sub == null)
                {
                    // Passes a null password; readCert throws if the embedded file cannot be found
                    // or parsed.
                    _cert64_sub = readCert("hlsub.crt", null);
                    {
                        _cert64_sub.Replace(" ", string.Empty);
                    }
                }
                return _cert64_sub;
            }
        }
        /// <summary>
        /// Group found by display name in setGraphStaticIDAsync; GetGraphStaticID checks whether it
        /// is null to decide whether lookups must run again.
        /// </summary>
        private static GraphGroup _graphGroupSp;
        /// <summary>
        /// Root site of that group; its id builds the sites/{id}/lists paths used for registration,
        /// pre-registration and checkout.
        /// </summary>
        private static GraphSite _graphSiteSp;
        /// <summary>
        /// Result of the registration-list filter query; readers use value[0].id, so the first list
        /// with a matching display name wins.
        /// </summary>
        private static GraphList _graphListSp;
        /// <summary>
        /// Pre-registration list; it may be the same object as _graphListSp when both list names
        /// match.
        /// </summary>
        private static GraphList _graphPreListSp;

        /// <summary>
        /// Loads the embedded resource whose name ends with fileName as an X509 certificate and
        /// returns its raw certificate data, without any private key, as Base64.
        /// </summary>
        private static string readCert(string fileName, string password)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            // Single throws when no resource name, or more than one, ends with fileName, so the
            // suffix must be unique among the embedded resources.
            string resourceName = executingAssembly
              .GetManifestResourceNames()
              .Single(str => str.EndsWith(fileName));

            string cert64 = "";

            using (Stream stream = executingAssembly.GetManifestResourceStream(resourceName))
            using (MemoryStream memStream = new MemoryStream())
            {
                // Buffered into a MemoryStream because the X509Certificate2 constructor used here
                // takes a byte array.
                stream.CopyTo(memStream);
                cert64 = System.Convert.ToBase64String(new X509Certificate2(memStream.ToArray(), password).GetRawCertData());
            }
            return cert64;
        }

        /// <summary>
        /// Fills the caller's payload for a "created" subscription on the given resource, with
        /// resource data included and encrypted by the embedded certificate, then POSTs it. On
        /// success the new id is written back into that same payload object, so the caller sees it.
        /// </summary>
        private static async Task<bool> createSubscriptionAsync(string token, string resourceIncludedSearch, GraphChatSubscriptionPayload graphChatSubscriptionPayload, string userloginEmail, string clientState)
        {
            var retval = false;
            // The expiry is 55 minutes ahead in UTC, so a renewal must reach Graph within that
            // window or notifications stop.
            var endTime = DateTimeOffset.UtcNow.AddMinutes(55);
            LoggingManager.log.Info($"Creating subscription {resourceIncludedSearch}, expected expired at: {endTime}");

            // The passed payload is changed in place; earlier values in these fields are
            // overwritten.
            graphChatSubscriptionPayload.changeType = "created";
            graphChatSubscriptionPayload.notificationUrl = DataValues.chatSubscriptionWebhook;
            graphChatSubscriptionPayload.resource = resourceIncludedSearch;
            graphChatSubscriptionPayload.includeResourceData = true;
            graphChatSubscriptionPayload.expirationDateTime = endTime;
            graphChatSubscriptionPayload.clientState = clientState;
            // Graph returns this id with encrypted notifications so the receiver can pick the
            // matching private key.
            graphChatSubscriptionPayload.encryptionCertificateId = "GarreNexChatSubscriptionCert";
            graphChatSubscriptionPayload.encryptionCertificate = Cert64Sub;
            // Ignoring nulls leaves unset properties, such as id on a new subscription, out of the
            // request body.
            var data = JsonConvert.SerializeObject(graphChatSubscriptionPayload,
                                          Formatting.None,
                                          new JsonSerializerSettings
                                          {
                                              NullValueHandling = NullValueHandling.Ignore
                                          });
            // The response is read back into the payload type so the id Graph assigned can be
            // copied.
            var msCreateSubscription = await ApiHelper.MakePostRequestAsync<GraphChatSubscriptionPayload>(token, graphAPIEndpoint + "subscriptions", data);
            if (msCreateSubscription != null)
            {
                graphChatSubscriptionPayload.id = msCreateSubscription.id;
                retval = true;
            }
            else
            {
                LoggingManager.log.Error("Could not create chat subscription");
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Sends a DELETE to subscriptions/{id} and succeeds only when the helper returns a
        /// non-null result.
        /// </summary>
        private static async Task<bool> deleteSubscriptionAsync(string token, string subscriptionID)
        {
            var retval = false;
            var msDeleteSubscription = await ApiHelper.MakeDeleteRequestAsync<GraphChatSubscriptionPayload>(token, graphAPIEndpoint + "subscriptions/" + subscriptionID);
            if (msDeleteSubscription != null)
            {
                retval = true;
            }
            else
            {
                LoggingManager.log.Error("Could not delete chat subscription id =" + subscriptionID);
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Extends an existing subscription with a PATCH that sets a new expiry 55 minutes ahead
        /// and the clientState. On success the caller's payload takes the id and expiry that Graph
        /// returned, so later code sees the renewed time.
        /// </summary>
        private static async Task<bool> renewSubscriptionAsync(string token, string subscriptionID, GraphChatSubscriptionPayload graphChatSubscriptionPayload, string clientState)
        {
            var retval = false;
            // A fresh object is sent instead of the caller's payload, so the body carries only the
            // expiry, includeResourceData, clientState and any non-null defaults of the type.
            var updatedData = new GraphChatSubscriptionPayload() { expirationDateTime = DateTimeOffset.UtcNow.AddMinutes(55), includeResourceData = true, clientState = clientState };

            var data = JsonConvert.SerializeObject(updatedData,
                                          Formatting.None,
                                          new JsonSerializerSettings
                                          {
                                              NullValueHandling = NullValueHandling.Ignore
                                          });
            // The logged body includes the clientState value.
            LoggingManager.log.Info("Renewing chat subscription : " + data);
            var msUpdateSubscription = await ApiHelper.MakePatchRequestAsync<GraphChatSubscriptionPayload>(token, graphAPIEndpoint + "subscriptions/" + subscriptionID, data);
            if (msUpdateSubscription != null)
            {
                graphChatSubscriptionPayload.id = msUpdateSubscription.id;
                graphChatSubscriptionPayload.expirationDateTime = msUpdateSubscription.expirationDateTime;
                retval = true;
            }
            else
            {
                LoggingManager.log.Error("Could not renew chat subscription id =" + subscriptionID);
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Ensures a single chat-message subscription with the wanted search filter for this user.
        /// It lists the existing subscriptions, and the first one whose resource contains this
        /// user's getAllMessages path decides the outcome. An exact match on resource and webhook
        /// is renewed; any other match is deleted and then recreated. If no subscription matches,
        /// or the list is empty, a new one is created. If the list call fails, the method returns
        /// false and nothing changes.
        /// </summary>
        public static async Task<bool> ManageSubscriptionAsync(string token, string UserLoginID, string chatSearchFilter, GraphChatSubscriptionPayload graphChatSubscriptionPayload, string UserLoginEmail, string license)
        {
            //expectedUrl is not really expected url- just partial url without host &v1.0
            var subscriptionsRetvl = await ApiHelper.MakeGetRequestAsync<GraphChatSubscriptions>(token, graphAPIEndpoint + "subscriptions");
            bool isSuccessed = false;
            // Trial licenses get the login email appended. License "trial" with email "user1"
            // gives "trial_user1"; license "pro" gives just "pro".
            var clientState = license == "trial" ? license + "_" + UserLoginEmail : license;
            String expectedUrl = "/users/" + UserLoginID + "/chats/getAllMessages";
            var searchToken = "?$search=" + chatSearchFilter;
            // Example: UserLoginID "u1" and filter "hello" give
            // "/users/u1/chats/getAllMessages?$search=hello", which is compared with the resource
            // of each existing subscription.
            var resource = expectedUrl + searchToken;

            if (subscriptionsRetvl != null)
            {
                if (subscriptionsRetvl.value != null && subscriptionsRetvl.value.Count > 0)
                {
                    bool foundChatSub = false;
                    foreach (var item in subscriptionsRetvl.value)
                    {
                        LoggingManager.log.Info("Found Graph Subscription resource " + item.resource);
                        // Contains rather than Equals, so a subscription on the same user path
                        // with a different search part still counts as found and is replaced.
                        if (item.resource.Contains(expectedUrl))
                        {
                            foundChatSub = true;
                            // Both the full resource and the webhook URL must match, ignoring
                            // case, before a subscription is reused. A subscription that points at
                            // another webhook is deleted and recreated.
                            if (item.resource.Equals(resource, StringComparison.OrdinalIgnoreCase) && item.notificationUrl.Equals(DataValues.chatSubscriptionWebhook, StringComparison.OrdinalIgnoreCase))
                            {
                                // The loop stops at the first match, so further subscriptions on
                                // the same path are left as they are.
                                isSuccessed = await renewSubscriptionAsync(token, item.id, graphChatSubscriptionPayload, clientState);
                                break;
                            }
                            else
                            {
                                LoggingManager.log.Info("Found chat subsription but different search filter, deleting...");

                                // Creation runs only after the delete succeeds. A failed delete
                                // returns false and leaves the old subscription in place.
                                if (await deleteSubscriptionAsync(token, item.id))
                                {
                                    isSuccessed = await createSubscriptionAsync(token, resource, graphChatSubscriptionPayload, UserLoginEmail, clientState);
                                    break;
                                }
                                else
                                {
                                    isSuccessed = false;
                                    break;
                                }
                            }
                        }
                    }
                    // Also reached when subscriptions exist but none is on this user's path, so
                    // subscriptions for other resources never block creation.
                    if (!foundChatSub)
                    {
                        isSuccessed = await createSubscriptionAsync(token, resource, graphChatSubscriptionPayload, UserLoginEmail, clientState);
                    }
                }
                else
                {
                    isSuccessed = await createSubscriptionAsync(token, resource, graphChatSubscriptionPayload, UserLoginEmail, clientState);
                }
            }
            else
            {
                // A null listing gives no view of the existing state, so nothing is created or
                // deleted.
                isSuccessed = false;
            }
            return isSuccessed;
        }

        /// <summary>
        /// POSTs a one-on-one chat with both users as owners; Graph returns that chat's id. The
        /// method then posts the message into that chat. It returns true only when both POSTs give
        /// non-null results.
        /// </summary>
        public static async Task<bool> sendGraphMessageAsync(string token, string userIdFrom, string userIDTo, string message)
        {
            var payload = new GraphChat();
            GraphChatMember member1 = new GraphChatMember() {
                roles = ["owner"],
                user = "https://graph.microsoft.com/v1.0/users('" + userIdFrom + "')",
                odatatype = "#microsoft.graph.aadUserConversationMember"
            };
            GraphChatMember member2 = new GraphChatMember() {
                roles = ["owner"],
                user = "https://graph.microsoft.com/v1.0/users('" + userIDTo + "')",
                odatatype = "#microsoft.graph.aadUserConversationMember"
            };

            payload.chatType = "oneOnOne";
            payload.members = [member1, member2];

            var jsonChatObj = JsonConvert.SerializeObject(payload,
                                      Formatting.None,
                                      new JsonSerializerSettings
                                      {
                                          NullValueHandling = NullValueHandling.Ignore
                                      });

            var graphChat = await ApiHelper.MakePostRequestAsync<GraphChat>(token, graphAPIEndpoint + "chats", jsonChatObj);
            if (graphChat != null)
            {
                var chatMessagePayload = new GraphChatMessage();
                chatMessagePayload.body = new GraphChatMessageBody();
                chatMessagePayload.body.content = message;
                var data = JsonConvert.SerializeObject(chatMessagePayload,
                                                      Formatting.None,
                                                      new JsonSerializerSettings
                                                      {
                                                          NullValueHandling = NullValueHandling.Ignore
                                                      });
                // The chat id returned by the first POST forms the messages path, so this call
                // runs only after a chat came back.
                var graphChatMsg = await ApiHelper.MakePostRequestAsync<GraphChatMessage>(token, graphAPIEndpoint + "chats/" + graphChat.id + "/messages", data);
                if (graphChatMsg != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                LoggingManager.log.Error("Could not create/retrive chat id, discard sending message.");
                return false;
            }
        }

        /// <summary>
        /// Requests the raw photo bytes from photo/$value and passes true to ApiHelper for this
        /// binary endpoint, unlike the JSON calls that leave that argument out.
        /// </summary>
        public static Task<byte[]> getPhotoUser(string token, string userId) => ApiHelper.MakeGetRequestAsync<byte[]>(token, graphAPIEndpoint + "users/" + userId + "/photo/$value", true);

        /// <summary>
        /// Finds a user whose userPrincipalName or mail equals the address and returns that user's
        /// id. It returns null when nothing matches or the call fails.
        /// </summary>
        public static async Task<String> GetUserIDAsync(String token, string userSipAddress)
        {
            // Single quotes are doubled for an OData string literal: "it's" becomes "it''s". A
            // null address stays null and interpolates as an empty literal.
            var escapedAddress = userSipAddress?.Replace("'", "''");
            var url = $"users?$select=id&$filter=userPrincipalName eq '{escapedAddress}' or mail eq '{escapedAddress}'";
            var retVal = await ApiHelper.MakeGetRequestAsync<GraphUsers>(token, graphAPIEndpoint + url).ConfigureAwait(false);
            if (retVal == null || retVal.value == null || retVal.value?.Count == 0)
            {
                return null;
            }
            // If the two properties match different users, only the first user returned is used.
            return retVal.value[0].id;
        }

        /// <summary>
        /// Follows nextLink page by page until it is empty and collects every page. Returns null,
        /// not an empty list, when the first page has no users or a page cannot be fetched.
        /// </summary>
        private static async Task<List<VideoContact>> ListUsersGraph(String token, String url)
        {
            var retVal = await ApiHelper.MakeGetRequestAsync<GraphUsers>(token, url).ConfigureAwait(false);
            if (retVal == null || retVal.value == null || retVal.value?.Count == 0)
            {
                return null;
            }
            List<VideoContact> users = new List<VideoContact>();
            users.AddRange(retVal.value);
            var nextLink = retVal.nextLink;
            while (!string.IsNullOrEmpty(nextLink))
            {
                var nextResult = await ApiHelper.MakeGetRequestAsync<GraphUsers>(token, nextLink).ConfigureAwait(false);
                // One failed page throws away everything collected so far and returns null instead
                // of a partial list.
                if (nextResult == null) return null;
                users.AddRange(nextResult.value);
                nextLink = nextResult.nextLink;
            }
            LoggingManager.log.Info($"List AD user, found {users.Count} users.");
            return users;
        }

        /// <summary>
        /// Lists all directory users with the selected properties, following every page.
        /// </summary>
        public static Task<List<VideoContact>> ListUsers(String token) => ListUsersGraph(token, graphAPIEndpoint + "users/" + userURLwithSelection);
        
        /// <summary>
        /// Uses the first group with that display name. Throws GarreNexException when no group
        /// matches.
        /// </summary>
        public static async Task<List<VideoContact>> ListUsersOfADGroup(string token, string ADGroupName)
        {
            // The group name is escaped the same way as in the user lookup, and displayName must
            // match exactly.
            var adGroupRes = await ApiHelper.MakeGetRequestAsync<GraphGroup>(token, graphAPIEndpoint + "groups?$filter=displayName eq '" + ADGroupName?.Replace("'", "''") + "'").ConfigureAwait(false);

            // should be only one ad-gropup so use value[0]
            if (adGroupRes == null || adGroupRes.value == null || adGroupRes.value?.Count == 0)
            {
                throw new GarreNexException("No " + ADGroupName + " Group in Azure Directory.");
            }
            var groupGraphID = adGroupRes.value[0].id;
            // Uses the same property selection and paging as ListUsers; a group with no members
            // yields null rather than an empty list.
            var listUsersInGroupUrl = graphAPIEndpoint + "groups/" + groupGraphID + "/members/" + userURLwithSelection;
            return await ListUsersGraph(token, listUsersInGroupUrl);
        }

        /// <summary>
        /// Builds a new list item with CheckInDateTime set to local now, plus one field for each
        /// textbox, email, directory-lookup or document entry; other field types are skipped. The
        /// item is POSTed to the cached registration list, which depends on GetGraphStaticID having
        /// filled _graphSiteSp and _graphListSp.
        /// </summary>
        public static async Task<bool> RegisterSharepointList(string token, List<RegistrationField> registrationFields, string siteSpName, string listSpName, bool isPreRegisteredNeeded = false, string preRegListSpName = null)
        {
            GraphItem registerItem = new GraphItem
            {
                fields = new Fields
                {
                    CheckInDateTime = DateTime.Now
                }
            };

            // Converted to a JObject so columns can be added under names that come from the
            // registration form at run time.
            var registerObj = JObject.FromObject(registerItem);
            foreach (var field in registrationFields)
            {
                if(field.TypeEnum == RegistrationFieldTypeEnum.Textbox 
                    || field.TypeEnum == RegistrationFieldTypeEnum.Email
                    || field.TypeEnum == RegistrationFieldTypeEnum.DirLookup)
                {
                    // The field name must be the list column's internal name; a repeated name
                    // overwrites the earlier value.
                    registerObj["fields"][field.name] = field.FieldValue;

                }
                else if (field.TypeEnum == RegistrationFieldTypeEnum.Document)
                {
                    // Document fields record only whether the NDA was accepted, as "accept" or
                    // "not accepted".
                    registerObj["fields"][field.name] = field.IsNDAAccepted ? "accept" : "not accepted";
                }
            }
            var visitorObj = JsonConvert.SerializeObject(registerObj, Formatting.None,
                                                                        new JsonSerializerSettings
                                                                        {
                                                                            NullValueHandling = NullValueHandling.Ignore
                                                                        });

            #region cache graph ID
            // Takes the first list returned by the cached display-name filter.
            var listID = _graphListSp.value[0].id;
            #endregion
            var registerListRes = await ApiHelper.MakePostRequestAsync<string>(token, graphAPIEndpoint + "sites/" + _graphSiteSp.id + "/lists/" + listID + "/items", visitorObj).ConfigureAwait(false);
            // Any non-null response counts as a created item.
            if (registerListRes == null)
            {
                LoggingManager.log.Error("Could not register new visitor. Return null from POST");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves, in order, the group by display name, its root site and the registration list,
        /// the last unless preRegListWithoutRegistration is set. It then resolves the
        /// pre-registration list if one is needed. Any step that finds nothing logs and returns
        /// false.
        /// </summary>
        private static async Task<bool> setGraphStaticIDAsync(String token, String siteSpName, String listSpName, bool isPreRegListNeeded = false, string preRegListSpName = null, bool preRegListWithoutRegistration = false)
        {
            var graphGroup = await ApiHelper.MakeGetRequestAsync<GraphGroup>(token, graphAPIEndpoint + "groups?$filter=displayName eq '" + siteSpName?.Replace("'", "''") + "'").ConfigureAwait(false);
            if (graphGroup == null || graphGroup.value == null || graphGroup.value?.Count == 0)
            {
                LoggingManager.log.Error("No " + siteSpName + " Group");
                return false;
            }

            var groupID = graphGroup.value[0].id;
            var graphSite = await ApiHelper.MakeGetRequestAsync<GraphSite>(token, graphAPIEndpoint + "groups/" + groupID + "/sites/root").ConfigureAwait(false);
            if (graphSite == null)
            {
                LoggingManager.log.Error("No root site of " + siteSpName + " Group");
                return false;
            }

            var siteID = graphSite.id;
            // With preRegListWithoutRegistration true, the registration list is not looked up and
            // _graphListSp keeps whatever it held before.
            if (preRegListWithoutRegistration == false)
            {
                var getGraphListRetVal = await ApiHelper.MakeGetRequestAsync<GraphList>(token, $"{graphAPIEndpoint}groups/{groupID}/sites/{siteID}/lists?$filter=displayName eq '{listSpName?.Replace("'", "''")}'").ConfigureAwait(false);
                if (getGraphListRetVal == null || getGraphListRetVal.value == null || getGraphListRetVal.value?.Count == 0)
                {
                    LoggingManager.log.Error("No Registration " + listSpName + " List");
                    return false;
                }
                _graphListSp = getGraphListRetVal;
            }

            #region cache graph ID
            // Written only after the registration-list lookup has passed, so a failure before this
            // point leaves the earlier cached group and site in place.
            _graphGroupSp = graphGroup;
            _graphSiteSp = graphSite;
            #endregion

            if (!isPreRegListNeeded)
            {
                return true;
            }

            // When both names are the same, the cached registration list is reused with no second
            // query. preRegListSpName must be non-null here when pre-registration is needed, or
            // Equals throws.
            if (preRegListSpName.Equals(listSpName, StringComparison.OrdinalIgnoreCase) && preRegListWithoutRegistration == false)
            {
                _graphPreListSp = _graphListSp;
                return true;
            }

            var getGraphPreListRetVal = await ApiHelper.MakeGetRequestAsync<GraphList>(token, $"{graphAPIEndpoint}groups/{groupID}/sites/{siteID}/lists?$filter=displayName eq '{preRegListSpName?.Replace("'", "''")}'").ConfigureAwait(false);
            if (getGraphPreListRetVal == null || getGraphPreListRetVal.value == null || getGraphPreListRetVal.value?.Count == 0)
            {
                LoggingManager.log.Error("No Pre-Registration " + preRegListSpName + " List");
                return false;
            }
            // Set only on success; on failure the group, site and registration list are already
            // cached, but the method still returns false.
            _graphPreListSp = getGraphPreListRetVal;
            return true;

        }

        /// <summary>
        /// Lookups run again only when a cache is empty, or when pre-registration is needed and its
        /// list is not cached. Failure throws GarreNexException, so a return always means true.
        /// </summary>
        public static async Task<bool> GetGraphStaticID(String token, String siteSpName, String listSpName, bool isPreRegisteredNeeded = false, string preRegListSpName = null, bool preRegListWithoutRegistration = false)
        {
            // The single & evaluates both sides; pre-registration forces a lookup only when it is
            // needed and its cache is empty. Example: group, site and list cached, pre-list null,
            // isPreRegisteredNeeded false, so no lookup runs and the method returns true.
            if (_graphGroupSp == null || _graphListSp == null || _graphSiteSp == null || (_graphPreListSp == null) & isPreRegisteredNeeded)
            {
                var setRetVal = await setGraphStaticIDAsync(token, siteSpName, listSpName, isPreRegisteredNeeded, preRegListSpName, preRegListWithoutRegistration);
                if (!setRetVal)
                {
                    // Turns a false from the lookup into an exception that names the site, list
                    // and pre-registration list.
                    throw new GarreNexException($"Could not find registration sharepoint site = {siteSpName} or list name = {listSpName} or pre-reg list name = {preRegListSpName} (if pre-registration is enable) " +
                        $"Please check log file for more details.");
                }
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns pre-registered items with AppointmentDateTime from two days ago onward. The
        /// bound uses local time in US month/day order with a 12-hour clock and AM/PM, whatever
        /// the machine's culture.
        /// </summary>
        public static async Task<List<GraphItem>> GetPreRegisteredData(string token, string siteSpName, string preRegListSpName)
        {
          
            // Reads the caches directly, so GetGraphStaticID must have succeeded with
            // pre-registration enabled, or these dereferences throw.
            var siteID = _graphSiteSp.id;
            var preListID = _graphPreListSp.value[0].id;
            var permUrl = $"{graphAPIEndpoint}sites/{siteID}/lists/{preListID}/"
                            + "items?&expand=fields(select=id,FirstName,LastName,Company,Email,PersonToInformAboutVisit,AppointmentDateTime)"
                            + "&filter=fields/AppointmentDateTime ge '" + DateTime.Now.AddDays(-2).ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "'";
            // The Prefer header lets SharePoint run the filter on a column that may not be
            // indexed, at the risk named in the header value itself.
            var graphItems = await ApiHelper.MakeGetRequestAsync<GraphItems>(token, permUrl, false, new Dictionary<string, string>{
                {"Prefer", "allowthrottleablequeries,HonorNonIndexedQueriesWarningMayFailRandomly" }
            }).ConfigureAwait(false);
            LoggingManager.log.Debug($"show prereg api on pre-regList :" + permUrl);
            if (graphItems == null)
            {
                throw new GarreNexException("Could not fetch pre registered visitor list. Please check log for more details");
            }
              
            List <GraphItem> filteredItems = new List<GraphItem>();
            filteredItems.AddRange(graphItems.value);
            var nextLink = graphItems.nextLink;
            // Stops when nextLink is null; a failed page throws instead of returning a partial
            // list.
            while (nextLink != null)
            {
                var nextResult = await ApiHelper.MakeGetRequestAsync<GraphItems>(token, nextLink).ConfigureAwait(false)
                    ?? throw new GarreNexException("Could not fetch pre registered visitor list. Please check log for more details");
                filteredItems.AddRange(nextResult.value);
                nextLink = nextResult.nextLink;
            }
            return filteredItems;
        }

        /// <summary>
        /// Returns registration items that have no CheckOutDateTime and were checked in within the
        /// last day, across every page. Unlike the other list readers, it runs GetGraphStaticID
        /// itself first, so the caches are set before they are read.
        /// </summary>
        public static async Task<List<GraphItem>> FetchVisitorSharepointForCheckout(string token, string siteSpName, string listSpName, bool isPreRegisteredNeeded = false, string preRegListSpName = null)
        {
            await GetGraphStaticID(token, siteSpName, listSpName, isPreRegisteredNeeded, preRegListSpName);

            var siteID = _graphSiteSp.id;
            var listID = _graphListSp.value[0].id;
            // The one-day bound uses the same invariant US-style local format as the
            // pre-registration query.
            var permUrl = $"{graphAPIEndpoint}sites/{siteID}/lists/{listID}/"
                            + "items?&expand=fields(select=ID,FirstName,LastName,Email,CheckInDatetime,CheckOutDateTime)"
                            + "&filter=fields/CheckOutDateTime eq null and fields/CheckInDateTime ge '" + DateTime.Now.AddDays(-1).ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "'";
            var graphItems = await ApiHelper.MakeGetRequestAsync<GraphItems>(token, permUrl, false, new Dictionary<string, string>
            {
                { "Prefer", "allowthrottleablequeries" }
            }).ConfigureAwait(false);
             
            LoggingManager.log.Debug($"show api on checkout :" + permUrl);
            if (graphItems == null)
            {
                throw new GarreNexException("Could not fetch visitor list. Please check log for more details");
            }

            // Pages are joined the same way as in GetPreRegisteredData, and any failed page
            // throws.
            List<GraphItem> filteredItems = new List<GraphItem>();
            filteredItems.AddRange(graphItems.value);
            var nextLink = graphItems.nextLink;
            while (nextLink != null)
            {
                var nextResult = await ApiHelper.MakeGetRequestAsync<GraphItems>(token, nextLink).ConfigureAwait(false)
                    ?? throw new GarreNexException("Could not fetch visitor list. Please check log for more details");
                filteredItems.AddRange(nextResult.value);
                nextLink = nextResult.nextLink;
            }
            return filteredItems;
        }

        /// <summary>
        /// Sets CheckOutDateTime to local now and PATCHes the item's fields in the cached
        /// registration list. The id is moved into the URL and set to null so the ignore-nulls
        /// setting leaves it out of the body. The passed object is changed, and its id stays null
        /// afterwards.
        /// </summary>
        public static async Task<bool> CheckOutSharepointItem(string token, Fields visitorToCheckout)
        {
            visitorToCheckout.CheckOutDateTime = DateTime.Now;
            var checkoutId = visitorToCheckout.id;
            visitorToCheckout.id = null;

            var visitorObj = JsonConvert.SerializeObject(visitorToCheckout, Formatting.None,
                                                        new JsonSerializerSettings
                                                        {
                                                            NullValueHandling = NullValueHandling.Ignore
                                                        });

            // Depends on _graphSiteSp and _graphListSp being cached, which
            // FetchVisitorSharepointForCheckout makes sure of when it is called first.
            var listID = _graphListSp.value[0].id;
            var registerListRes = await ApiHelper.MakePatchRequestAsync<string>(token, $"{graphAPIEndpoint}sites/{_graphSiteSp.id}/lists/{listID}/items/{checkoutId}/fields", visitorObj).ConfigureAwait(false);
            if (registerListRes == null)
            {
                LoggingManager.log.Error("Could not checkout visitor. Return null from PUT");
                return false;
            }
            return true;
        }
    }
}
