namespace De.Lantavo.Tests.Infrastructure
{
    using Ninject;
    using Ninject.Modules;
    using Xunit;

    /// <summary>
    /// The server resolves every manager as one singleton through the kernel, and the managers'
    /// [Inject] constructors decide what they get.
    /// </summary>
    public class NinjectKernelTests
    {
        public interface IStore
        {
        }

        public sealed class Store : IStore
        {
        }

        public sealed class Manager
        {
            public Manager()
            {
            }

            [Inject]
            public Manager(IStore store)
            {
                this.Store = store;
            }

            public Manager(IStore store, Store unboundStore)
            {
                this.Store = unboundStore;
            }

            public IStore Store { get; }
        }

        private sealed class Module : NinjectModule
        {
            public override void Load()
            {
                this.Bind<IStore>().To<Store>().InSingletonScope();
            }
        }

        [Fact]
        public void SingletonBindingGivesOneInstanceToTheInjectConstructor()
        {
            using (var kernel = new StandardKernel(new Module()))
            {
                var manager = kernel.Get<Manager>();

                Assert.NotNull(manager.Store);
                Assert.Same(kernel.Get<IStore>(), manager.Store);
                Assert.Same(manager.Store, kernel.Get<Manager>().Store);
            }
        }
    }
}
