// Stand-in for the framework's service factory: a name-keyed register of service instances behind IServiceFactory.
using System;
using System.Collections.Generic;
using PrilaDex.Common.Interfaces;

namespace PrilaDex.Common.Application
{
    public class ServiceFactory : IServiceFactory
    {
        private readonly Dictionary<(Type, string), object> _services = new Dictionary<(Type, string), object>();

        public void Register<T>(string name, T service)
        {
            _services[(typeof(T), name)] = service;
        }

        public T Resolve<T>(string name)
        {
            return _services.TryGetValue((typeof(T), name), out object service) ? (T)service : default(T);
        }

        public bool IsRegistered(Type serviceType, string name)
        {
            return _services.ContainsKey((serviceType, name));
        }
    }
}
