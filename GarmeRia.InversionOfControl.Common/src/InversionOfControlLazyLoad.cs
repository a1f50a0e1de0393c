namespace GarmeRia.InversionOfControl.Common
{
    /// <summary>
    /// Holds a container whose objects are requested only when first needed, so it can be kept
    /// by objects made before the container is built.
    /// </summary>
    public class InversionOfControlLazyLoad
    {
        private readonly IInversionOfControl _ioc;

        /// <summary>Wraps <paramref name="ioc"/>.</summary>
        public InversionOfControlLazyLoad(IInversionOfControl ioc)
        {
            _ioc = ioc;
        }

        /// <summary>The registered object for <typeparamref name="T"/>, requested now.</summary>
        public T Get<T>()
        {
            return _ioc.Get<T>();
        }
    }
}
