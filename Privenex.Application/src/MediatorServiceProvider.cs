using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Application
{
    /// <summary>Resolves one instance of a type (the handler factories of MediatR before version 12).</summary>
    public delegate object SingleInstanceFactory(Type serviceType);

    /// <summary>Resolves all instances of a type.</summary>
    public delegate IEnumerable<object> MultiInstanceFactory(Type serviceType);

    /// <summary>
    /// The service provider that MediatR 12's Mediator resolves handlers from: a single instance
    /// through the single-instance factory, an IEnumerable&lt;T&gt; (behaviours, notification
    /// handlers) through the multi-instance factory.
    /// </summary>
    public class MediatorServiceProvider : IServiceProvider
    {
        private readonly SingleInstanceFactory _singleInstanceFactory;
        private readonly MultiInstanceFactory _multiInstanceFactory;

        public MediatorServiceProvider(SingleInstanceFactory singleInstanceFactory, MultiInstanceFactory multiInstanceFactory)
        {
            _singleInstanceFactory = singleInstanceFactory;
            _multiInstanceFactory = multiInstanceFactory;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType.IsGenericType && serviceType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                var itemType = serviceType.GetGenericArguments()[0];
                var items = _multiInstanceFactory(itemType).ToArray();
                var array = Array.CreateInstance(itemType, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }

            return _singleInstanceFactory(serviceType);
        }
    }
}
