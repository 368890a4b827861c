// Stand-in for the old Microsoft.Practices.Unity namespace: hands every call on to Unity 5.11.10.
namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer : global::Unity.IUnityContainer
    {
    }

    /// <summary>
    /// Unity's container, registered as the old IUnityContainer so that classes asking for it
    /// (AnalysisData) are built by the container.
    /// </summary>
    public class UnityContainer : global::Unity.UnityContainer, IUnityContainer
    {
        public UnityContainer()
        {
            ((global::Unity.IUnityContainer)this).RegisterInstance(typeof(IUnityContainer), null, this, new global::Unity.Lifetime.ExternallyControlledLifetimeManager());
        }
    }

    public class ContainerControlledLifetimeManager : global::Unity.Lifetime.ContainerControlledLifetimeManager
    {
    }

    /// <summary>
    /// Only these five overloads exist here, while Unity's extension class offers many more, such
    /// as ones taking injection members or resolver overrides.
    /// </summary>
    public static class UnityContainerExtensions
    {
        public static T Resolve<T>(this IUnityContainer container)
        {
            return global::Unity.UnityContainerExtensions.Resolve<T>(container);
        }

        public static T Resolve<T>(this IUnityContainer container, string name)
        {
            return global::Unity.UnityContainerExtensions.Resolve<T>(container, name);
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, global::Unity.Lifetime.ITypeLifetimeManager lifetimeManager) where TTo : TFrom
        {
            global::Unity.UnityContainerExtensions.RegisterType<TFrom, TTo>(container, lifetimeManager);
            return container;
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, string name) where TTo : TFrom
        {
            global::Unity.UnityContainerExtensions.RegisterType<TFrom, TTo>(container, name);
            return container;
        }

        public static IUnityContainer RegisterInstance<T>(this IUnityContainer container, T instance)
        {
            global::Unity.UnityContainerExtensions.RegisterInstance<T>(container, instance);
            return container;
        }
    }
}
