/*
 * Wraps an Autofac ContainerBuilder so that callers register interface mappings, existing objects
 * and concrete types first, then call Build to create the container that Get and TryGet resolve
 * from. Registrations go to the builder, while the built container is the shared state that
 * IsReady reports on. A second Build call only logs a warning.
 */
using System;

using Autofac;

using GarmeRia.Core;
using GarmeRia.InversionOfControl.Common;

namespace GarmeRia.InversionOfControl.AutoFac
{
    public class InversionOfControlAutoFac : IInversionOfControl
    {
        object _containerLock = new object();
        ContainerBuilder _builder = new ContainerBuilder();
        /// <summary>
        /// Stays null until Build runs, and both Get methods throw while it is null.
        /// </summary>
        IContainer _container = null;

        public bool IsReady => _container != null;

        public void Build()
        {
            if (_container == null)
            {
                lock (_containerLock)
                {
                    // The check is repeated inside the lock so that two threads passing the outer
                    // check together build only one container.
                    if (_container == null)
                    {
                        _container = _builder.Build(Autofac.Builder.ContainerBuildOptions.None);
                    }
                }
            }
            else
            {
                var e = new Exception("InversionOfControlAutoFac.Build called more than once.");
                Log.Warning("Build issue with IoC AutoFac", e);
            }
        }
        public void RegisterInterface<Interface, Implementation>(bool singleton)
        {
            if (singleton)
                _builder.RegisterType<Implementation>().As<Interface>().SingleInstance();
            else
                _builder.RegisterType<Implementation>().As<Interface>();
        }
        /// <summary>
        /// Registers the given object itself, exposed as Interface, rather than a type to
        /// construct.
        /// </summary>
        public void RegisterObject<Interface>(Interface obj, bool singleton)
        {
            if (singleton)
                _builder.RegisterInstance<object>(obj).As<Interface>().SingleInstance();
            else
                _builder.RegisterInstance<object>(obj).As<Interface>();
        }
        public void RegisterType<Type>(bool singleton)
        {
            if (singleton)
                _builder.RegisterType<Type>().SingleInstance();
            else
                _builder.RegisterType<Type>();
        }

        public Item Get<Item>()
        {
            // Without Build, the method throws instead of returning default.
            if (_container == null)
                throw new NullReferenceException("InversionOfControlAutoFac.Build() must be called before requesting an object.");
            if (!_container.IsRegistered<Item>())
            {
                // For an unregistered type this returns default, for example null for a class or 0
                // for int, instead of throwing.
                Log.Error($"{nameof(Get)} {typeof(Item)} not registered, returning default");
                return default(Item);
            }

            var ret = _container.Resolve<Item>();
            return ret;
        }

        public object Get(Type type)
        {
            if (_container == null)
                throw new NullReferenceException("InversionOfControlAutoFac.Build() must be called before requesting an object.");
            if (!_container.IsRegistered(type))
            {
                // Unlike the generic Get, an unregistered type is created through Activator, which
                // needs a public parameterless constructor.
                return Activator.CreateInstance(type);
            }

            var ret = _container.Resolve(type);
            return ret;
        }

        public object TryGet(Type type)
        {
            try
            {
                return Get(type);
            }
            catch (Exception ex)
            {
                // Any exception from Get, including a call before Build, is logged and turned into
                // null.
                Log.Error("TryGet threw an exception, returning null", ex);
                return null;
            }
        }
    }
}
