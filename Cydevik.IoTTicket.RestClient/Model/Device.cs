/*
 * Models the device JSON of the REST API. Device is what is posted to register, DeviceDetails is
 * the server's answer with the id it assigned, and PagedResult wraps one page of a listing whose
 * entries sit under "items".
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Cydevik.IoTTicket.RestClient.Model
{
    /// <summary>
    /// A device to register.
    /// </summary>
    public class Device
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("attributes")]
        public IEnumerable<DeviceAttribute> Attributes { get; set; }
    }

    /// <summary>
    /// A registered device with the id the server gave it.
    /// </summary>
    public class DeviceDetails : Device
    {
        [JsonProperty("deviceId")]
        public string Id { get; set; }
    }

    public class DeviceAttribute
    {
        public DeviceAttribute(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// One page of a listing.
    /// </summary>
    public class PagedResult<T>
    {
        [JsonProperty("items")]
        public IEnumerable<T> Result { get; set; }

        public bool ContainsAnyItem
        {
            // False both when "items" was missing, which leaves Result null, and when it is an
            // empty list.
            get { return Result != null && Result.Any(); }
        }
    }
}
