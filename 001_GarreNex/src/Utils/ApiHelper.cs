/*
 * Sends authenticated HTTP requests (GET, POST, PATCH, DELETE and a file PUT) and turns each
 * successful response body into the caller's type T. Every public method does the same steps:
 * build its own HttpClient, attach the token as a Bearer Authorization header, and send. On a
 * success status it hands the body to CustomJsonDeserializeObject, or for a binary GET to
 * CastObjectToGeneric. Error statuses and exceptions are not thrown to the caller; they are logged
 * through LoggingManager.log and the method returns default(T), so null or zero is the only
 * failure signal the caller gets. The class has no fields, so calls share no state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace GarreNex.Utils {
    public static class ApiHelper {
        /// <summary>
        /// Returns the raw body untouched when T is string, so a body of "\"abc\"" read as string
        /// keeps its quotes; any other T goes through Json.NET, e.g. "42" with T=int gives 42. A
        /// body that isn't valid JSON for T throws here, and the calling method's catch turns that
        /// into a logged default(T).
        /// </summary>
        private static T CustomJsonDeserializeObject<T>(this string json)
        {
            if (typeof(T) == typeof(string))
            {
                // The cast goes through object because the compiler won't convert a string
                // straight to an open type parameter.
                return (T)(object)json;
            }

            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Only called for binary GETs. When T is byte[] or object, the array is returned as is.
        /// For any other T, Convert.ChangeType is tried; a byte array doesn't implement
        /// IConvertible, so that normally ends in InvalidCastException and default(T).
        /// </summary>
        private static T CastObjectToGeneric<T>(this Object readData)
        {
            if (readData is T)
                return (T)readData;

            try
            {
                return (T)Convert.ChangeType(readData, typeof(T));
            }
            catch (InvalidCastException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// The token is added to this request's own headers, and customHeaders are added after it.
        /// A content-only header such as Content-Type makes Headers.Add throw, and the generic
        /// catch then returns default(T). Set isResultBinary to read the body as bytes, for T such
        /// as byte[].
        /// </summary>
        public static async Task<T> MakeGetRequestAsync<T>(string token, string absUri, bool isResultBinary = false, Dictionary<string, string> customHeaders = null)
        {
            using HttpClient client = new HttpClient();
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, absUri);

                request.Headers.Add("Authorization", "Bearer " + token);

                if (customHeaders != null)
                {
                    foreach (KeyValuePair<string, string> row in customHeaders)
                    {
                        request.Headers.Add(row.Key, row.Value);
                    }
                }

                HttpResponseMessage response = await client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    if (isResultBinary == false)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        return responseBody.CustomJsonDeserializeObject<T>();
                    }
                    else
                    {
                        var binaryResultValue = (await response.Content.ReadAsByteArrayAsync()).ToArray();

                        return binaryResultValue.CastObjectToGeneric<T>();
                    }
                }
                else
                {
                    // A failed binary request returns here, before both the status log and the
                    // closing "Error connect" line, so a binary failure leaves no log entry at
                    // all.
                    if (isResultBinary)
                    {
                        return default(T);
                    }

                    // A failed text request logs status, reason and body, then falls through to
                    // the closing log line and default(T).
                    string responseBody = await response.Content.ReadAsStringAsync();

                    LoggingManager.log.Error($"HTTP GET REQUEST Status code = {response.StatusCode}, {response.ReasonPhrase}\n, {responseBody}");
                }
            }
            catch (TaskCanceledException ex)
            {
                // No cancellation token is passed to SendAsync, so this branch is mostly reached
                // when the client's own timeout, 100 seconds by default, cancels the request.
                LoggingManager.log.Error($"ex.CancellationToken.IsCancellationRequested is {ex.CancellationToken.IsCancellationRequested}");
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Cannot retrieve data from API : " + ex.Message);
            }

            // Reached after an error status or either catch, so each such failure writes two log
            // lines; only a success or the binary early return skips it.
            LoggingManager.log.Error("Error connect with API : " + absUri);

            return default(T);
        }

        /// <summary>
        /// Unlike the GET, the token goes on client.DefaultRequestHeaders, which affects only this
        /// call because the client is created and disposed here. A null jsonBody makes GetBytes
        /// throw, which ends in the generic catch.
        /// </summary>
        public static async Task<T> MakePostRequestAsync<T>(string token, string absUri, string jsonBody)
        {
            using HttpClient client = new HttpClient();
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                byte[] byteData = Encoding.UTF8.GetBytes(jsonBody);

                using (ByteArrayContent content = new ByteArrayContent(byteData))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // Content-Length counts bytes, not characters: {"a":"é"} has 9 characters but
                    // 10 UTF-8 bytes, because é takes two.
                    content.Headers.ContentLength = byteData.Length;

                    HttpResponseMessage response = await client.PostAsync(absUri, content);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        return responseBody.CustomJsonDeserializeObject<T>();
                    }
                    else
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        // The error body is parsed and re-serialized with indentation only for the
                        // log. A body that isn't JSON throws here, so the status line is never
                        // written and the generic catch logs the parser message instead.
                        dynamic jsonResult = JsonConvert.DeserializeObject(responseBody);
                        LoggingManager.log.Error($"HTTP POST REQUEST Status code = {response.StatusCode}, {response.ReasonPhrase}\n{JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented)}");
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                LoggingManager.log.Error($"ex.CancellationToken.IsCancellationRequested is {ex.CancellationToken.IsCancellationRequested}");
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Cannot retrieve data from API : " + ex.Message);
            }

            LoggingManager.log.Error("Error connect with API : " + absUri);

            return default(T);
        }

        /// <summary>
        /// Uses the same body handling as the POST, but the request is built as an explicit
        /// HttpRequestMessage with method PATCH and sent through SendAsync.
        /// </summary>
        public static async Task<T> MakePatchRequestAsync<T>(string token, string absUri, string jsonBody)
        {
            using HttpClient client = new HttpClient();
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                byte[] byteData = Encoding.UTF8.GetBytes(jsonBody);

                using (ByteArrayContent content = new ByteArrayContent(byteData))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    content.Headers.ContentLength = byteData.Length;

                    HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), absUri) { Content = content };

                    HttpResponseMessage response = await client.SendAsync(request);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        return responseBody.CustomJsonDeserializeObject<T>();
                    }
                    else
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        dynamic jsonResult = JsonConvert.DeserializeObject(responseBody);
                        LoggingManager.log.Error($"HTTP PATCH REQUEST Status code = {response.StatusCode}, {response.ReasonPhrase}\n{JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented)}");
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                LoggingManager.log.Error($"ex.CancellationToken.IsCancellationRequested is {ex.CancellationToken.IsCancellationRequested}");
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Cannot retrieve data from API : " + ex.Message);
            }

            LoggingManager.log.Error("Error connect with API : " + absUri);

            return default(T);
        }

        /// <summary>
        /// Sends no body. With T=string, the raw response text is returned even if it is empty.
        /// </summary>
        public static async Task<T> MakeDeleteRequestAsync<T>(string token, string absUri)
        {
            using HttpClient client = new HttpClient();
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                HttpResponseMessage response = await client.DeleteAsync(absUri);

                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    return responseBody.CustomJsonDeserializeObject<T>();
                }
                else
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    dynamic jsonResult = JsonConvert.DeserializeObject(responseBody);
                    LoggingManager.log.Error($"HTTP DELETE REQUEST Status code = {response.StatusCode}, {response.ReasonPhrase}\n{JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented)}");
                }
            }
            catch (TaskCanceledException ex)
            {
                LoggingManager.log.Error($"ex.CancellationToken.IsCancellationRequested is {ex.CancellationToken.IsCancellationRequested}");
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Cannot retrieve data from API : " + ex.Message);
            }

            LoggingManager.log.Error("Error connect with API : " + absUri);

            return default(T);
        }
        /// <summary>
        /// The file is sent through a StreamContent and is always labelled image/jpeg, whatever it
        /// contains; Content-Length is the file size taken from stream.Length. A missing or locked
        /// file makes OpenRead throw inside the try, so the call logs and returns default(T).
        /// </summary>
        public static async Task<T> MakeFileUploadPutRequestAsync<T>(string token, string absUri, string filePath)
        {
            using HttpClient client = new HttpClient();
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // The file stays open until the response body has been read, because these using
                // blocks close only after the return.
                using (FileStream stream = System.IO.File.OpenRead(filePath))
                {
                    using (StreamContent streamContent = new StreamContent(stream))
                    {
                        streamContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                        streamContent.Headers.ContentLength = stream.Length;

                        HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PUT"), absUri) { Content = streamContent };

                        HttpResponseMessage response = await client.SendAsync(request);

                        if (response.IsSuccessStatusCode)
                        {
                            string responseBody = await response.Content.ReadAsStringAsync();
                            return responseBody.CustomJsonDeserializeObject<T>();
                        }
                        else
                        {
                            string responseBody = await response.Content.ReadAsStringAsync();
                            dynamic jsonResult = JsonConvert.DeserializeObject(responseBody);
                            LoggingManager.log.Error($"HTTP FILEUPLOAD REQUEST Status code = {response.StatusCode}, {response.ReasonPhrase}\n{JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented)}");
                        }
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                LoggingManager.log.Error($"ex.CancellationToken.IsCancellationRequested is {ex.CancellationToken.IsCancellationRequested}");
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Cannot retrieve data from API : " + ex.Message);
            }
            LoggingManager.log.Error("Error connect with API : " + absUri);
            return default(T);
        }
    }
}
