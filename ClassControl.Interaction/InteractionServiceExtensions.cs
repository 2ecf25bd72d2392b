/*
 * Registers the interaction services as singletons in the dependency-injection container. The HTTP
 * and native task factories are built by lambdas that take the repository from the container. The
 * WebSocket, window policy and notification services are built by the container from their
 * constructors. The same collection is returned so that calls can be chained.
 */
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Interaction.HttpTasks;
using ClassControl.Interaction.NativeTask;
using ClassControl.Interaction.WindowPolicies;
using Microsoft.Extensions.DependencyInjection;

namespace ClassControl.Interaction
{
    public static class InteractionServiceExtensions
    {
        public static IServiceCollection AddInteractionServices(this IServiceCollection services)
        {
            // The lambda runs only when the factory is first requested, so the repository comes
            // from the same provider and is resolved at that moment rather than at registration.
            services.AddSingleton<IHttpTaskFactory>(provider =>
            {
                var repository = provider.GetRequiredService<IRepository>();
                return new HttpTaskFactory(repository);
            });

            services.AddSingleton<INativeTaskFactory>(provider =>
            {
                var repository = provider.GetRequiredService<IRepository>();
                return new NativeTaskFactory(repository);
            });
            services.AddSingleton<IWebSocketService, WebSocketService>();

            services.AddSingleton<IWindowPolicyService, WindowPolicyManager>();
            services.AddSingleton<IWnsNotificationService, WnsNotificationService>();

            return services;
        }
    }
}
