using System;
using System.Net;

namespace Cydevik.IoTTicket.RestClient.Exceptions
{
    /// <summary>
    /// The server answered with a status that is not a success, or could not be reached at all; in
    /// the latter case InnerException holds the HttpRequestException and HttpStatusCode is 0.
    /// </summary>
    public class IoTServerCommunicationException : Exception
    {
        public IoTServerCommunicationException(string message, HttpStatusCode httpStatusCode)
            : base(message)
        {
            HttpStatusCode = httpStatusCode;
        }

        public IoTServerCommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public HttpStatusCode HttpStatusCode { get; private set; }
    }
}
