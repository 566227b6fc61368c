/*
 * Keeps two dependency-injection registries side by side: the host builder's services and a
 * separate collection filled through the Add methods here. BuildContainer turns each into its own
 * provider, and lookups ask the builder's provider first, falling back to the separate one. Reset
 * empties the separate collection and drops its provider, so the next lookup rebuilds both.
 * Registrations added after a build are not seen until BuildContainer runs again.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace selvaRex.Mobile.Loader
{
    public class ServiceContainer : IServiceContainer
    {
        /// <summary>
        /// Holds what the Add methods register; builder.Services is never written from this class.
        /// </summary>
        private readonly ServiceCollection serviceCollection;
        public readonly MauiAppBuilder builder;
        private IServiceProvider primaryProvider;
        private IServiceProvider libServiceProvider;


        public ServiceContainer(MauiAppBuilder builder)
        {
            serviceCollection = new ServiceCollection();
            this.builder = builder;

        }

        public static IServiceContainer Current { get; internal set; }

        public void Reset()
        {
            serviceCollection.Clear();
            (libServiceProvider as IDisposable)?.Dispose();
            // Leaving this null is what makes the next GetService call rebuild both providers.
            libServiceProvider = null;
        }

        public IServiceCollection Add(ServiceDescriptor service)
        {
            return serviceCollection.Add(service);
        }

        public IServiceCollection AddTransient<TService>() where TService : class
        {
            return serviceCollection.AddTransient<TService>();
        }

        public IServiceCollection AddTransient<TService, TImplementation>() where TService : class where TImplementation : class, TService
        {
            return serviceCollection.AddTransient<TService, TImplementation>();
        }

        /// <summary>
        /// Registers the passed object itself, so every resolve returns that one instance.
        /// </summary>
        public IServiceCollection AddSingleton<TService>(TService TImplementation) where TService : class
        {
            return serviceCollection.AddSingleton(TImplementation);
        }
        public IServiceCollection AddSingleton<TService>() where TService : class
        {
            return serviceCollection.AddSingleton<TService>();
        }
        public IServiceCollection AddSingleton<TService, TImplementation>() where TService : class where TImplementation : class, TService
        {
            return serviceCollection.AddSingleton<TService, TImplementation>();
        }

        public IServiceCollection AddScoped<TService>() where TService : class
        {
            return serviceCollection.AddScoped<TService>();
        }

        public IServiceCollection AddScoped<TService, TImplementation>() where TService : class where TImplementation : class, TService
        {
            return serviceCollection.AddScoped<TService, TImplementation>();
        }
        public IHttpClientBuilder AddHttpClient<TService>(Action<HttpClient> configureClient) where TService : class
        {
            return serviceCollection.AddHttpClient<TService>(configureClient);
        }

        public void BuildContainer()
        {
            (primaryProvider as IDisposable)?.Dispose();
            (libServiceProvider as IDisposable)?.Dispose();
            primaryProvider = builder.Services.BuildServiceProvider();
            libServiceProvider = serviceCollection.BuildServiceProvider();
        }

        public TService GetService<TService>()
        {
            if (libServiceProvider == null) BuildContainer();
            // The builder's registrations take precedence; the lib provider answers only when the
            // primary one returns null.
            var service = primaryProvider.GetService<TService>();
            if (service == null)
            {
                service = libServiceProvider.GetService<TService>();
            }
            if (service == null)
            {
                // Reached when neither provider knows the type; null is still returned afterward.
                System.Diagnostics.Debugger.Break();
            }
            return service;

        }


        public object GetService(Type serviceType)
        {
            if (libServiceProvider == null) BuildContainer();
            // Uses the same precedence as the generic overload, but without the debugger break.
            return primaryProvider.GetService(serviceType) ?? libServiceProvider.GetService(serviceType);
        }
    }
}
