/*
 * Opens two kernel-backed WCF hosts, one generic and one not, on separate localhost ports, and
 * checks that each answers a BasicHttpBinding call with the greeting.
 */
using System;
using System.ServiceModel;
using CommonInstanceFactory.Extensions.Wcf.Ninject;
using Ninject;
using Xunit;

[ServiceContract]
public interface IGreeter
{
    [OperationContract]
    string Greet();
}

public class Greeter : IGreeter
{
    /// <summary>
    /// Without a parameterless constructor, default WCF activation can't create this type, so a
    /// greeting comes back only if the host builds it another way, such as through the kernel.
    /// </summary>
    public Greeter(object dependency) { }

    public string Greet() => "Hi";
}

public class NinjectServiceHostTests
{
    [Fact]
    public void HostsServeKernelBuiltInstances()
    {
        foreach (var host in new ServiceHost[] { new NinjectServiceHost(new StandardKernel(), typeof(Greeter), new Uri("http://localhost:8731/")), new NinjectServiceHost<Greeter>(new StandardKernel(), typeof(Greeter), new Uri("http://localhost:8732/")) })
        {
            host.Open();
            Assert.Equal("Hi", ChannelFactory<IGreeter>.CreateChannel(new BasicHttpBinding(), new EndpointAddress(host.BaseAddresses[0])).Greet());
            host.Close();
        }
    }
}
