// Stand-in for the NuGet package Mscc.GenerativeAI.Web, which is not served here.
// Registers a model service whose models are the stand-in Mscc.GenerativeAI.GenerativeModel.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Mscc.GenerativeAI;

namespace Mscc.GenerativeAI.Web
{
    public interface IGenerativeModelService
    {
        GenerativeModel CreateInstance();
    }

    public class GenerativeModelService : IGenerativeModelService
    {
        private readonly string _model;

        public GenerativeModelService(string model) => _model = model;

        public GenerativeModel CreateInstance() => new GenerativeModel(_model);
    }

    public static class GenerativeAIServiceCollectionExtensions
    {
        /// <summary>Registers IGenerativeModelService; the model name is read from the section's "Model" or "ModelId" key.</summary>
        public static IServiceCollection AddGenerativeAI(this IServiceCollection services, IConfigurationSection section)
        {
            string model = section["Model"] ?? section["ModelId"] ?? "gemini";
            return services.AddSingleton<IGenerativeModelService>(new GenerativeModelService(model));
        }
    }
}
