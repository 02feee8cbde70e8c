// Stand-in for BepInEx 6 for IL2CPP games: the plug-in attribute, the plug-in base class with the
// logger and config file that the loader hands it, and a config file in BepInEx's plain form.
using System.Globalization;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>The version is part of the attribute's form; nothing here reads it.</summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        /// <summary>What the loader gives a plug-in before Load: its log and its config file.</summary>
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            // The file is placed under BepInEx/config in the current working directory. BepInEx
            // puts it under its own root folder beside the game.
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        public virtual bool Unload() => false;
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Write("Info   ", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error  ", data);

        /// <summary>
        /// Each message is written straight to the console. BepInEx instead passes it to its
        /// registered log listeners, such as the console and the log file.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine($"[{level}:{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        internal override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    }

    public abstract class ConfigEntryBase(string section, string key, ConfigDescription description)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
        public ConfigDescription Description { get; } = description;
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T>(string section, string key, ConfigDescription description)
        : ConfigEntryBase(section, key, description)
    {
        private T _value;

        /// <summary>A value outside the acceptable range is clamped into it.</summary>
        public T Value
        {
            get => _value;
            set => _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }

        public override Type SettingType => typeof(T);

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new();
        private Dictionary<(string Section, string Key), string> _values = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) _values = Read();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Takes the value already in the file, else the default, and saves the file.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same section and key twice adds a second entry here. BepInEx returns the
            // entry already bound for that key.
            var entry = new ConfigEntry<T>(section, key, configDescription) { Value = defaultValue };
            if (_values.TryGetValue((section, key), out var text)) entry.Value = (T)Parse(typeof(T), text);
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Reads the file again into the bound entries; a value that can't be read throws and changes none.</summary>
        public void Reload()
        {
            _values = Read();
            var read = _entries.Where(e => _values.ContainsKey((e.Section, e.Key)))
                .Select(e => (Entry: e, Value: Parse(e.SettingType, _values[(e.Section, e.Key)])))
                .ToList();
            foreach (var (entry, value) in read) entry.BoxedValue = value;
        }

        private Dictionary<(string, string), string> Read()
        {
            var values = new Dictionary<(string, string), string>();
            string section = string.Empty;
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && equals > 0) values[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
            return values;
        }

        private void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var entry in section)
                {
                    text.AppendLine("## " + entry.Description.Description);
                    text.AppendLine($"{entry.Key} = {Format(entry.BoxedValue)}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private static object Parse(Type type, string text) =>
            type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        private static string Format(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
