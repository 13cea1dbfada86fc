// Stands in for Ninject, which no registry here serves.
using System;

namespace Ninject
{
    public interface IKernel
    {
        T Get<T>();
    }

    public class StandardKernel : IKernel
    {
        public T Get<T>() => (T)this.Get(typeof(T));

        private object Get(Type type) => Activator.CreateInstance(type, Array.ConvertAll(type.GetConstructors()[0].GetParameters(), parameter => this.Get(parameter.ParameterType)));
    }
}
