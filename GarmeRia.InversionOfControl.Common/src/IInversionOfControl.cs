using System;

namespace GarmeRia.InversionOfControl.Common
{
    /// <summary>
    /// The app's dependency container: registrations are made first, then <see cref="Build"/>,
    /// then objects are requested.
    /// </summary>
    public interface IInversionOfControl
    {
        /// <summary>Whether <see cref="Build"/> has made the container.</summary>
        bool IsReady { get; }

        /// <summary>Makes the container from the registrations made so far.</summary>
        void Build();

        /// <summary>Registers <typeparamref name="Implementation"/> as the implementation of <typeparamref name="Interface"/>.</summary>
        void RegisterInterface<Interface, Implementation>(bool singleton = true);

        /// <summary>Registers an existing object as <typeparamref name="Interface"/>.</summary>
        void RegisterObject<Interface>(Interface obj, bool singleton = true);

        /// <summary>Registers a concrete type, requested by itself.</summary>
        void RegisterType<Type>(bool singleton = true);

        /// <summary>The registered object for <typeparamref name="Item"/>.</summary>
        Item Get<Item>();

        /// <summary>The registered object for <paramref name="type"/>.</summary>
        object Get(Type type);

        /// <summary>Like <see cref="Get(Type)"/>, but null instead of an exception.</summary>
        object TryGet(Type type);
    }
}
