// Stand-in for Swashbuckle (Swashbuckle.Core, which no registry serves that these parts can take), called by the parts
// only off Mono. It keeps the settings given to EnableSwagger (type mappings, API version and title, XML comment files)
// and maps no swagger or swagger-ui route.
namespace Swashbuckle.Application
{
    using System;
    using System.Collections.Generic;
    using System.Web.Http;
    using Swashbuckle.Swagger;

    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
        {
            var config = new SwaggerDocsConfig();
            configure?.Invoke(config);
            return new SwaggerEnabledConfiguration(httpConfig, config);
        }
    }

    public class SwaggerDocsConfig
    {
        public IDictionary<Type, Func<Schema>> TypeMappings { get; } = new Dictionary<Type, Func<Schema>>();

        public string ApiVersion { get; private set; }

        public string Title { get; private set; }

        public IList<string> XmlCommentsPaths { get; } = new List<string>();

        public void MapType<T>(Func<Schema> factory)
        {
            this.TypeMappings[typeof(T)] = factory;
        }

        public void SingleApiVersion(string version, string title)
        {
            this.ApiVersion = version;
            this.Title = title;
        }

        public void IncludeXmlComments(string filePath)
        {
            this.XmlCommentsPaths.Add(filePath);
        }
    }

    public class SwaggerEnabledConfiguration
    {
        public SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            this.HttpConfig = httpConfig;
            this.DocsConfig = docsConfig;
        }

        public HttpConfiguration HttpConfig { get; }

        public SwaggerDocsConfig DocsConfig { get; }

        public void EnableSwaggerUi()
        {
        }
    }
}

namespace Swashbuckle.Swagger
{
    public class Schema
    {
        public string type;

        public string format;
    }
}
