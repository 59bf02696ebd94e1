/*
 * Wraps one HttpClient that attaches the same HTTP Basic header to every request and turns each
 * public call into a single request through SendAsync. SendAsync writes any body as JSON without
 * null properties, sends it and reads the answer as text. A success answer is deserialized into
 * the requested model type. A failing status, or a server that cannot be reached, becomes an
 * IoTServerCommunicationException. The instance owns the HttpClient, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cydevik.IoTTicket.RestClient.Exceptions;
using Cydevik.IoTTicket.RestClient.Model;
using Newtonsoft.Json;

namespace Cydevik.IoTTicket.RestClient
{
    /// <summary>
    /// Client of the IoT server's REST API; every path is relative to the base address, which must
    /// end with a slash.
    /// </summary>
    public class IoTTicketClient : IDisposable
    {
        /// <summary>
        /// Null properties are left out when writing, so a value without a timestamp sends no "ts"
        /// at all; on reading, a JSON null leaves the property at its default.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private readonly HttpClient _httpClient;

        public IoTTicketClient(Uri baseAddress, string username, SecureString password)
        {
            _httpClient = new HttpClient { BaseAddress = baseAddress };
            // NetworkCredential is used only to turn the SecureString into the plain string the
            // header needs.
            var plainPassword = new NetworkCredential(string.Empty, password).Password;
            // Basic authentication carries base64 of "user:password"; for example, user "a" with
            // password "b" gives "YTpi".
            var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + plainPassword));
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", basic);
        }

        public Task<PagedResult<DeviceDetails>> GetDevicesAsync(int limit, int offset, CancellationToken cancellationToken)
        {
            return SendAsync<PagedResult<DeviceDetails>>(HttpMethod.Get, string.Format("devices/?limit={0}&offset={1}", limit, offset), null, cancellationToken);
        }

        public Task<DeviceDetails> RegisterDeviceAsync(Device device, CancellationToken cancellationToken)
        {
            return SendAsync<DeviceDetails>(HttpMethod.Post, "devices/", device, cancellationToken);
        }

        public Task<WriteResult> WriteDatapointCollectionAsync(string deviceId, IEnumerable<DatanodeWritableValue> values, CancellationToken cancellationToken)
        {
            // Escaping keeps a slash or space in the id inside one path segment, so "a b" becomes
            // "a%20b".
            return SendAsync<WriteResult>(HttpMethod.Post, "process/write/" + Uri.EscapeDataString(deviceId) + "/", values, cancellationToken);
        }

        public Task<ProcessValues> ReadProcessDataAsync(DatanodeQueryCriteria criteria, CancellationToken cancellationToken)
        {
            // Each name is escaped on its own and the names are joined with commas, so "Temp C"
            // and "Load" give "Temp%20C,Load". Datanodes must not be null.
            var datanodes = string.Join(",", criteria.Datanodes.Select(Uri.EscapeDataString));
            return SendAsync<ProcessValues>(HttpMethod.Get, "process/read/" + Uri.EscapeDataString(criteria.DeviceId) + "/?datanodes=" + datanodes, null, cancellationToken);
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken cancellationToken)
        {
            // The relative path resolves against BaseAddress, so a base of ".../api/v1" without a
            // slash plus "devices/" would give ".../api/devices/".
            var request = new HttpRequestMessage(method, path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");
            }

            HttpResponseMessage response;
            // Only HttpRequestException is wrapped; a cancelled token or an HttpClient timeout
            // still surfaces as TaskCanceledException.
            try
            {
                response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                throw new IoTServerCommunicationException("Cannot reach " + _httpClient.BaseAddress, ex);
            }

            using (response)
            {
                // The body is read before the status is checked so that the server's error text
                // can go into the exception message.
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new IoTServerCommunicationException(string.Format("{0} {1} answered {2}: {3}", method, path, response.StatusCode, content), response.StatusCode);
                }
                return JsonConvert.DeserializeObject<T>(content, JsonSettings);
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
