// Stand-in for the framework's PrilaDex.Common.Interfaces.IServiceFactory: services (plugins) found by type and name.
using System;

namespace PrilaDex.Common.Interfaces
{
    public interface IServiceFactory
    {
        T Resolve<T>(string name);

        bool IsRegistered(Type serviceType, string name);
    }
}
