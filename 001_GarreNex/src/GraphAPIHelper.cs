/*
 * Gets app-only access tokens for Microsoft Graph through MSAL and wraps GET, POST, PATCH and PUT
 * calls to Graph. It uses them to record visitor check-ins and check-outs in a SharePoint list and
 * to read directory users and their photos. setDaemonClient must run after TenantId and the two
 * mode flags are set and before any token request, because getTokenForGraphAsync uses the static
 * daemonClient it builds. The visitor methods read the site and list ids from GraphStaticObjects,
 * which must already be filled. The request helpers put the v1.0 endpoint in front of relative
 * urls unless ignoreBaseUri is set, which the paging loops use to follow absolute nextLink urls;
 * failures there are logged and become default(T), so callers test for null.
 */
using Hurst.VirtualKeyboard;
using GarreNex.Data.Config;
using GarreNex.Data.Model;
using GarreNex.Utilities;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace GarreNex
{
    public static class GraphAPIHelper
    {
        /// <summary>
        /// Backs _tenantId, which is read only when setDaemonClient builds the authority url, so a
        /// new value takes effect only after setDaemonClient runs again.
        /// </summary>
        public static string TenantId { get => _tenantId; set => _tenantId = value; }
        /// <summary>
        /// In setDaemonClient this flag is checked first and wins over
        /// IsSharepointSelectedSitePermission, selecting the directory-only client id and the
        /// hllookup certificate.
        /// </summary>
        public static bool IsGraphForLookupOnly { get; set; }
        /// <summary>
        /// Only consulted when IsGraphForLookupOnly is false; selects the selected-site client id
        /// and the domain certificate.
        /// </summary>
        public static bool IsSharepointSelectedSitePermission { get; set; }
        /// <summary>
        /// The {0} placeholder is filled with _tenantId, giving a tenant-specific v2.0 authority
        /// for every client built here.
        /// </summary>
        private const string AuthorityFormat = "https://login.microsoftonline.com/{0}/v2.0";
        /// <summary>
        /// The .default scope asks for all application permissions already granted to the client
        /// id, which is the scope form the client-credentials flow expects.
        /// </summary>
        private const string MSGraphScope = "https://graph.microsoft.com/.default";
        private static string _tenantId;
        /// <summary>
        /// Stays null until setDaemonClient runs and is shared by every token request; MSAL can
        /// answer AcquireTokenForClient from this instance's token cache, so keeping one instance
        /// avoids a new token per call.
        /// </summary>
        private static IConfidentialClientApplication daemonClient;

        /// <summary>
        /// Chooses one of three credential setups in this order: lookup-only certificate,
        /// selected-site certificate, otherwise client secret from app settings. Each branch
        /// replaces daemonClient outright, so changing a flag or the tenant needs another call
        /// here.
        /// </summary>
        public static void setDaemonClient()
        {
            if (IsGraphForLookupOnly)
            {
                string clientId = ConfigurationManager.AppSettings["clientIDDirectoryOnly"];

                Assembly assembly = Assembly.GetExecutingAssembly();
                // Single throws unless exactly one embedded resource name ends with
                // "hllookup.pfx", so adding a second matching resource or removing it breaks
                // client creation.
                string resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith("hllookup.pfx"));
                X509Certificate2 _certificate;
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    // The whole pfx is read into memory from the manifest stream before
                    // X509Certificate2 parses it; the stream is disposed right after, while the
                    // certificate object lives on inside the client.
                    _certificate = new X509Certificate2(stream.ReadAllBytes(), "<certificate-password>");
                }
                // The true argument turns on MSAL authority validation for the tenant authority
                // built from AuthorityFormat.
                daemonClient = ConfidentialClientApplicationBuilder.Create(clientId)
                .WithAuthority(String.Format(AuthorityFormat, _tenantId), true)
                .WithCertificate(_certificate)
                .Build();
            }
            else
            if(IsSharepointSelectedSitePermission)
            {
                string clientId = ConfigurationManager.AppSettings["clientIDSharepointSelectedSitePermission"];

                Assembly assembly = Assembly.GetExecutingAssembly();
                // Same lookup as the first branch but for a resource ending in "domain.pfx";
                // EndsWith here is ordinal and case-sensitive, so the resource name must match in
                // case.
                string resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith("domain.pfx"));
                X509Certificate2 _certificate;
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    _certificate = new X509Certificate2(stream.ReadAllBytes(), "<certificate-password>");
                }
                daemonClient = ConfidentialClientApplicationBuilder.Create(clientId)
                .WithAuthority(String.Format(AuthorityFormat, _tenantId), true)
                .WithCertificate(_certificate)
                .Build();
            }
            else
            {
                // Both keys are read from app settings each time this branch runs, so config
                // values are picked up on the next setDaemonClient call, not on token requests.
                string clientId = ConfigurationManager.AppSettings["clientID"];
                string clientSecret = ConfigurationManager.AppSettings["clientSecret"];
                daemonClient = ConfidentialClientApplicationBuilder.Create(clientId)
                .WithAuthority(String.Format(AuthorityFormat, _tenantId), true)
                .WithClientSecret(clientSecret)
                .Build();
            }
        }
        /// <summary>
        /// Requires setDaemonClient first: with daemonClient still null, the NullReferenceException
        /// is caught below and also comes out as CustomException. Unlike the request helpers, this
        /// method throws instead of returning null.
        /// </summary>
        public static async Task<string> getTokenForGraphAsync()
        {
            AuthenticationResult result = null;

            try
            {
                result = await daemonClient.AcquireTokenForClient(new[] { MSGraphScope })
                    .ExecuteAsync();
            }
            catch (Exception ex)
            {
                // Every MSAL failure is wrapped with the original kept as inner exception, so
                // callers see one exception type for token problems.
                throw new CustomException("Error Acquiring Token without user : " + ex.Message, ex);
            }
            return result?.AccessToken;
        }


        /// <summary>
        /// Appended after users/ and groups/{id}/members/ to limit returned properties;
        /// MakeGetRequestAsync also checks whether a url contains this exact text to decide whether
        /// to log the raw response at debug level.
        /// </summary>
        private const string userURLwithSelection = "?$select=displayName,companyName,officeLocation,userPrincipalName,id,mail,userPrincipalName,imAddresses";
        
        /// <summary>
        /// Relative paths such as "sites/{id}/lists/{id}/items" are concatenated directly onto this
        /// value, so they must not begin with a slash.
        /// </summary>
        private static string graphAPIEndpoint = "https://graph.microsoft.com/v1.0/";

        #region Extension Method 
        /// <summary>
        /// For T = string the raw body is returned unchanged through a box and unbox, so callers
        /// that only need success can ask for string and test for null; every other T goes through
        /// Json.NET.
        /// </summary>
        private static T CustomJsonDeserializeObject<T>(this string json)
        {
            if (typeof(T) == typeof(string))
            {
                return (T)(object)json;
            }
            return JsonConvert.DeserializeObject<T>(json);
        }
        /// <summary>
        /// Returns readData itself when it already is a T; otherwise tries Convert.ChangeType. For
        /// example a byte[] with T = string throws InvalidCastException, since byte[] is not
        /// IConvertible, and gives null; other exceptions from ChangeType reach the caller's catch.
        /// </summary>
        private static T CastObjectToGeneric<T>(this Object readData)
        {
            if (readData is T)
            {
                return (T)readData;
            }
            try
            {
                return (T)Convert.ChangeType(readData, typeof(T));
            }
            catch (InvalidCastException)
            {
                return default(T);
            }
        }
        #endregion Extension Method
        /// <summary>
        /// Never throws for HTTP or network errors: failures are logged and returned as default(T),
        /// so callers must treat null as failure. A new HttpClient is created per call and
        /// disposed with it.
        /// </summary>
        public static async Task<T> MakeGetRequestAsync<T>(string token, string url, bool ignoreBaseUri = false, bool isResultBinary = false, Dictionary<string, string> customHeaders = null)
        {
            using HttpClient client = new HttpClient();
            try
            {
                // ignoreBaseUri lets callers pass absolute urls, such as the nextLink values
                // returned by paged Graph responses.
                string permUrl = ignoreBaseUri ? url : graphAPIEndpoint + url;

                var httpRequest = new HttpRequestMessage(
                                              HttpMethod.Get, permUrl);
                httpRequest.Headers.Add("Authorization", "Bearer " + token);
                // Request header names are validated on Add; putting a content header like
                // Content-Type in customHeaders throws InvalidOperationException, which the
                // general catch turns into default(T).
                if (customHeaders != null)
                {
                    foreach (var item in customHeaders)
                    {
                        httpRequest.Headers.Add(item.Key, item.Value);
                    }
                }
                HttpResponseMessage response = await client.SendAsync(httpRequest);
                if (response.IsSuccessStatusCode)
                {
                    if (!isResultBinary)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        // Only user and group-member listings built with userURLwithSelection have
                        // their full response logged at debug.
                        if (url.Contains(userURLwithSelection))
                        {
                            LoggingManager.log.Debug(result);
                        }
                        return result.CustomJsonDeserializeObject<T>();
                    }
                    else
                    {
                        // ReadAsByteArrayAsync already yields an array and ToArray copies it; only
                        // T = byte[] or object gets the data, other types fall to
                        // CastObjectToGeneric's conversion and usually default(T).
                        return (await response.Content.ReadAsByteArrayAsync()).ToArray().CastObjectToGeneric<T>();
                    }
                }
                else
                {
                    // For binary requests the error body is neither read nor logged; the caller
                    // just gets default(T).
                    if (isResultBinary)
                    {
                        return default(T);
                    }
                    string result = await response.Content.ReadAsStringAsync();
                    // The error body is parsed only to log it indented; if it is not JSON,
                    // Json.NET throws and the general catch logs that exception instead of the
                    // status line.
                    var errorJson = JsonConvert.DeserializeObject(result);
                    LoggingManager.log.Error($"HTTP POST REQUEST Status code = {response.StatusCode}, {response.ReasonPhrase}\n{JsonConvert.SerializeObject(errorJson, Formatting.Indented)}");
                    return default(T);
                }
            }
            catch (TaskCanceledException ex)
            {
                //When we have error: System.Threading.Tasks.TaskCanceledException:A task was cancelled., we need to check the CancellationToken
                LoggingManager.log.Error($"ex.CancellationToken.IsCancellationRequested is {ex.CancellationToken.IsCancellationRequested}");
                LoggingManager.log.Error($"If above variable is false, it's pretty safe to assume it was a timeout.");
                return default(T);
            }
            catch (Exception ex)
            {
                // Covers everything else, such as network errors, a success body that does not
                // match T, or a rejected header; the full exception goes to the log and the caller
                // gets default(T).
                LoggingManager.log.Error($"Cannot retrieve data from Graph : " + ex);
                return default(T);
            }
        }
        /// <summary>
        /// Same result contract as MakeGetRequestAsync: deserialized body on success, default(T)
        /// after logging on any failure.
        /// </summary>
        public static async Task<T> MakePostRequestAsync<T>(string token, string url, string jsonBody, bool ignoreBaseUri = false)
        {
            using HttpClient client = new HttpClient();
            try
            {
                string permUrl = ignoreBaseUri? url : graphAPIEndpoint + url;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // A null jsonBody makes GetBytes throw ArgumentNullException, which is caught
                // below and returned as default(T).
                var bytes = Encoding.UTF8.GetBytes(jsonBody);
                using (var content = new ByteArrayContent(bytes))
                {
                    //remove charset=utf-8 because it has issues on ms graph
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // The length comes from the encoded bytes, not the string: a body containing
                    // "é" counts that character as two bytes.
                    content.Headers.ContentLength = bytes.Length;

                    // The bearer token travels in the client's default headers, which is enough
                    // because the client lives only for this call.
                    var response = await client.PostAsync(permUrl, content);
                    if (response.IsSuccessStatusCode)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        return result.CustomJsonDeserializeObject<T>();
                    }
                    else
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        var errorJson = JsonConvert.DeserializeObject(result);
                        LoggingManager.log.Error($"HTTP POST REQUEST Status code = {response.StatusCode}, {response.ReasonPhrase}\n{JsonConvert.SerializeObject(errorJson, Formatting.Indented)}");
                        return default(T);
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                //When we have error: System.Threading.Tasks.TaskCanceledException:A task was cancelled., we need to check the CancellationToken
                LoggingManager.log.Error($"ex.CancellationToken.IsCancellationRequested is {ex.CancellationToken.IsCancellationRequested}");
                LoggingManager.log.Error($"If above variable is false, it's pretty safe to assume it was a timeout.");
                return default(T);
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error($"Cannot retrieve data from Graph : " + ex);
                return default(T);
            }
        }
        /// <summary>
        /// Builds a PATCH request by method name and sends it with SendAsync; success and failure
        /// handling match the POST helper.
        /// </summary>
        public static async Task<T> MakePatchRequestAsync<T>(string token, string url, string jsonBody, bool ignoreBaseUri = false)
        {
            using HttpClient client = new HttpClient();
            try
            {
                string permUrl = ignoreBaseUri ? url : graphAPIEndpoint + url;

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var bytes = Encoding.UTF8.GetBytes(jsonBody);
                using (var content = new ByteArrayContent(bytes))
                {
                    //remove charset=utf-8 because it has issues on ms graph
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    content.Headers.ContentLength = bytes.Length;
                  
                    // The request message holds the same content object, which the surrounding
                    // using disposes only after the response has been read.
                    var httprequest = new HttpRequestMessage(new HttpMethod("PATCH"), permUrl) { Content = content }; 
                    var response = await client.SendAsync(httprequest);
                    
                    if (response.IsSuccessStatusCode)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        return result.CustomJsonDeserializeObject<T>();
                    }
                    else
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        var errorJson = JsonConvert.DeserializeObject(result);
                        LoggingManager.log.Error($"HTTP POST REQUEST Status code = {response.StatusCode}, {response.ReasonPhrase}\n{JsonConvert.SerializeObject(errorJson, Formatting.Indented)}");
                        return default(T);
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                //When we have error: System.Threading.Tasks.TaskCanceledException:A task was cancelled., we need to check the CancellationToken
                LoggingManager.log.Error($"ex.CancellationToken.IsCancellationRequested is {ex.CancellationToken.IsCancellationRequested}");
                LoggingManager.log.Error($"If above variable is false, it's pretty safe to assume it was a timeout.");
                return default(T);
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error($"Cannot retrieve data from Graph : " + ex);
                return default(T);
            }
        }

        /// <summary>
        /// Streams the file instead of loading it into memory; the content type is always
        /// image/jpeg whatever the file holds, and a missing file ends in the general catch with
        /// default(T).
        /// </summary>
        public static async Task<T> MakeFileUploadPutRequestAsync<T>(string token, string url, string filePath, bool ignoreBaseUri = false)
        {
            using HttpClient client = new HttpClient();
            try
            {
                string permUrl = ignoreBaseUri ? url : graphAPIEndpoint + url;

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                using (FileStream stream = System.IO.File.OpenRead(filePath))
                {
                    using (var content = new StreamContent(stream))
                    {
                        content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                        // The length is taken from the open file stream so the request carries a
                        // fixed Content-Length.
                        content.Headers.ContentLength = stream.Length;

                        var httprequest = new HttpRequestMessage(new HttpMethod("PUT"), permUrl) { Content = content };
                        var response = await client.SendAsync(httprequest);

                        if (response.IsSuccessStatusCode)
                        {
                            string result = await response.Content.ReadAsStringAsync();
                            return result.CustomJsonDeserializeObject<T>();
                        }
                        else
                        {
                            string result = await response.Content.ReadAsStringAsync();
                            var errorJson = JsonConvert.DeserializeObject(result);
                            LoggingManager.log.Error($"HTTP POST REQUEST Status code = {response.StatusCode}, {response.ReasonPhrase}\n{JsonConvert.SerializeObject(errorJson, Formatting.Indented)}");
                            return default(T);
                        }
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                //When we have error: System.Threading.Tasks.TaskCanceledException:A task was cancelled., we need to check the CancellationToken
                LoggingManager.log.Error($"ex.CancellationToken.IsCancellationRequested is {ex.CancellationToken.IsCancellationRequested}");
                LoggingManager.log.Error($"If above variable is false, it's pretty safe to assume it was a timeout.");
                return default(T);
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error($"Cannot retrieve data from Graph : " + ex);
                return default(T);
            }
        }
        /// <summary>
        /// Builds a list item from the form values and posts it to the first list in
        /// GraphStaticObjects.SGraphList under the cached site; returns true only when the POST
        /// helper returned a body.
        /// </summary>
        public static async Task<bool> registerSharepointList(RegisViewModel regisViewModel, AppSettings appSettings, bool isProficPicUpload=false)
        {
            
            try
            {

                // A token failure throws CustomException here, which the catch below turns into
                // false.
                string token = await getTokenForGraphAsync();
                string siteID = GraphStaticObjects.SGraphSite.id;
                
                GraphItem newVisitor = new GraphItem();
                newVisitor.fields = new Fields();
                // Each value is trimmed before sending; any null form value throws
                // NullReferenceException, so nothing is posted and the method returns false.
                newVisitor.fields.FirstName = regisViewModel.FirstName.Trim();
                newVisitor.fields.LastName = regisViewModel.LastName.Trim();
                // The title joins the trimmed names with one space: FirstName "  Al" and LastName
                // "Bo " give Title "Al Bo".
                newVisitor.fields.Title = $"{newVisitor.fields.FirstName} {newVisitor.fields.LastName}";
                newVisitor.fields.Email = regisViewModel.Email.Trim();
                newVisitor.fields.CompanyName = regisViewModel.CompanyName.Trim();
                newVisitor.fields.LicensePlate = regisViewModel.LicensePlate.Trim();
                newVisitor.fields.PersonToVisit = regisViewModel.PersonToVisit.Trim();
                // Uses local time; Json.NET writes a local DateTime with its UTC offset.
                newVisitor.fields.CheckInDateTime = DateTime.Now;
                // NullValueHandling.Ignore leaves unset reference-type fields out of the body
                // instead of sending them as null.
                string jsonString = JsonConvert.SerializeObject(newVisitor, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });


                // Always the first list; an empty value collection throws
                // ArgumentOutOfRangeException and ends as false.
                string listID = GraphStaticObjects.SGraphList.value[0].id;


                // Asking for string means any success body counts; null here can only come from a
                // failed request.
                var itemPosting = await MakePostRequestAsync<string>(token, $"sites/{siteID}/lists/{listID}/items", jsonString);
                if (itemPosting == null)
                {
                    LoggingManager.log.Error("Could not register new visitor. Return null from POST");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error($"Could not register new visitor " + ex);
                return false;
            }
        }
        /// <summary>
        /// Changes the passed object itself: it gets a check-out time and its id is cleared, and
        /// both changes remain on the caller's object even when the update fails.
        /// </summary>
        public static async Task<bool> checkOutSharepointItem(Fields visitorToCheckout)
        {

            try
            {
                visitorToCheckout.CheckOutDateTime = DateTime.Now;
                string itemID = visitorToCheckout.id;
                //field id does not belong in the body, we will not serialize it later
                visitorToCheckout.id = null;
                // Because id was just set to null, NullValueHandling.Ignore keeps it out of the
                // body.
                string jsonString = JsonConvert.SerializeObject(visitorToCheckout, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                string token = await getTokenForGraphAsync();
                string siteID = GraphStaticObjects.SGraphSite.id;
                

                string listID = GraphStaticObjects.SGraphList.value[0].id;


                // PATCH on the item's fields resource updates only the fields present in the body.
                var itemPosting = await MakePatchRequestAsync<string>(token, $"sites/{siteID}/lists/{listID}/items/{itemID}/fields", jsonString);
                if (itemPosting == null)
                {
                    LoggingManager.log.Error("Could not checkout visitor. Return null from PUT");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error($"Could not register new visitor " + ex);
                return false;
            }
        }

        /// <summary>
        /// Returns items with no check-out time that were checked in during the last 24 hours,
        /// following every result page; returns null on any failure.
        /// </summary>
        public static async Task<List<GraphItem>> fetchVisitorSharepointForCheckout()
        {
            try
            {

                string siteID = GraphStaticObjects.SGraphSite.id;
                string listID = GraphStaticObjects.SGraphList.value[0].id;
                string _token = await getTokenForGraphAsync();
                string url = $"sites/{siteID}/lists/{listID}/";
                //only load items that have not been checked out and were checked in during the last day
                var permUrl = url + @"items?&expand=fields(select=ID,FirstName,LastName,Email,CheckInDatetime,CheckOutDateTime)&filter=fields/CheckOutDateTime eq null and fields/CheckInDateTime ge '"
                    + (DateTime.Now.AddDays(-1)).ToString("MM/dd/yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture) + "'";



                // The Prefer header goes through the customHeaders path of MakeGetRequestAsync and
                // is sent only on the first page, not on the nextLink requests.
                GraphItems items = await MakeGetRequestAsync<GraphItems>(_token, permUrl, false, false,new Dictionary<string, string> { { "Prefer", "allowthrottleablequeries" } });
                LoggingManager.log.Debug("show api on checkout :" + permUrl);
                if (items == null)
                {
                    return null;
                }

                // The first page is copied, then each nextLink is requested as an absolute url
                // until a page has no nextLink.
                List<GraphItem> listOfVisitorAtSharepoint = new List<GraphItem>();
                listOfVisitorAtSharepoint.AddRange(items.value);
                string nextLink = items.nextLink;
                while (nextLink != null)
                {
                    // If a later page fails, _ritem is null and the NullReferenceException makes
                    // the whole method return null instead of a partial list.
                    GraphItems _ritem = await MakeGetRequestAsync<GraphItems>(_token, nextLink, true);
                    listOfVisitorAtSharepoint.AddRange(_ritem.value);
                    nextLink = _ritem.nextLink;
                }

                return listOfVisitorAtSharepoint;
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error($"Could not fetch checked-in visitor " + ex);
                return null;
            }
        }

        /// <summary>
        /// Has no catch of its own: a missing group, an empty group or a token failure reaches the
        /// caller as CustomException.
        /// </summary>
        public static async Task<List<GraphUser>> ListUsersOfADGroup(string ADGroupName)
        {
        

            string token = await getTokenForGraphAsync();


            // Single quotes are doubled to keep the OData string literal intact: a name "R'D"
            // becomes the filter value 'R''D'.
            GraphGroup groupString = await MakeGetRequestAsync<GraphGroup>(token, $"groups?$filter=displayName eq '{ADGroupName?.Replace("'", "''")}'");
            if (groupString == null || groupString.value == null || groupString.value?.Count == 0)
            {
                throw new CustomException($"No {ADGroupName} Group in Azure Directory.");
            }

            // When several groups share the display name, the first one returned is used.
            string groupID = groupString.value[0].id;

            // Gives a url like "groups/{id}/members/?$select=...", which also makes
            // MakeGetRequestAsync log the raw member list.
            string username = $"groups/{groupID}/members/{userURLwithSelection}";

            GraphUsers listUser = await MakeGetRequestAsync<GraphUsers>(token, username);
            if (listUser == null || listUser.value == null || listUser.value?.Count == 0)
            {
                throw new CustomException($"No member in {ADGroupName} Group in Azure Directory. Please add at least 1 member.");
            }
            if (Application.Current.Dispatcher.CheckAccess())//If various thread is accessing this simulatenously that means the dispatcher not availalbe and application got blocked. check with various user upload
            {
                // Select with ToList is run only to execute the lambda, giving each first-page
                // user the default photo; on a worker thread the next branch does this through the
                // dispatcher, and Invoke blocks until it finishes.
                listUser.value.Select(c => { c.Photo = FunctionHelper.DefaultEmployeePhoto; return c; }).ToList();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => { listUser.value.Select(c => { c.Photo = FunctionHelper.DefaultEmployeePhoto; return c; }).ToList(); });
            }
            List<GraphUser> users = new List<GraphUser>();
            users.AddRange(listUser.value);
            string nextLink = listUser.nextLink;
            while (nextLink != null)
            {
                GraphUsers _ritem = await MakeGetRequestAsync<GraphUsers>(token, nextLink, true);
                // Later pages get the default photo on whatever thread the await resumed on,
                // without the dispatcher.
                _ritem.value.Select(c => { c.Photo = FunctionHelper.DefaultEmployeePhoto; return c; }).ToList();
                users.AddRange(_ritem.value);
                nextLink = _ritem.nextLink;
            }
            return users;
        }

        /// <summary>
        /// Same paging and default-photo steps as ListUsersOfADGroup but for all directory users;
        /// any failure, and also an empty first page, gives null instead of an exception.
        /// </summary>
        public static async Task<List<GraphUser>> ListUsers()
        {
        
          
            try
            {

                string token = await getTokenForGraphAsync();


                string username = $"users/{userURLwithSelection}";
    

                GraphUsers listUser = await MakeGetRequestAsync<GraphUsers>(token, username);
                if (listUser == null || listUser.value == null || listUser.value?.Count == 0)
                {
                    return null;
                }
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    listUser.value.Select(c => { c.Photo = FunctionHelper.DefaultEmployeePhoto; return c; }).ToList();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() => { listUser.value.Select(c => { c.Photo = FunctionHelper.DefaultEmployeePhoto; return c; }).ToList(); });
                }
                List<GraphUser> users = new List<GraphUser>();
                users.AddRange(listUser.value);
                string nextLink = listUser.nextLink;
                while (nextLink != null)
                {
                    GraphUsers _ritem = await MakeGetRequestAsync<GraphUsers>(token, nextLink, true);
                    _ritem.value.Select(c => { c.Photo = FunctionHelper.DefaultEmployeePhoto; return c; }).ToList();
                    users.AddRange(_ritem.value);
                    nextLink = _ritem.nextLink;
                }
                return users;
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error($"Could not fetch employees :"+ex);
                return null;
            }
        }

        /// <summary>
        /// Downloads the user's photo bytes instead of setting anything; a non-success status, such
        /// as a user with no photo, gives null, while request errors are logged and rethrown.
        /// </summary>
        public static async Task<byte[]> setPhotoUser(GraphUser user, string token)
        {

            try
            {

                using HttpClient client = new HttpClient();
                // Absolute url built directly from the endpoint, so this call does not go through
                // the shared request helpers.
                string url = graphAPIEndpoint + $"users/{user.id}" + "/photo/$value";

                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                client.DefaultRequestHeaders.Add("Accept", "application/json");


                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        Stream receiveStream = await response.Content.ReadAsStreamAsync();
                        // The buffer is sized from the response stream's Length and filled by a
                        // single Read call.
                        var bufferPic = new byte[receiveStream.Length];
                        receiveStream.Read(bufferPic, 0, (int)receiveStream.Length);
                        return bufferPic;
                    }
                    else
                        return null;
                }
            }
            catch (HttpRequestException e)
            {
                LoggingManager.log.Error($"Error Fetching user profile : " + e.Message, e);
                // Unlike the request helpers, failures here are logged and then passed on to the
                // caller.
                throw e;
            }
            catch (TaskCanceledException ex)
            {
                LoggingManager.log.Error($"Error Fetching user profile : " + ex.Message, ex);
                //When we have error: System.Threading.Tasks.TaskCanceledException:A task was cancelled., we need to check the CancellationToken
                LoggingManager.log.Error($"ex.CancellationToken.IsCancellationRequested is {ex.CancellationToken.IsCancellationRequested}");
                LoggingManager.log.Error($"If above variable is false, it's pretty safe to assume it was a timeout.");
                throw ex;
            }
            catch (Exception e)
            {
                LoggingManager.log.Error($"Error Fetching user profile : " + e.Message, e);
                throw e;
            }
        }
    }
}
