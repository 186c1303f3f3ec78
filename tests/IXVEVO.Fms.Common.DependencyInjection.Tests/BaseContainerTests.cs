using System.Linq;
using IXVEVO.Fms.Common.DependencyInjection;
using Unity;
using Unity.Extension;
using Xunit;

namespace IXVEVO.Fms.Common.DependencyInjection.Tests
{
    public class BaseContainerTests
    {
        public interface IGreeter
        {
            string Name { get; }
        }

        public class English : IGreeter
        {
            public string Name => "en";
        }

        public class French : IGreeter
        {
            public string Name => "fr";
        }

        public interface IUnregistered
        {
        }

        private class GreeterModule : IContainerModule
        {
            public UnityContainerExtension Extension { get; } = new GreeterExtension();

            private class GreeterExtension : UnityContainerExtension
            {
                protected override void Initialize()
                {
                    this.Container.RegisterType<IGreeter, English>();
                    this.Container.RegisterType<IGreeter, English>("en");
                    this.Container.RegisterType<IGreeter, French>("fr");
                }
            }
        }

        private class TestContainer : BaseContainer
        {
            public override void AddDefaultModules()
            {
                this.AddModule(new GreeterModule());
            }
        }

        [Fact]
        public void ResolvesWhatItsModulesRegisterAndAllNamedRegistrations()
        {
            using (var container = new TestContainer())
            {
                // The constructor adds no module; registrations appear only after
                // AddDefaultModules.
                Assert.False(container.IsRegistered<IGreeter>());
                container.AddDefaultModules();

                Assert.True(container.IsRegistered<IGreeter>());
                // The unnamed registration is the one Resolve without a name returns.
                Assert.IsType<English>(container.Resolve<IGreeter>());
                // Unity's ResolveAll returns only named registrations, so the unnamed English adds
                // no third entry. The names are sorted so the check does not depend on the order
                // ResolveAll gives.
                Assert.Equal(new[] { "en", "fr" }, container.ResolveAll<IGreeter>().Select(g => g.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void ResolutionFailureBecomesContainerException()
        {
            using (var container = new TestContainer())
            {
                var ex = Assert.Throws<ContainerException>(() => container.Resolve<IUnregistered>());
                // The Unity exception is kept as the inner exception.
                Assert.IsType<ResolutionFailedException>(ex.InnerException);
            }
        }
    }
}
