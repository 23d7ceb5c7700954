// Replacement for Zenject: installers, the initializable interface, and ModestTree's Assert.
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Called once, after the container has injected everything.
    /// </summary>
    public interface IInitializable
    {
        void Initialize();
    }

    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject] protected DiContainer Container;

        public virtual void InstallBindings() { }
    }
}

namespace ModestTree
{
    public static class Assert
    {
        public static void IsNotNull(object value)
        {
            if (value == null || value is UnityEngine.Object o && o == null)
                throw new System.InvalidOperationException("Assert hit! Found null pointer when value was expected");
        }
    }
}
