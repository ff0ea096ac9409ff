// Stand-in for the BepInEx loader's limits on a setting (BepInEx.Configuration): a range or a list of allowed values.
// Not the real loader; a value outside is clamped into the range, or replaced by the list's first value.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }

        public Type ValueType { get; }

        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue.CompareTo(minValue) < 0)
            {
                throw new ArgumentException("The minimum " + minValue + " is above the maximum " + maxValue + ".");
            }
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            var typed = (T)value;
            if (MinValue.CompareTo(typed) > 0) return MinValue;
            if (MaxValue.CompareTo(typed) < 0) return MaxValue;
            return typed;
        }

        public override string ToDescriptionString()
            => "# Acceptable value range: From " + ValueText.Write(MinValue) + " to " + ValueText.Write(MaxValue);
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            // A null array gives an ArgumentException here. BepInEx throws an
            // ArgumentNullException for null and keeps the ArgumentException for an empty list.
            if (acceptableValues == null || acceptableValues.Length == 0)
            {
                throw new ArgumentException("At least one acceptable value is needed.", nameof(acceptableValues));
            }
            AcceptableValues = acceptableValues;
        }

        public T[] AcceptableValues { get; }

        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];

        public bool IsValid(object value)
            => value is T typed && AcceptableValues.Contains(typed, EqualityComparer<T>.Default);

        public override string ToDescriptionString()
            => "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(v => ValueText.Write(v)));
    }
}
