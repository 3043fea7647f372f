/*
 * Adapts a Unity container to the CommonServiceLocator IServiceLocator interface so code written
 * against the generic locator resolves from that container. Each method forwards straight to the
 * matching Resolve or ResolveAll call, so lifetimes, named registrations and resolution failures
 * follow the container's registrations.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using Unity;

namespace Duenna.WPF.Services
{
    internal sealed class UnityServiceLocator : IServiceLocator
    {
        private readonly IUnityContainer unityContainer;

        public UnityServiceLocator(IUnityContainer unityContainer)
        {
            this.unityContainer = unityContainer;
        }

        public IEnumerable<object> GetAllInstances(Type serviceType)
        {
            // Unity's ResolveAll returns the named registrations of the type, not the default
            // unnamed one.
            return unityContainer.ResolveAll(serviceType);
        }

        public IEnumerable<TService> GetAllInstances<TService>()
        {
            return unityContainer.ResolveAll<TService>();
        }

        public object GetInstance(Type serviceType)
        {
            return unityContainer.Resolve(serviceType);
        }

        public object GetInstance(Type serviceType, string key)
        {
            return unityContainer.Resolve(serviceType, key);
        }

        public TService GetInstance<TService>()
        {
            return unityContainer.Resolve<TService>();
        }

        public TService GetInstance<TService>(string key)
        {
            return unityContainer.Resolve<TService>(key);
        }

        public object GetService(Type serviceType)
        {
            // IServiceLocator extends IServiceProvider; GetService behaves like GetInstance(Type).
            return unityContainer.Resolve(serviceType);
        }
    }
}
