/*
 * Acts as a static service locator over the Microsoft dependency-injection container.
 * InitializeServiceProvider stores the container once. After that, each property resolves its
 * interface through GetRequiredService on every access. Any property read before initialization
 * throws InvalidOperationException from Instance. Whether two reads return the same object depends
 * on how the container registered the service, because this class caches nothing but the
 * container.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Contracts;
using ClassControl.Domain.Contracts.Livekit;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Contracts.NativeTask;
using ClassControl.Domain.Contracts.Control;
using ClassControl.Domain.Contracts.Notification;
using ClassControl.Domain.Contracts.Application;
using ClassControl.Domain.Contracts.Dispatcher;
using ClassControl.Domain.Contracts.Demo;
using ClassControl.Common;
using ClassControl.CommonUtils;

namespace ClassControl.Provider
{
    public static class ServiceProvider
    {
        /// <summary>
        /// This field is set by the first InitializeServiceProvider call with a non-null argument
        /// and never changed after that.
        /// </summary>
        private static IServiceProvider _serviceProvider;

        public static IServiceProvider Instance
        {
            // Reading the property before initialization throws rather than returning null, so
            // failures surface at the first access.
            get => _serviceProvider ?? throw new InvalidOperationException("ServiceProvider not initialized. Ensure InitializeServices() is called in App.xaml.cs before accessing services.");
        }


        // UI相关单例服务
        public static IRepository Repository => Instance.GetRequiredService<IRepository>();
        /// <summary>
        /// Each property resolves anew on every get. GetRequiredService throws if the interface is
        /// not registered.
        /// </summary>
        public static ILiveKitService LiveKitService => Instance.GetRequiredService<ILiveKitService>();
        public static IHttpTaskFactory HttpTaskFactory => Instance.GetRequiredService<IHttpTaskFactory>();
        public static INativeTaskFactory NativeTaskFactory => Instance.GetRequiredService<INativeTaskFactory>();

        public static IHttpUseCaseFactory HttpUseCaseFactory => Instance.GetRequiredService<IHttpUseCaseFactory>();

        /// <summary>
        /// 原生用例工厂
        /// </summary>
        public static INativeUseCaseFactory NativeUseCaseFactory => Instance.GetRequiredService<INativeUseCaseFactory>();

        public static IEventUseCaseFactory EventUseCaseFactory => Instance.GetRequiredService<IEventUseCaseFactory>();
        public static IWindowEnumerationService WindowEnumerationService => Instance.GetRequiredService<IWindowEnumerationService>();
        public static IDispactcherQueue DispactcherQueue => Instance.GetRequiredService<IDispactcherQueue>();
        public static IDrawingEventService DrawingEventService => Instance.GetRequiredService<IDrawingEventService>();
        public static IDrawingEventHandler DrawingEventHandler => Instance.GetRequiredService<IDrawingEventHandler>();
        public static IDisplayControlService DisplayControlService => Instance.GetRequiredService<IDisplayControlService>();
        public static IOpenAppService OpenAppService => Instance.GetRequiredService<IOpenAppService>();
        public static IWnsNotificationService WnsNotificationService => Instance.GetRequiredService<IWnsNotificationService>();
        public static IWebSocketService WebSocketService => Instance.GetRequiredService<IWebSocketService>();
        public static IDeviceControlEventService DeviceControlEventService => Instance.GetRequiredService<IDeviceControlEventService>();
        public static ISendDeviceControlEventService SendDeviceControlEventService => Instance.GetRequiredService<ISendDeviceControlEventService>();
        public static IRunningAppEventService RunningAppEventService => Instance.GetRequiredService<IRunningAppEventService>();
        public static INetworkControlService NetworkControlService => Instance.GetRequiredService<INetworkControlService>();
        public static IBatteryControlService BatteryControlService => Instance.GetRequiredService<IBatteryControlService>();
        public static IAudioControlService AudioControlService => Instance.GetRequiredService<IAudioControlService>();
        public static IUserDataService UserDataService => Instance.GetRequiredService<IUserDataService>();
        public static INetworkConnectivityUseCase NetworkConnectivityUseCase => Instance.GetRequiredService<INetworkConnectivityUseCase>();

        // 通知服务
        public static IInAppNotificationService InAppNotificationService => Instance.GetRequiredService<IInAppNotificationService>();
        public static INotificationHandlerFactory NotificationHandlerFactory => Instance.GetRequiredService<INotificationHandlerFactory>();
        public static IWnsNotificationHandlerService WnsNotificationHandlerService => Instance.GetRequiredService<IWnsNotificationHandlerService>();

        public static IRefreshDataUseCase RefreshDataUseCase => Instance.GetRequiredService<IRefreshDataUseCase>();

        // 定时器服务
        public static ITimerServiceFactory TimerServiceFactory => Instance.GetRequiredService<ITimerServiceFactory>();

        /// <summary>
        /// This method must run before any property in this class is read.
        /// </summary>
        public static void InitializeServiceProvider(IServiceProvider serviceProvider)
        {
            // The first stored container wins, and later calls return silently without replacing
            // it.
            if (_serviceProvider != null)
                return;

            // Passing null here leaves the locator uninitialized, so Instance keeps throwing.
            _serviceProvider = serviceProvider;
        }
    }
}
