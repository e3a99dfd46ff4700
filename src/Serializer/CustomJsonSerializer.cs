/*
 * Lets RestSharp use Json.NET for request bodies and for response parsing by implementing both of
 * its serializer interfaces around one JsonSerializer. Serialize writes an object to a JSON
 * string. Deserialize reads response.Content into T. Both call the serializer passed to the
 * constructor.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serialization;
using System.IO;

namespace NorvaLix.Serializer
{
    //Wrapper of JSON.NET serializer to allow us control namespace of API, JSON.NET default read/write with root namespace but when we work with Web API seems we should read/write without namespace
    //source: https://stackoverflow.com/questions/40234023/how-to-add-custom-serializer-info-to-restsharp-asp-net-5-restclient
    public class CustomJsonSerializer : RestSharp.Serializers.ISerializer, RestSharp.Deserializers.IDeserializer
    {
        private JsonSerializer serializer;

        public CustomJsonSerializer()
        {
        }

        /// <summary>
        /// Only this constructor sets the serializer that Serialize and Deserialize call.
        /// </summary>
        public CustomJsonSerializer(JsonSerializer serializer)
        {
            this.serializer = serializer;
        }

        public string ContentType
        {
            get { return "application/json"; }
            // The setter ignores assignments, so ContentType always reads application/json.
            set { }
        }

        public string DateFormat { get; set; }
        public string Namespace { get; set; }
        public string RootElement { get; set; }

        public string Serialize(object obj)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    serializer.Serialize(jsonTextWriter, obj);
                    return stringWriter.ToString();
                }
            }
        }

        public T Deserialize<T>(IRestResponse response)
        {
            var content = response.Content;
            using (var stringReader = new StringReader(content))
            {
                using (var jsonTextReader = new JsonTextReader(stringReader))
                {
                    return serializer.Deserialize<T>(jsonTextReader);
                }
            }
        }

        /// <summary>
        /// Builds a new instance on every access, with Json.NET set to leave out null-valued
        /// members when writing.
        /// </summary>
        public static CustomJsonSerializer Default
        {
            get
            {
                return new CustomJsonSerializer(
                    new JsonSerializer()
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    }
                );
            }
        }

        public static CustomJsonSerializer Instance => new CustomJsonSerializer();
    }

}
