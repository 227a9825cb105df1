// Stand-in for LibreHardwareMonitorLib (not served here): only the members that ESDC's getPCInfo calls.
// The CPU's temperature sensors are read from the OS where it has them (Linux hwmon: coretemp, k10temp, zenpower).
namespace LibreHardwareMonitor.Hardware
{
    public enum HardwareType { Cpu }

    public enum SensorType { Temperature }

    public interface ISensor
    {
        SensorType SensorType { get; }
        float? Value { get; }
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    public class Computer
    {
        public bool IsCpuEnabled { get; set; }
        public IList<IHardware> Hardware { get; } = new List<IHardware>();

        public void Open()
        {
            if (IsCpuEnabled)
                Hardware.Add(new Cpu());
        }

        public void Close() => Hardware.Clear();
    }

    internal class Cpu : IHardware
    {
        private static readonly string[] CpuDrivers = { "coretemp", "k10temp", "zenpower" };

        public HardwareType HardwareType => HardwareType.Cpu;
        /// <summary>
        /// Sensors stays empty until the first Update, and each Update swaps in new sensor objects,
        /// whereas LibreHardwareMonitor creates its sensors when the computer is opened and Update
        /// refreshes their values in place.
        /// </summary>
        public ISensor[] Sensors { get; private set; } = Array.Empty<ISensor>();

        public void Update()
        {
            var sensors = new List<ISensor>();
            var hwmon = new DirectoryInfo("/sys/class/hwmon");
            if (hwmon.Exists)
            {
                foreach (var device in hwmon.GetDirectories())
                {
                    var name = Path.Combine(device.FullName, "name");
                    if (!File.Exists(name) || !CpuDrivers.Contains(File.ReadAllText(name).Trim()))
                        continue;
                    foreach (var input in Directory.GetFiles(device.FullName, "temp*_input"))
                    {
                        if (float.TryParse(File.ReadAllText(input).Trim(), out var milliCelsius))
                            sensors.Add(new Temperature(milliCelsius / 1000));
                    }
                }
            }
            Sensors = sensors.ToArray();
        }
    }

    internal record Temperature(float? Value) : ISensor
    {
        public SensorType SensorType => SensorType.Temperature;
    }
}
