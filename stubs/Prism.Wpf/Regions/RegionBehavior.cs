// Stand-in for Prism.Wpf (region behaviours), which no registry here serves: behaviours registered by key and attached to every region when it is created.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Regions
{
    public interface IRegionBehavior
    {
        IRegion Region { get; set; }

        void Attach();
    }

    public abstract class RegionBehavior : IRegionBehavior
    {
        private IRegion _region;

        public IRegion Region
        {
            get => _region;
            set
            {
                if (IsAttached) throw new InvalidOperationException("The behaviour is already attached.");
                _region = value;
            }
        }

        public bool IsAttached { get; private set; }

        public void Attach()
        {
            if (_region == null) throw new InvalidOperationException("Region must be set before Attach.");
            IsAttached = true;
            OnAttach();
        }

        protected abstract void OnAttach();
    }

    public interface IRegionBehaviorCollection : IEnumerable<KeyValuePair<string, IRegionBehavior>>
    {
        void Add(string key, IRegionBehavior regionBehavior);

        bool ContainsKey(string key);

        IRegionBehavior this[string key] { get; }
    }

    public class RegionBehaviorCollection : IRegionBehaviorCollection
    {
        private readonly IRegion _region;
        private readonly Dictionary<string, IRegionBehavior> _behaviors = new Dictionary<string, IRegionBehavior>();

        public RegionBehaviorCollection(IRegion region)
        {
            _region = region;
        }

        public IRegionBehavior this[string key] => _behaviors[key];

        public void Add(string key, IRegionBehavior regionBehavior)
        {
            // Prism's RegionBehaviorCollection throws ArgumentNullException for a null key or
            // behaviour before storing anything. This stub has no null check on the behaviour.
            _behaviors.Add(key, regionBehavior);
            regionBehavior.Region = _region;
            regionBehavior.Attach();
        }

        public bool ContainsKey(string key) => _behaviors.ContainsKey(key);

        public IEnumerator<KeyValuePair<string, IRegionBehavior>> GetEnumerator() => _behaviors.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);

        bool ContainsKey(string behaviorKey);

        IRegionBehavior CreateFromKey(string key);
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly Prism.Ioc.IContainerProvider _container;
        private readonly Dictionary<string, Type> _behaviorTypes = new Dictionary<string, Type>();

        public RegionBehaviorFactory(Prism.Ioc.IContainerProvider container)
        {
            _container = container;
        }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
                throw new ArgumentException($"{behaviorType} does not implement IRegionBehavior.", nameof(behaviorType));

            _behaviorTypes.TryAdd(behaviorKey, behaviorType);
        }

        public bool ContainsKey(string behaviorKey) => _behaviorTypes.ContainsKey(behaviorKey);

        /// <summary>
        /// An unregistered key shows up here as the dictionary's KeyNotFoundException. Prism's
        /// factory throws ArgumentException for it instead.
        /// </summary>
        public IRegionBehavior CreateFromKey(string key) => (IRegionBehavior)_container.Resolve(_behaviorTypes[key]);

        public IEnumerator<string> GetEnumerator() => _behaviorTypes.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
