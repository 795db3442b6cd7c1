// Stand-in for Utils.Common, which no registry here serves: a value computed on first read and kept until Reset.
using System;

namespace Utils.Common
{
    public class CachedValue<T>
    {
        private readonly Func<T> _compute;
        private T _value;

        public CachedValue(Func<T> compute)
        {
            _compute = compute ?? throw new ArgumentNullException(nameof(compute));
        }

        public bool IsCached { get; private set; }

        /// <summary>Computes the value on the first read after creation or Reset.</summary>
        public T Value
        {
            get
            {
                if (!IsCached)
                    SetValue(_compute());
                return _value;
            }
        }

        public void SetValue(T value)
        {
            _value = value;
            IsCached = true;
        }

        /// <summary>Takes over the other cache's value when it holds one (e.g. when cloning), without computing.</summary>
        public void SetValueIfCached(CachedValue<T> other)
        {
            if (other != null && other.IsCached)
                SetValue(other._value);
        }

        public void Reset()
        {
            _value = default;
            IsCached = false;
        }
    }
}
