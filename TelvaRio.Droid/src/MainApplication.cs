/*
 * Android application class that, when constructed, registers the app's services as singletons in
 * an Autofac container and exposes them through CommonServiceLocator; on creation it sends
 * unhandled managed exceptions to the logger.
 */
using System;
using Android.Runtime;
using Android.App;
using Autofac;
using TelvaRio.Adaptor;
using TelvaRio.Droid.Services;
using TelvaRio.Adaptor.Utils;
using TelvaRio.Adaptor.Services;
using TelvaRio.Droid.AccountSettingStore;
using TelvaRio.Adaptor.Interfaces;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using TelvaRio.Droid.BLL;

namespace TelvaRio.Droid
{
    [Application(Label = "TelvaRio", Icon = "@drawable/ic_launcher", HardwareAccelerated = true)]
    public class MainApplication : Application
    {
        public override void OnCreate()
        {
            base.OnCreate();

            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        }

        /// <summary>
        /// Logging here does not keep the process alive; the event only reports the exception.
        /// </summary>
        void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            Exception e = (Exception)unhandledExceptionEventArgs.ExceptionObject;

            Logger.TraceError("Unexpected Error", e);
        }

        /// <summary>
        /// Registration runs in the constructor, before OnCreate. Every registration is
        /// SingleInstance, so each service resolves to one shared object; HouseKeeper is registered
        /// under its own type only.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership ownerShip) : base(handle, ownerShip)
        {
            var builder = new ContainerBuilder();

            builder.RegisterType<DebugTrace>().As<ITrace>().SingleInstance();

            builder.RegisterType<UserAgentInfo>().As<IUserAgentInfo>().SingleInstance();

            builder.RegisterType<StringLocator>().As<IStringLocator>().SingleInstance();

            builder.RegisterType<SharedPreferencesStore>().As<ISettingStore>().SingleInstance();

            builder.RegisterType<UserAccountSettingManager>().As<IUserAccountSettingManager>().SingleInstance();

            builder.RegisterType<HouseKeeper>().SingleInstance();

            builder.RegisterType<EvritroService>().As<IEvritroService>().SingleInstance();

            var container = builder.Build();

            var autofacServiceLocatorProvider = new AutofacServiceLocator(container);

            // The locator calls this provider whenever it is requested, building a new MyProvioder
            // around the same Autofac locator, so all share one container.
            ServiceLocator.SetLocatorProvider(() => new MyProvioder(autofacServiceLocatorProvider));
        }

    }
}
