using GarmeRia.InversionOfControl.AutoFac;
using GarmeRia.InversionOfControl.Common;
using Xunit;

namespace CATI.Tests.InversionOfControl
{
    /// <summary>
    /// The app resolves its services through <see cref="InversionOfControlAutoFac"/>: a registered
    /// interface gives its implementation (one instance when singleton), an unregistered one gives
    /// nothing.
    /// </summary>
    public class InversionOfControlAutoFacTests
    {
        public interface IService { }
        public interface IMissing { }
        public class Service : IService { }
        public class Page { }

        [Fact]
        public void RegisteredTypesResolveAndUnregisteredOnesDoNot()
        {
            IInversionOfControl ioc = new InversionOfControlAutoFac();
            ioc.RegisterInterface<IService, Service>();
            ioc.RegisterType<Page>(false);
            ioc.Build();

            Assert.IsType<Service>(ioc.Get<IService>());
            Assert.Same(ioc.Get<IService>(), ioc.TryGet(typeof(IService)));
            Assert.NotSame(ioc.Get<Page>(), ioc.Get<Page>());
            Assert.Null(ioc.Get<IMissing>());
            Assert.Null(ioc.TryGet(typeof(IMissing)));
        }
    }
}
