/*
 * Carries an id and a URL as an event response.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Talmevio.Contracts
{
    public class GryphonEventResponse
    {
        public string Id { get; set; }
        public Uri Url { get; set; }
    }
}
