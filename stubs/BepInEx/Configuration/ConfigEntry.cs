// Stand-in for BepInEx 5's ConfigEntryBase and ConfigEntry<T> (BepInEx can't be had here): a bound
// setting. Setting Value to a new value raises SettingChanged and saves the file.
using System;
using System.Globalization;
using System.Linq;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription(null);
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        public ConfigDescription Description { get; }

        public Type SettingType { get; }

        public object DefaultValue { get; }

        public abstract object BoxedValue { get; set; }

        public event EventHandler SettingChanged;

        /// <summary>
        /// Invariant-culture text of the value as the .cfg file holds it.
        /// </summary>
        public string GetSerializedValue() => Serialize(BoxedValue);

        public string GetSerializedDefault() => Serialize(DefaultValue);

        /// <summary>
        /// Sets the value from its .cfg text; text that does not parse leaves the value as it is.
        /// </summary>
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = SettingType.IsEnum
                    ? Enum.Parse(SettingType, value, true)
                    : SettingType == typeof(UnityEngine.Vector2)
                        ? ParseVector2(value)
                        : Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException or ArgumentException or OverflowException or InvalidCastException)
            {
                Console.WriteLine($"[Warning:BepInEx] Config value of setting \"{Definition}\" could not be parsed and will be ignored: {ex.Message}");
            }
        }

        protected void OnSettingChanged()
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
            ConfigFile.Save();
        }

        private static string Serialize(object value) => value is UnityEngine.Vector2 v
            ? string.Format(CultureInfo.InvariantCulture, "{{\"x\":{0}, \"y\":{1}}}", v.x, v.y)
            : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads the {"x":1, "y":2} form that Vector2 settings are saved in.
        /// </summary>
        private static UnityEngine.Vector2 ParseVector2(string value)
        {
            var parts = value.Trim('{', '}', ' ').Split(',').Select(p => float.Parse(p.Split(':')[1], CultureInfo.InvariantCulture)).ToArray();
            return new UnityEngine.Vector2(parts[0], parts[1]);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value))
                {
                    return;
                }

                this.value = value;
                OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }
}
