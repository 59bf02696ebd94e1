/*
 * Models the process data JSON: values to write go out as name, "v", unit and "ts", a write
 * answers with a count, and a read answers with datanodes that each hold a list of values.
 * Timestamps travel as Unix milliseconds in "ts". Private JsonProperty members, which Json.NET
 * sees even though they are private, map them to and from DateTime.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydevik.IoTTicket.RestClient.Model
{
    /// <summary>
    /// A value to write to a datanode of a device; Timestamp null lets the server stamp it.
    /// </summary>
    public class DatanodeWritableValue
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("v")]
        public object Value { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonIgnore]
        public DateTime? Timestamp { get; set; }

        [JsonProperty("ts")]
        private long? UnixTimestamp
        {
            // DateTimeOffset takes a Local or Unspecified DateTime as local time and then removes
            // the offset, so 12:00 local at UTC+2 is sent as the milliseconds of 10:00 UTC.
            get { return Timestamp.HasValue ? new DateTimeOffset(Timestamp.Value).ToUnixTimeMilliseconds() : (long?)null; }
        }
    }

    public class WriteResult
    {
        [JsonProperty("totalWritten")]
        public int TotalWriteCount { get; set; }
    }

    /// <summary>
    /// The datanodes of one device to read.
    /// </summary>
    public class DatanodeQueryCriteria
    {
        public DatanodeQueryCriteria(string deviceId, IEnumerable<string> datanodes)
        {
            DeviceId = deviceId;
            Datanodes = datanodes;
        }

        public string DeviceId { get; private set; }

        public IEnumerable<string> Datanodes { get; private set; }
    }

    public class ProcessValues
    {
        [JsonProperty("datanodeReads")]
        public IEnumerable<DatanodeRead> Datanodes { get; set; }
    }

    public class DatanodeRead
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("values")]
        public IEnumerable<DatanodeValueData> Values { get; set; }
    }

    public class DatanodeValueData
    {
        [JsonProperty("v")]
        public object Value { get; set; }

        [JsonIgnore]
        public DateTime Timestamp { get; set; }

        [JsonProperty("ts")]
        private long UnixTimestamp
        {
            // Set-only, so it is filled from JSON and never written back; the instant is converted
            // to local time.
            set { Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime; }
        }
    }
}
