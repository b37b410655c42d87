/*
 * Configures Web API so every response is formatted as JSON with a fixed date layout. It then
 * enables attribute routes and a conventional "{controller}/{action}/{id}" route with an optional
 * id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Web.Http;

namespace WelveNix.WebAPI
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            ConfigureApi(config);

            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }



        /// <summary>
        /// 接管默认的JsonMediaTypeFormatter,将自定义的格式替换
        /// </summary>
        /// <param name="config"></param>
        public static void ConfigureApi(HttpConfiguration config)
        {
            var jsonFormatter = new JsonMediaTypeFormatter();
            var settings = jsonFormatter.SerializerSettings;
            // The quoted literals pin the separators to '-', ' ' and ':' whatever the culture.
            settings.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter() { DateTimeFormat = "yyyy'-'MM'-'dd' 'HH':'mm':'ss" });
            // DefaultContractResolver keeps property names as declared, such as HandlerResult's
            // lower-case state and total.
            settings.ContractResolver = new DefaultContractResolver();

            // Replacing IContentNegotiator means the Accept header no longer picks the formatter;
            // this JSON one is always chosen.
            config.Services.Replace(typeof(IContentNegotiator), new JsonContentNegotiator(jsonFormatter));
        }

        public class JsonContentNegotiator : IContentNegotiator
        {
            private readonly JsonMediaTypeFormatter _jsonFormatter;

            public JsonContentNegotiator(JsonMediaTypeFormatter formatter)
            { _jsonFormatter = formatter; }

            /// <summary>
            /// Ignores the type, request and candidate formatters and always returns the JSON
            /// formatter with application/json.
            /// </summary>
            public ContentNegotiationResult Negotiate(Type type, HttpRequestMessage request, IEnumerable<MediaTypeFormatter> formatters)
            {
                var result = new ContentNegotiationResult(_jsonFormatter, new MediaTypeHeaderValue("application/json"));
                return result;
            }
        }
    }
}
