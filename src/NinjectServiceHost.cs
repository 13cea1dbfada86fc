using System;
using System.ServiceModel;
using System.ServiceModel.Description;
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
            Type serviceContractType = serviceType;
            // The factory is closed over the concrete service type, not a contract interface, so
            // the container is asked for serviceType itself.
            var contractFactory = ReflectionHelper.CreateGenericInstance(factoryType, serviceContractType, new object[] { container });
            // If either reflective construction yields null or a non-behavior, no behavior is
            // added and the host falls back to WCF's default instance creation.
            if (contractFactory != null)
            {
                Type injectedServiceBehaviorType = typeof(InjectedServiceBehavior<>);
                var behavior = ReflectionHelper.CreateGenericInstance(injectedServiceBehaviorType, serviceContractType, new object[] { contractFactory });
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
        /// <summary>
        /// TServiceType and serviceType are separate arguments and nothing here checks that they
        /// agree.
        /// </summary>
        public NinjectServiceHost(IKernel container, Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            var contractFactory = new NinjectInstanceFactory<TServiceType>(container);
            this.Description.Behaviors.Add(new InjectedServiceBehavior<TServiceType>(contractFactory));
        }
    }
}
