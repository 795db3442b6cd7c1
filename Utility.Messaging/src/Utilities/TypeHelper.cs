using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Utility.Messaging.Utilities
{
  // Certain reflection helpers
  public static class TypeHelper
  {
    // Gets the first generic argument for a closed type from one of its
    // generic interfaces (the second argument).
    /// <exception cref="ArgumentNullException"><paramref name="concreteType"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="concreteType"/> is not a concrete type.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="genericInterfaceType"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="genericInterfaceType"/> is not a generic type interface definition.</exception>
    /// <exception cref="InvalidOperationException"><paramref name="concreteType"/> must implement exactly one interface of the <see paramref="genericInterfaceType"/>.</exception>
    public static Type GetGenericType(Type concreteType, Type genericInterfaceType)
    {
      if (concreteType == null)
        throw new ArgumentNullException(nameof(concreteType));
      if (genericInterfaceType == null)
        throw new ArgumentNullException(nameof(genericInterfaceType));

      // SingleOrDefault throws InvalidOperationException itself when two or more closings match,
      // e.g. a type implementing both IHandler<A> and IHandler<B>; zero matches gives null and the
      // explicit message below.
      Type? interfaceType = GetInterfaceTypesOfType(concreteType, genericInterfaceType).SingleOrDefault();
      if (interfaceType == null)
        throw new InvalidOperationException("Type " + concreteType.Name + " must implement exactly one interface of the " + genericInterfaceType.Name + " type.");

      // Always takes the first type argument, so for a definition like IRequestHandler<,> only the
      // first one is returned.
      return interfaceType.GenericTypeArguments[0];
    }

    /// <exception cref="ArgumentNullException"><paramref name="concreteType"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="concreteType"/> is not a concrete type.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="genericInterfaceType"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="genericInterfaceType"/> is not a generic type interface definition.</exception>
    private static IEnumerable<Type> GetInterfaceTypesOfType(Type concreteType, Type genericInterfaceType)
    {
      if (concreteType == null)
        throw new ArgumentNullException(nameof(concreteType));
      if (genericInterfaceType == null)
        throw new ArgumentNullException(nameof(genericInterfaceType));

      TypeInfo concreteTypeInfo = concreteType.GetTypeInfo();
      TypeInfo genericInterfaceTypeInfo = genericInterfaceType.GetTypeInfo();

      // Only interfaces are rejected, so abstract classes and open generic classes pass this
      // check.
      if (concreteTypeInfo.IsInterface)
        throw new ArgumentException("Must be a concrete type.", nameof(concreteType));
      if (!genericInterfaceTypeInfo.IsInterface || !genericInterfaceTypeInfo.IsGenericTypeDefinition)
        throw new ArgumentException("Must be a generic type interface.", nameof(genericInterfaceType));

      // ImplementedInterfaces includes interfaces inherited from base types and other interfaces.
      // The query is lazy, so matching runs only when enumerated.
      return from i in concreteTypeInfo.ImplementedInterfaces
        where i.GetTypeInfo().IsGenericType && i.GetGenericTypeDefinition() == genericInterfaceType
        select i;
    }
  }
}
