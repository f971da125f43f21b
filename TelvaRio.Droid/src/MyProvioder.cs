/*
 * Adapts Autofac to the CommonServiceLocator IServiceLocator contract by forwarding every call to
 * the wrapped AutofacServiceLocator and returning its result unchanged. No method adds caching,
 * checks or fallbacks, so resolution, keyed lookup and failures for unregistered types all behave
 * exactly as Autofac's locator does.
 */
using System;
using System.Collections.Generic;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;

namespace TelvaRio.Droid
{
    public class MyProvioder : IServiceLocator
    {
        private readonly AutofacServiceLocator _autofacServiceLocator;

        /// <summary>
        /// The locator is not checked here; a null argument only surfaces as a
        /// NullReferenceException on the first lookup.
        /// </summary>
        public MyProvioder(AutofacServiceLocator autofacServiceLocator)
        {
            _autofacServiceLocator = autofacServiceLocator;
        }
        
        public IEnumerable<object> GetAllInstances(Type serviceType)
        {
            return _autofacServiceLocator.GetAllInstances(serviceType);
        }

        public IEnumerable<TService> GetAllInstances<TService>()
        {
            return _autofacServiceLocator.GetAllInstances<TService>();
        }

        public object GetInstance(Type serviceType)
        {
            return _autofacServiceLocator.GetInstance(serviceType);
        }

        public object GetInstance(Type serviceType, string key)
        {
            return _autofacServiceLocator.GetInstance(serviceType, key);
        }

        public TService GetInstance<TService>()
        {
            return _autofacServiceLocator.GetInstance<TService>();
        }

        public TService GetInstance<TService>(string key)
        {
            return _autofacServiceLocator.GetInstance<TService>(key);
        }

        /// <summary>
        /// Serves the IServiceProvider side of the interface.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return _autofacServiceLocator.GetService(serviceType);
        }
    }
}
