// Stand-in for the BepInEx loader's settings (BepInEx.Configuration): one setting of a .cfg file, its name and
// description, and the text form of its value. Not the real loader; values are written with the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// Only null is rejected here. BepInEx also throws when the section or key holds characters
        /// such as '=', '[', ']', quotes, tabs or newlines, or when it starts or ends with
        /// whitespace. Here a key holding '=' is saved as written, but on reload it is cut at its
        /// first '='.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section ?? throw new ArgumentNullException(nameof(section));
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other is not null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? string.Empty;
            AcceptableValues = acceptableValues;
            Tags = tags ?? Array.Empty<object>();
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => ValueText.Write(BoxedValue);

        // A value that does not parse leaves the setting as it was.
        public void SetSerializedValue(string value)
        {
            if (ValueText.TryRead(SettingType, value, out object parsed))
            {
                BoxedValue = parsed;
            }
        }

        // Stores the (clamped) value without events or saving; true when it changed.
        internal abstract bool Assign(object value);

        internal abstract void RaiseSettingChanged();

        internal void WriteTo(StringBuilder text)
        {
            if (Description.Description.Length > 0)
            {
                foreach (string line in Description.Description.Replace("\r", string.Empty).Split('\n'))
                {
                    text.Append("## ").AppendLine(line);
                }
            }
            text.Append("# Setting type: ").AppendLine(SettingType.Name);
            text.Append("# Default value: ").AppendLine(ValueText.Write(DefaultValue));
            // For an enum setting without acceptable values, BepInEx also writes a line listing
            // the enum's names. This stub writes none.
            if (Description.AcceptableValues != null)
            {
                text.AppendLine(Description.AcceptableValues.ToDescriptionString());
            }
            text.AppendLine().Append(Definition.Key).Append(" = ").AppendLine(GetSerializedValue()).AppendLine();
        }

        internal object Clamp(object value) => Description.AcceptableValues == null ? value : Description.AcceptableValues.Clamp(value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = (T)Clamp(defaultValue);
        }

        public event EventHandler SettingChanged;

        // Clamped through the acceptable values; a change raises SettingChanged and saves the file when SaveOnConfigSet.
        public T Value
        {
            get => _value;
            set
            {
                // The file is saved before SettingChanged fires. BepInEx raises the change first
                // and saves afterwards.
                if (Assign(value))
                {
                    ConfigFile.OnValueSet();
                    RaiseSettingChanged();
                }
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        internal override bool Assign(object value)
        {
            T clamped = (T)Clamp(value);
            if (EqualityComparer<T>.Default.Equals(clamped, _value))
            {
                return false;
            }
            _value = clamped;
            return true;
        }

        /// <summary>
        /// Handlers get this entry as sender and empty EventArgs. In BepInEx the event is passed on
        /// from the ConfigFile's own SettingChanged, with the file as sender and a
        /// SettingChangedEventArgs naming the entry.
        /// </summary>
        internal override void RaiseSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    // The text form of the supported setting types: string, bool, int, float and enums, in the invariant culture.
    internal static class ValueText
    {
        /// <summary>
        /// BepInEx also converts the other integer types, double, decimal and Unity types such as
        /// Color and Vector3. Here any other type makes Bind throw.
        /// </summary>
        internal static bool Supports(Type type)
            => type == typeof(string) || type == typeof(bool) || type == typeof(int) || type == typeof(float) || type.IsEnum;

        internal static string Write(object value) => value switch
        {
            null => string.Empty,
            bool b => b ? "true" : "false",
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        internal static bool TryRead(Type type, string text, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                value = text ?? string.Empty;
                return true;
            }
            text = (text ?? string.Empty).Trim();
            if (type == typeof(bool) && bool.TryParse(text, out bool b))
            {
                value = b;
            }
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            {
                value = i;
            }
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
            {
                value = f;
            }
            else if (type.IsEnum && text.Length > 0)
            {
                try
                {
                    value = Enum.Parse(type, text, true);
                }
                catch (ArgumentException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            return value != null;
        }
    }
}
