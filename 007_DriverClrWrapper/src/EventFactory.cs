/*
 * Maps driver API event types to this assembly's implementations. The map is built once by
 * scanning the assembly for concrete Zendeno.Drivers.Event subclasses.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DriverWrapperContracts;
using Zendeno.Drivers;

namespace DriverClrWrapper
{
    internal static class EventFactory
    {
        private static readonly Dictionary<Type, Type> _types;

        static EventFactory()
        {
            _types = new Dictionary<Type, Type>();
            var assembly = typeof(EventFactory).Assembly;
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsAbstract)
                    continue;

                if (!typeof(Zendeno.Drivers.Event).IsAssignableFrom(type))
                    continue;

                var baseType = type.BaseType;
                // Walks up to the ancestor that derives directly from Event; for C : B and B :
                // Event, the entry maps B to C.
                while (baseType.BaseType != typeof(Zendeno.Drivers.Event))
                    baseType = baseType.BaseType;
                // Add throws on a repeated key, so two concrete classes under one such ancestor
                // would fail type initialization.
                _types.Add(baseType, type);
            }
        }

        public static Zendeno.Drivers.Event CreateEvent(Type eventType, INotifyEvent notifier)
        {
            Type type;
            if (!_types.TryGetValue(eventType, out type))
                throw new ArgumentException(eventType.Name + " is not a valid event type.");

            return (Zendeno.Drivers.Event) Activator.CreateInstance(type, notifier);
        }
    }
}
