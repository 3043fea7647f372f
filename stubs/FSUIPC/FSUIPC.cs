// Stand-in for the FSUIPC client library and the simulator behind it (the real library is not
// served). The simulator is a 65,536-byte memory file named by the environment variable
// FSUIPC_SIMULATOR, laid out as FSUIPC's offsets (little-endian). Only the members the
// FSUIPCConnector calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace FSUIPC
{
    public class FSUIPCException : Exception
    {
        public FSUIPCException(string message) : base(message) { }
    }

    /// <summary>
    /// An FSUIPC version as read from offset 0x3304: major, three minor digits and a build letter.
    /// </summary>
    public sealed class FSUIPCVersionInfo
    {
        public int Major { get; }
        public int Minor { get; }
        public int Build { get; }

        internal FSUIPCVersionInfo(uint value)
        {
            Major = (int)(value >> 28);
            Minor = (int)(((value >> 24) & 0xF) * 100 + ((value >> 20) & 0xF) * 10 + ((value >> 16) & 0xF));
            Build = (int)(value & 0xFF);
        }

        public override string ToString() => $"{Major}.{Minor:000}" + (Build > 0 ? ((char)('a' + Build - 1)).ToString() : string.Empty);
    }

    /// <summary>
    /// In this stub the Statistics class has no members, unlike the library's, which reports
    /// connection statistics.
    /// </summary>
    public sealed class Statistics { }

    public abstract class Offset
    {
        internal readonly int Address;
        internal readonly int Length;
        internal readonly bool WriteOnly;
        internal bool Changed;

        protected Offset(string group, int address, int length, bool writeOnly)
        {
            Address = address;
            Length = length;
            WriteOnly = writeOnly;
            FSUIPCConnection.Register(group, this);
        }

        internal abstract void Read(byte[] memory);
        internal abstract void Write(SimulatorMemory memory);
    }

    public sealed class Offset<T> : Offset
    {
        private T value;

        public Offset(string group, int address) : this(group, address, SizeOf(), false) { }
        public Offset(string group, int address, bool writeOnly) : this(group, address, SizeOf(), writeOnly) { }
        public Offset(string group, int address, int length) : this(group, address, length, false) { }
        public Offset(string group, int address, int length, bool writeOnly) : base(group, address, length, writeOnly) { }

        public T Value
        {
            get => value;
            set { this.value = value; Changed = true; }
        }

        private static int SizeOf() => typeof(T) == typeof(string) ? 0 : System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));

        internal override void Read(byte[] memory)
        {
            if (typeof(T) == typeof(string))
            {
                var text = Encoding.ASCII.GetString(memory, Address, Length);
                int end = text.IndexOf('\0');
                value = (T)(object)(end < 0 ? text : text.Substring(0, end));
                return;
            }
            var bytes = new byte[8];
            Array.Copy(memory, Address, bytes, 0, Length);
            object v;
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.Byte: v = bytes[0]; break;
                case TypeCode.Int16: v = BitConverter.ToInt16(bytes, 0); break;
                case TypeCode.UInt16: v = BitConverter.ToUInt16(bytes, 0); break;
                case TypeCode.Int32: v = BitConverter.ToInt32(bytes, 0); break;
                case TypeCode.UInt32: v = BitConverter.ToUInt32(bytes, 0); break;
                case TypeCode.Int64: v = BitConverter.ToInt64(bytes, 0); break;
                case TypeCode.Double: v = BitConverter.ToDouble(bytes, 0); break;
                // Only byte, short, ushort, int, uint, long, double and string are read here; the
                // library's offsets also take other types such as float and byte arrays, which
                // throw in this stub.
                default: throw new FSUIPCException("Unsupported offset type " + typeof(T).Name);
            }
            value = (T)v;
        }

        internal override void Write(SimulatorMemory memory)
        {
            byte[] bytes;
            switch ((object)value)
            {
                case string text:
                    bytes = new byte[Length];
                    Encoding.ASCII.GetBytes(text.Substring(0, Math.Min(text.Length, Length - 1))).CopyTo(bytes, 0);
                    break;
                case byte b: bytes = new[] { b }; break;
                case short v: bytes = BitConverter.GetBytes(v); break;
                case ushort v: bytes = BitConverter.GetBytes(v); break;
                case int v: bytes = BitConverter.GetBytes(v); break;
                case uint v: bytes = BitConverter.GetBytes(v); break;
                case long v: bytes = BitConverter.GetBytes(v); break;
                case double v: bytes = BitConverter.GetBytes(v); break;
                // For a type not handled above, this stub writes zero bytes over the offset's
                // length instead of the value.
                default: bytes = new byte[Length]; break;
            }
            memory.Write(Address, bytes);
            Changed = false;
        }
    }

    public sealed class FsFuelTank
    {
        internal readonly int Address;
        internal bool Changed;
        private double level;

        internal FsFuelTank(int address) => Address = address;

        public bool IsPresent { get; internal set; }
        internal double CapacityGallons { get; set; }

        public double LevelPercentage
        {
            get => level;
            set { level = value; Changed = true; }
        }

        internal void Load(double level) { this.level = level; Changed = false; }
    }

    public sealed class PayloadServices
    {
        private const double KG_PER_LB = 0.45359237;
        private static readonly int[] TankOffsets = { 0x0B74, 0x0B7C, 0x0B84, 0x0B8C, 0x0B94, 0x0B9C, 0x0BA4 };
        private readonly List<FsFuelTank> tanks = TankOffsets.Select(o => new FsFuelTank(o)).ToList();
        private double fuelPerGallonLbs;
        private double grossLbs;

        public IEnumerable<FsFuelTank> FuelTanks => tanks;
        public double FuelWeightKgs => tanks.Where(t => t.IsPresent).Sum(t => t.LevelPercentage / 100.0 * t.CapacityGallons) * fuelPerGallonLbs * KG_PER_LB;
        public double GrossWeightKgs => grossLbs * KG_PER_LB;

        public void RefreshData() => FSUIPCConnection.Access(simulator =>
        {
            var memory = simulator.Bytes;
            foreach (var tank in tanks)
            {
                tank.Load(BitConverter.ToInt32(memory, tank.Address) / (128.0 * 65536.0));
                tank.CapacityGallons = BitConverter.ToInt32(memory, tank.Address + 4);
                tank.IsPresent = tank.CapacityGallons > 0;
            }
            fuelPerGallonLbs = BitConverter.ToInt16(memory, 0x0AF4) / 256.0;
            grossLbs = BitConverter.ToDouble(memory, 0x30C0);
        });

        public void WriteChanges() => FSUIPCConnection.Access(memory =>
        {
            foreach (var tank in tanks.Where(t => t.Changed))
            {
                memory.Write(tank.Address, BitConverter.GetBytes((int)(tank.LevelPercentage * 128 * 65536)));
                tank.Changed = false;
            }
        });
    }

    public static class FSUIPCConnection
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, List<Offset>> groups = new Dictionary<string, List<Offset>>();
        private static string memoryFile;

        public static bool IsOpen { get; private set; }
        public static FSUIPCVersionInfo FSUIPCVersion { get; private set; }
        /// <summary>
        /// This reports the version of the stub's own assembly, not the version of the FSUIPC
        /// client library.
        /// </summary>
        public static Version DLLVersion => typeof(FSUIPCConnection).Assembly.GetName().Version;
        /// <summary>
        /// This is always false in this stub, whereas the library reports whether the connection
        /// runs through WideClient.
        /// </summary>
        public static bool IsConnectedToWideClient => false;
        public static PayloadServices PayloadServices { get; } = new PayloadServices();
        public static Statistics Statistics { get; } = new Statistics();

        public static void Open()
        {
            lock (sync)
            {
                if (IsOpen)
                    throw new FSUIPCException("FSUIPC connection is already open");
                var file = Environment.GetEnvironmentVariable("FSUIPC_SIMULATOR");
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                    throw new FSUIPCException("No flight simulator is running");
                memoryFile = file;
                IsOpen = true;
            }
            Access(memory => FSUIPCVersion = new FSUIPCVersionInfo(BitConverter.ToUInt32(memory.Bytes, 0x3304)));
        }

        public static void Close()
        {
            lock (sync)
                IsOpen = false;
        }

        internal static void Register(string group, Offset offset)
        {
            lock (sync)
            {
                if (!groups.TryGetValue(group, out var list))
                    groups[group] = list = new List<Offset>();
                list.Add(offset);
            }
        }

        public static void DeleteGroup(string group)
        {
            lock (sync)
                groups.Remove(group);
        }

        /// <summary>
        /// Writes the group's offsets that were set since the last process (and every write-only
        /// one), then reads the others.
        /// </summary>
        public static void Process(string group) => Access(memory =>
        {
            if (!groups.TryGetValue(group, out var list))
                throw new FSUIPCException("Unknown group " + group);
            foreach (var offset in list.Where(o => o.WriteOnly || o.Changed))
                offset.Write(memory);
            foreach (var offset in list.Where(o => !o.WriteOnly))
                offset.Read(memory.Bytes);
        });

        public static DateTime UTCDateTime
        {
            get => ReadTime(0x023B, 0x023C);
            set => Access(memory =>
            {
                var local = value + (ReadTime(memory.Bytes, 0x0238, 0x0239) - ReadTime(memory.Bytes, 0x023B, 0x023C));
                memory.Write(0x0238, new[] { (byte)local.Hour, (byte)local.Minute, (byte)value.Second, (byte)value.Hour, (byte)value.Minute });
                memory.Write(0x023E, BitConverter.GetBytes((ushort)value.DayOfYear));
                memory.Write(0x0240, BitConverter.GetBytes((ushort)value.Year));
            });
        }

        public static DateTime LocalDateTime => ReadTime(0x0238, 0x0239);

        private static DateTime ReadTime(int hour, int minute)
        {
            DateTime result = default(DateTime);
            Access(memory => result = ReadTime(memory.Bytes, hour, minute));
            return result;
        }

        private static DateTime ReadTime(byte[] memory, int hour, int minute) =>
            new DateTime(BitConverter.ToUInt16(memory, 0x0240), 1, 1, memory[hour], memory[minute], memory[0x023A], DateTimeKind.Utc)
                .AddDays(BitConverter.ToUInt16(memory, 0x023E) - 1);

        /// <summary>
        /// Reads the whole memory file for the action; what it writes goes back at its own
        /// addresses only, so writes made meanwhile by the simulator are kept.
        /// </summary>
        internal static void Access(Action<SimulatorMemory> action)
        {
            lock (sync)
            {
                if (!IsOpen)
                    throw new FSUIPCException("FSUIPC connection is not open");
                try
                {
                    using (var stream = new FileStream(memoryFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                        action(new SimulatorMemory(stream));
                }
                catch (IOException ex)
                {
                    throw new FSUIPCException("The simulator can't be reached: " + ex.Message);
                }
            }
        }
    }

    internal sealed class SimulatorMemory
    {
        private readonly Stream stream;
        public byte[] Bytes { get; } = new byte[65536];

        public SimulatorMemory(Stream stream)
        {
            this.stream = stream;
            stream.Read(Bytes, 0, Bytes.Length);
        }

        public void Write(int address, byte[] bytes)
        {
            bytes.CopyTo(Bytes, address);
            stream.Position = address;
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
