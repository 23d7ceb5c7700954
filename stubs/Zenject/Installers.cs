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

namespace Zenject
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The scene's container. On its Awake, which comes first when the scene starts, it runs the
    /// installers in order and injects every MonoBehaviour of the scene; its Start, which comes
    /// before the others', calls IInitializable.Initialize.
    /// </summary>
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        /// <summary>
        /// The container of the scene that started last, for objects made later.
        /// </summary>
        public static DiContainer Current { get; private set; }

        public DiContainer Container { get; private set; }

        private void Awake()
        {
            Container = new DiContainer();
            Current = Container;
            foreach (var installer in Installers)
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (var behaviour in Resources.FindObjectsOfTypeAll<MonoBehaviour>().Where(b => !(b is ZenAutoInjecter)))
            {
                Container.Inject(behaviour);
            }
            Container.ResolveRoots();
        }

        private void Start()
        {
            foreach (var initializable in Container.ResolveAll<IInitializable>()) initializable.Initialize();
        }
    }

    /// <summary>
    /// On an object made at run time from a prefab: injects the object and its children before
    /// their own Awake.
    /// </summary>
    public class ZenAutoInjecter : MonoBehaviour
    {
        private void Awake()
        {
            SceneContext.Current?.InjectGameObject(gameObject);
        }
    }
}
