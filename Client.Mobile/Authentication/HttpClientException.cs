using System;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Newtonsoft.Json.Linq;

namespace Client.Mobile.Authentication
{
    /// <summary>
    /// Http client calling services exception
    /// </summary>
    [Serializable]
    public class HttpClientException : Exception
    {
        /// <summary>
        /// Gets the HTTP response status code from client <see cref="HttpStatusCode"/>.
        /// </summary>
        public HttpStatusCode StatusCode { get; }
        
        /// <summary>
        /// Gets the Uri requested by http client.
        /// </summary>
        public Uri Uri { get; }

        /// <summary>
        /// Gets the original error message from server if defined.
        /// </summary>
        public string MessageOriginal => base.Message;
        
        /// <summary>
        /// <see cref="Exception.HttpClientException(System.Net.HttpStatusCode,string)"/> 
        /// </summary>
        public HttpClientException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// <see cref="Exception.HttpClientException(System.Net.HttpStatusCode,System.Uri,string)"/> 
        /// </summary>
        public HttpClientException(HttpStatusCode statusCode, Uri uri, string message) : base(message)
        {
            StatusCode = statusCode;
            Uri = uri;
        }
        
        /// <summary>
        /// <see cref="Exception.HttpClientException(System.Net.HttpStatusCode,string,System.Exception)"/> 
        /// </summary>
        public HttpClientException(HttpStatusCode statusCode, string message, Exception innerException) : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// <see cref="Exception.HttpClientException(System.Net.HttpStatusCode,System.Uri,string,System.Exception)"/> 
        /// </summary>
        public HttpClientException(HttpStatusCode statusCode, Uri uri, string message, Exception innerException) : base(message, innerException)
        {
            StatusCode = statusCode;
            Uri = uri;
        }

        /// <summary>
        /// Initializes the <see cref="HttpClientException" /> class using deserialized 
        /// data. This allows this exception type to pass through 
        /// WCF service boundaries. For details see WCF 'Using Data Contracts'.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected HttpClientException(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
            StatusCode = (HttpStatusCode) info.GetInt32("StatusCode");
            var uri = info.GetString("Uri");
            Uri = uri == null ? null : new Uri(uri);
        }
        
        /// <summary>
        /// A method requested by the <see cref="T:System.Exception" /> class 
        /// to serialize this exception.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            info.AddValue("StatusCode", (int) StatusCode);
            // OriginalString is stored so the Uri round-trips exactly; a missing Uri is stored as
            // null and restored as null.
            info.AddValue("Uri", Uri?.OriginalString);
            
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        public override string Message => $"[{StatusCode}] HttpClient error: {base.Message}{(Uri == null ? "" : Environment.NewLine + Uri.AbsolutePath)}";

        /// <summary>
        /// Expects the message to be a JSON object; reads its "errorMessage" field, falling back to
        /// the raw text when that field is missing or blank. Non-JSON text makes JObject.Parse
        /// throw.
        /// </summary>
        public string GetErrorMessage()
        {
            var errorMessage = JObject.Parse(base.Message)["errorMessage"]?.ToString();
            return !string.IsNullOrWhiteSpace(errorMessage) ? errorMessage : base.Message;
        }
    }
    
    /// <summary>
    /// Http client calling service UnAuthorizedException
    /// </summary>
    [Serializable]
    public class HttpUnauthorizedException : HttpClientException
    {
        /// <summary>
        /// <see cref="Exception.HttpUnauthorizedException(string,string)"/> 
        /// </summary>
        public HttpUnauthorizedException(string message) : this(null, message)
        {
        }

        /// <summary>
        /// <see cref="Exception.HttpUnauthorizedException(System.Uri,string)"/> 
        /// </summary>
        public HttpUnauthorizedException(Uri uri, string message) : base(HttpStatusCode.Unauthorized, uri, message)
        {
        }
    }

    /// <summary>
    /// Http client calling service NotFoundException
    /// </summary>
    [Serializable]
    public class HttpNotFoundException : HttpClientException
    {
        /// <summary>
        /// <see cref="Exception.HttpNotFoundException(string,string)"/> 
        /// </summary>
        public HttpNotFoundException(string message) : this(null, message)
        {
        }

        /// <summary>
        /// <see cref="Exception.HttpNotFoundException(System.Uri,string)"/> 
        /// </summary>
        public HttpNotFoundException(Uri uri, string message) : base(HttpStatusCode.NotFound, uri, message)
        {
        }
    }

    /// <summary>
    /// Http client calling service ForbiddenException
    /// </summary>
    [Serializable]
    public class HttpForbiddenException : HttpClientException
    {
        /// <summary>
        /// <see cref="Exception.HttpForbiddenException(string,string)"/> 
        /// </summary>
        public HttpForbiddenException(string message) : this(null, message)
        {
        }

        /// <summary>
        /// <see cref="Exception.HttpForbiddenException(System.Uri,string)"/> 
        /// </summary>
        public HttpForbiddenException(Uri uri, string message) : base(HttpStatusCode.Forbidden, uri, message)
        {
        }
    }

    /// <summary>
    /// Http client calling service ServiceUnavailableException
    /// </summary>
    [Serializable]
    public class HttpServiceUnavailableException : HttpClientException
    {
        /// <summary>
        /// <see cref="Exception.HttpServiceUnavailableException(string,string)"/> 
        /// </summary>
        public HttpServiceUnavailableException(string message) : this(null, message)
        {
        }

        /// <summary>
        /// <see cref="Exception.HttpServiceUnavailableException(System.Uri,string)"/> 
        /// </summary>
        public HttpServiceUnavailableException(Uri uri, string message) : base(HttpStatusCode.ServiceUnavailable, uri, message)
        {
        }
    }

    /// <summary>
    /// Http client calling service InternalServerErrorException
    /// </summary>
    [Serializable]
    public class HttpInternalServerErrorException : HttpClientException
    {
        /// <summary>
        /// <see cref="Exception.HttpInternalServerErrorException(string,string)"/> 
        /// </summary>
        public HttpInternalServerErrorException(string message) : this(null, message)
        {
        }

        /// <summary>
        /// <see cref="Exception.HttpInternalServerErrorException(System.Uri,string)"/> 
        /// </summary>
        public HttpInternalServerErrorException(Uri uri, string message) : base(HttpStatusCode.InternalServerError, uri, message)
        {
        }
    }

    /// <summary>
    /// Http client calling service BadRequestException
    /// </summary>
    [Serializable]
    public class HttpBadRequestException : HttpClientException
    {
        /// <summary>
        /// <see cref="Exception.HttpBadRequestException(string,string)"/> 
        /// </summary>
        public HttpBadRequestException(string message) : this(null, message)
        {
        }

        /// <summary>
        /// <see cref="Exception.HttpBadRequestException(System.Uri,string)"/> 
        /// </summary>
        public HttpBadRequestException(Uri uri, string message) : base(HttpStatusCode.BadRequest, uri, message)
        {
        }
    }

    /// <summary>
    /// Http client calling service PaymentRequiredException
    /// </summary>
    [Serializable]
    public class HttpPaymentRequiredException : HttpClientException
    {
        /// <summary>
        /// <see cref="Exception.HttpPaymentRequiredException(string,string)"/> 
        /// </summary>
        public HttpPaymentRequiredException(string message) : this(null, message)
        {
        }

        /// <summary>
        /// <see cref="Exception.HttpPaymentRequiredException(System.Uri,string)"/>
        /// </summary>
        public HttpPaymentRequiredException(Uri uri, string message) : base(HttpStatusCode.PaymentRequired, uri, message)
        {
        }
    }
}
