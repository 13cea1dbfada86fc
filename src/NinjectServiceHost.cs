/*
 * Makes WCF obtain service instances from a Ninject kernel. Each host builds a
 * NinjectInstanceFactory for the service type and adds an InjectedServiceBehavior to its
 * description. When WCF applies dispatch behaviors, that behavior installs the factory as the
 * instance provider on every endpoint. The non-generic host closes both generic types at runtime
 * through reflection, and the generic host closes them with its type parameter.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Ninject;
using CommonInstanceFactory.Adapters.Ninject;

namespace CommonInstanceFactory.Extensions.Wcf.Ninject
{
    public class NinjectServiceHost : ServiceHost
    {
        public NinjectServiceHost(IKernel container, Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            // We need to get type information to create generic instances of our objects at runtime
            Type factoryType = typeof(NinjectInstanceFactory<>);
            // The kernel is the only constructor argument, so serviceType OrderService yields new
            // NinjectInstanceFactory<OrderService>(container).
            var instanceFactory = ReflectionHelper.CreateGenericInstance(factoryType, serviceType, new object[] { container });
            if (instanceFactory != null)
            {
                Type injectedServiceBehaviorType = typeof(InjectedServiceBehavior<>);
                var behavior = ReflectionHelper.CreateGenericInstance(injectedServiceBehaviorType, serviceType, new object[] { instanceFactory });
                // The behavior is added only when the reflected object implements
                // IServiceBehavior.
                if (behavior is IServiceBehavior)
                {
                    this.Description.Behaviors.Add((IServiceBehavior)behavior);
                }
            }
        }
    }

    public class NinjectServiceHost<TServiceType> : ServiceHost
        where TServiceType : class
    {
        public NinjectServiceHost(IKernel container, Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            // What the kernel resolves comes from TServiceType, while serviceType is passed only
            // to the base host.
            var instanceFactory = new NinjectInstanceFactory<TServiceType>(container);
            this.Description.Behaviors.Add(new InjectedServiceBehavior<TServiceType>(instanceFactory));
        }
    }

    public static class ReflectionHelper
    {
        /// <summary>
        /// MakeGenericType closes a one-parameter open generic, and Activator then picks the
        /// constructor that matches the argument array.
        /// </summary>
        public static object CreateGenericInstance(Type genericType, Type typeArgument, object[] arguments) => Activator.CreateInstance(genericType.MakeGenericType(typeArgument), arguments);
    }

    public class InjectedServiceBehavior<TServiceType> : IServiceBehavior
    {
        private readonly IInstanceProvider instanceFactory;

        public InjectedServiceBehavior(NinjectInstanceFactory<TServiceType> instanceFactory) => this.instanceFactory = instanceFactory;

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                {
                    // One provider instance is shared by all endpoint dispatchers of the host.
                    endpointDispatcher.DispatchRuntime.InstanceProvider = this.instanceFactory;
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }
    }
}

namespace CommonInstanceFactory.Adapters.Ninject
{
    public class NinjectInstanceFactory<TInstance> : IInstanceProvider
    {
        private readonly IKernel container;

        public NinjectInstanceFactory(IKernel container) => this.container = container;

        /// <summary>
        /// Each call asks the kernel again, so whether callers share an instance depends on the
        /// kernel's binding scope.
        /// </summary>
        public object GetInstance(InstanceContext instanceContext) => this.container.Get<TInstance>();

        public object GetInstance(InstanceContext instanceContext, Message message) => this.container.Get<TInstance>();

        public void ReleaseInstance(InstanceContext instanceContext, object instance) { }
    }
}
