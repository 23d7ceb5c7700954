// Replacement for Zenject: a dependency injection container with the binding calls the
// installers make, [Inject] fields, properties and methods, and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Each binding call adds one BindInfo record, and the chain of binder classes only edits that
    /// record. Resolve, ResolveAll and ResolveRoots pass matching records to Provide, which reuses
    /// a kept instance or makes one by reflection through Instantiate. Provide then fills the new
    /// instance's [Inject] members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public sealed class InjectAttribute : Attribute
    {
        public object Id { get; set; }
        public bool Optional { get; set; }
    }

    public sealed class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
    }

    internal enum Source { New, Instance, ComponentInHierarchy }

    internal enum Scope { Transient, Single, Cached }

    internal sealed class BindInfo
    {
        public readonly List<Type> Contracts = new List<Type>();
        public Type Concrete;
        public object Id;
        public Source Source = Source.New;
        public object Instance;
        public Scope Scope = Scope.Transient;
        public bool NonLazy;
        public object Cached;
        public bool HasCached;
    }

    public class DiContainer
    {
        private readonly List<BindInfo> bindings = new List<BindInfo>();
        private readonly Dictionary<Type, object> singles = new Dictionary<Type, object>();
        private readonly HashSet<object> injected = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private readonly Stack<Type> resolving = new Stack<Type>();

        private BindInfo NewBinding(IEnumerable<Type> contracts, Type concrete)
        {
            var info = new BindInfo { Concrete = concrete };
            info.Contracts.AddRange(contracts);
            bindings.Add(info);
            return info;
        }

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>() =>
            new ConcreteIdBinderGeneric<TContract>(NewBinding(new[] { typeof(TContract) }, typeof(TContract)));

        public FromBinder Bind(params Type[] contracts) => new FromBinder(NewBinding(contracts, contracts[0]));

        public FromBinder BindInterfacesAndSelfTo<T>() =>
            new FromBinder(NewBinding(typeof(T).GetInterfaces().Prepend(typeof(T)), typeof(T)));

        public FromBinder BindInterfacesTo<T>() => new FromBinder(NewBinding(typeof(T).GetInterfaces(), typeof(T)));

        public bool HasBinding<T>() => bindings.Any(b => b.Contracts.Contains(typeof(T)));

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public T ResolveId<T>(object id) => (T)Resolve(typeof(T), id, false);

        public T TryResolve<T>() where T : class => (T)Resolve(typeof(T), null, true);

        public object Resolve(Type contract) => Resolve(contract, null, false);

        private object Resolve(Type contract, object id, bool optional)
        {
            if (contract == typeof(DiContainer)) return this;
            var matches = bindings.Where(b => b.Contracts.Contains(contract) && Equals(b.Id, id)).ToList();
            if (matches.Count == 0)
            {
                if (optional) return null;
                throw new ZenjectException($"Unable to resolve '{contract.Name}'{(id == null ? "" : $" with id '{id}'")}: nothing is bound to it.");
            }
            if (matches.Count > 1)
            {
                throw new ZenjectException($"Found multiple matches when only one was expected for type '{contract.Name}'.");
            }
            return Provide(matches[0]);
        }

        /// <summary>
        /// Every instance of the contract, one per binding.
        /// </summary>
        public List<T> ResolveAll<T>() =>
            bindings.Where(b => b.Contracts.Contains(typeof(T))).Select(Provide).Cast<T>().ToList();

        private object Provide(BindInfo info)
        {
            if (info.HasCached) return info.Cached;
            if (info.Scope == Scope.Single && singles.TryGetValue(info.Concrete, out var single)) return Keep(info, single);
            object instance;
            switch (info.Source)
            {
                case Source.Instance:
                    instance = info.Instance;
                    break;
                case Source.ComponentInHierarchy:
                    instance = FindInScene(info.Concrete);
                    break;
                default:
                    instance = Instantiate(info.Concrete);
                    break;
            }
            if (info.Scope == Scope.Single) singles[info.Concrete] = instance;
            Inject(instance);
            return Keep(info, instance);
        }

        private static object Keep(BindInfo info, object instance)
        {
            if (info.Scope != Scope.Transient || info.Source != Source.New)
            {
                info.Cached = instance;
                info.HasCached = true;
            }
            return instance;
        }

        private static object FindInScene(Type type)
        {
            foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                var c = go.GetComponent(type);
                if (c != null) return c;
            }
            throw new ZenjectException($"Unable to find a component of type '{type.Name}' in the scene.");
        }

        public T Instantiate<T>() => (T)Instantiate(typeof(T));

        public object Instantiate(Type type)
        {
            if (resolving.Contains(type)) throw new ZenjectException($"Circular dependency on '{type.Name}'.");
            resolving.Push(type);
            try
            {
                var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var constructor = constructors.FirstOrDefault(c => c.GetCustomAttribute<InjectAttribute>() != null)
                    ?? constructors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                    ?? constructors.OrderBy(c => c.GetParameters().Length).First();
                var args = constructor.GetParameters().Select(ResolveParameter).ToArray();
                var instance = constructor.Invoke(args);
                Inject(instance);
                return instance;
            }
            finally
            {
                resolving.Pop();
            }
        }

        private object ResolveParameter(ParameterInfo p)
        {
            var attribute = p.GetCustomAttribute<InjectAttribute>();
            return Resolve(p.ParameterType, attribute?.Id, attribute?.Optional ?? p.HasDefaultValue);
        }

        /// <summary>
        /// Fills the [Inject] fields and properties, then calls the [Inject] methods, once an
        /// instance.
        /// </summary>
        public void Inject(object instance)
        {
            if (instance == null || !injected.Add(instance)) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var types = new List<Type>();
            for (var t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType) types.Insert(0, t);
            foreach (var type in types)
            {
                foreach (var field in type.GetFields(flags))
                {
                    var attribute = field.GetCustomAttribute<InjectAttribute>();
                    // An optional field with no binding is set to null here, which overwrites any
                    // initial value; Zenject instead leaves an optional member unchanged when
                    // nothing resolves.
                    if (attribute != null) field.SetValue(instance, Resolve(field.FieldType, attribute.Id, attribute.Optional));
                }
                foreach (var property in type.GetProperties(flags))
                {
                    var attribute = property.GetCustomAttribute<InjectAttribute>();
                    // Optional properties with no binding are likewise set to null here, unlike
                    // Zenject, which leaves them as they were.
                    if (attribute != null) property.SetValue(instance, Resolve(property.PropertyType, attribute.Id, attribute.Optional));
                }
            }
            foreach (var type in types)
            {
                foreach (var method in type.GetMethods(flags).Where(m => m.GetCustomAttribute<InjectAttribute>() != null))
                {
                    method.Invoke(instance, method.GetParameters().Select(ResolveParameter).ToArray());
                }
            }
        }

        /// <summary>
        /// Injects every component of the GameObject and its children, active or not.
        /// </summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true)) Inject(behaviour);
        }

        /// <summary>
        /// Creates what was bound NonLazy.
        /// </summary>
        public void ResolveRoots()
        {
            foreach (var info in bindings.Where(b => b.NonLazy).ToList()) Provide(info);
        }
    }

    public class IfNotBoundBinder
    {
        internal readonly BindInfo Info;
        internal IfNotBoundBinder(BindInfo info) { Info = info; }
    }

    public class NonLazyBinder : IfNotBoundBinder
    {
        internal NonLazyBinder(BindInfo info) : base(info) { }

        public IfNotBoundBinder NonLazy()
        {
            Info.NonLazy = true;
            return this;
        }

        public IfNotBoundBinder Lazy() => this;
    }

    public class CopyNonLazyBinder : NonLazyBinder
    {
        internal CopyNonLazyBinder(BindInfo info) : base(info) { }
    }

    public class ConditionCopyNonLazyBinder : CopyNonLazyBinder
    {
        internal ConditionCopyNonLazyBinder(BindInfo info) : base(info) { }
    }

    public class ArgConditionCopyNonLazyBinder : ConditionCopyNonLazyBinder
    {
        internal ArgConditionCopyNonLazyBinder(BindInfo info) : base(info) { }
    }

    public class ConcreteIdArgConditionCopyNonLazyBinder : ArgConditionCopyNonLazyBinder
    {
        internal ConcreteIdArgConditionCopyNonLazyBinder(BindInfo info) : base(info) { }
    }

    public class ScopeConcreteIdArgConditionCopyNonLazyBinder : ConcreteIdArgConditionCopyNonLazyBinder
    {
        internal ScopeConcreteIdArgConditionCopyNonLazyBinder(BindInfo info) : base(info) { }

        public ConcreteIdArgConditionCopyNonLazyBinder AsSingle() => WithScope(Scope.Single);
        public ConcreteIdArgConditionCopyNonLazyBinder AsCached() => WithScope(Scope.Cached);

        private ConcreteIdArgConditionCopyNonLazyBinder WithScope(Scope scope)
        {
            Info.Scope = scope;
            return this;
        }
    }

    public class FromBinder : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        internal FromBinder(BindInfo info) : base(info) { }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(object instance)
        {
            Info.Source = Source.Instance;
            Info.Instance = instance;
            Info.Concrete = instance.GetType();
            return this;
        }

        /// <summary>
        /// The first component of the bound type in the scene, active or not.
        /// </summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInHierarchy()
        {
            Info.Source = Source.ComponentInHierarchy;
            return this;
        }

    }

    public class FromBinderGeneric<TContract> : FromBinder
    {
        internal FromBinderGeneric(BindInfo info) : base(info) { }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(TContract instance) => base.FromInstance(instance);
    }

    public class ConcreteBinderGeneric<TContract> : FromBinderGeneric<TContract>
    {
        internal ConcreteBinderGeneric(BindInfo info) : base(info) { }

        public FromBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            Info.Concrete = typeof(TConcrete);
            return new FromBinderGeneric<TConcrete>(Info);
        }
    }

    public class ConcreteIdBinderGeneric<TContract> : ConcreteBinderGeneric<TContract>
    {
        internal ConcreteIdBinderGeneric(BindInfo info) : base(info) { }

        public ConcreteBinderGeneric<TContract> WithId(object id)
        {
            Info.Id = id;
            return this;
        }
    }
}
