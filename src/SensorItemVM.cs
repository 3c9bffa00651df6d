/*
 * View model for one sensor's identity, network setup, digital input modes and edit state.
 * SettingsWindow clones it so it can edit a copy and compare it with the original.
 */
using System.Runtime.CompilerServices;

namespace EnviroGuardRadar
{
    public enum DigitalInputType { None = 0, Leakage = 1, Smoke = 2, Door = 3}

    public class SensorItemVM : BaseItemVM, ICloneable
    {
        public int Num { get; set; }

        public string Model { get; set; } = "";
        public string Name { get; set; } = "";
        public string MAC { get; set; } = "";
        public string SW { get; set; } = "";
        public string SerialNum { get; set; } = "";

        /// <summary>
        /// These properties, along with RemConfOff, Export and Info, write through the base class
        /// SetField; the rest are plain auto-properties.
        /// </summary>
        public string? IP { get => ip; set => SetField(ref ip, value); }
        public string? Netmask { get => netmask; set => SetField(ref netmask, value); }
        public string? Gateway { get => gateway; set => SetField(ref gateway, value); }
        public string? Dns { get => dns; set => SetField(ref dns, value); }
        public string DHCP { get; set; } = "";
        public string RemConfOff { get => remConfigOff; set { SetField(ref remConfigOff, value); } }
        public string Cloud { get; set; } = "";
        public bool DhcpEnabled { get; set; }

        public DigitalInputType DigIn1 { get; set; }
        public DigitalInputType DigIn2 { get; set; }
        public DigitalInputType DigIn3 { get; set; }
        public DigitalInputType DigIn4 { get; set; }
        /// <summary>
        /// Returns a new array on each read, in declaration order: None, Leakage, Smoke, Door.
        /// </summary>
        public DigitalInputType[] DigitalToSelect { get => Enum.GetValues<DigitalInputType>(); }

        public object Clone()
        {
            // Shallow copy. Every field declared here is a string, number, bool or enum, so
            // editing the copy's own fields leaves the original unchanged.
            return MemberwiseClone();
        }

        private bool export = false;
        public bool Export { get => export; set => SetField(ref export, value); }

        public string Info { get => info; set => SetField(ref info, value); }

        public string Password { get; set; } = "";


        public bool SnmpEnabled { get; set; }


        string ip = "";
        string netmask = "";
        string gateway = "";
        string dns = "";
        string info = "";
        string remConfigOff = "";
    }
}
