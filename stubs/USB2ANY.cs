// Stand-in for the USB2ANY adapter's interface library, which is outside code that can't be had here:
// only what the program calls. Requests go out as frames (command code, then the request bytes); a
// background receive thread decodes each reply frame into its packet and raises Received_RawUserData.
// The adapter and the LM3642 training board behind it are a device: USB2ANY_StandIn below is a plain
// stand-in for them that answers from a board file.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;

namespace EVTARIX.obvoDex.EVM
{
    public enum I2C_Status { I2C_ReadI2C }
    public enum GPIO_Status { GPIO_ReadStates }
    public enum SPI_Status { SPI_ReadCharacters }
    public enum MISC_Status { MISC_ReadFirmwareVersion, Factory_Get_Version }
    public enum MSP430_Status { MSP430_ReadWord, MSP430_ReadByte }
    public enum UART_Status { UART_ReadCharacters }
    public enum USB2ANY_Status { USB2ANY_POWER_READ_STATUS }
    public enum ADC_Status { ADC_ConvertAndRead, Factory_SetADC_DAC }
    public enum FEC_Status { FEC_CountAndRead, Factory_TestPWM }
    public enum INT_Status { SIGNAL_INTERRUPT_RECEIVED }

    public enum GPIO_InPinState { GPIO_PIN_LOGIC_LOW, GPIO_PIN_LOGIC_HIGH }
    public enum Status_3V3 { MCP1825_3V_3_STATUS_GOOD, MCP1825_3V_3_STATUS_FAULT }
    public enum Status_5V0 { MCP1825_5V_0_STATUS_GOOD, MCP1825_5V_0_STATUS_FAULT }
    public enum ADC_VREF { ADC_VREF_MCP4725_VDD, ADC_VREF_INTERNAL_2V5 }
    public enum FEC_Flag { FEC_FLAG_RESET, FEC_FLAG_NOT_RESET }
    public enum INT_Source { } // the number of the interrupt source
    public enum USB2ANY_Interrupt_Status { NO_INTERRUPT, INTERRUPT_RECEIVED }

    public delegate void Received_RawUserData_Delegate(USB2ANY_Interrupt_Status Interrupt_Status, Base_Object Base_Obj, byte[] RawData);

    public class Base_Object
    {
        internal Enum Type;
        internal byte[] Data; // the reply frame's bytes after the command code
        public Enum Packet_Type() { return Type; }
        // A little-endian number of size bytes at index at.
        internal uint Number(int at, int size) { return BitConverter.ToUInt32(Data.Skip(at).Take(size).Concat(new byte[4]).ToArray(), 0); }
    }

    public class Bytes_Read : Base_Object { public byte[] ReadBytes { get { return Data; } } }
    public class I2C_Packet_BytesRead : Bytes_Read { }
    public class SPI_Packet_CharactersRead : Bytes_Read { }
    public class UART_Packet_CharactersRead : Bytes_Read { }

    public class GPIO_Packet_StatesRead : Base_Object
    {
        GPIO_InPinState Pin(int n) { return (GPIO_InPinState)Data[n]; }
        public GPIO_InPinState GPIO0 => Pin(0);
        public GPIO_InPinState GPIO1 => Pin(1);
        public GPIO_InPinState GPIO2 => Pin(2);
        public GPIO_InPinState GPIO3 => Pin(3);
        public GPIO_InPinState GPIO4 => Pin(4);
        public GPIO_InPinState GPIO5 => Pin(5);
        public GPIO_InPinState GPIO6 => Pin(6);
        public GPIO_InPinState GPIO7 => Pin(7);
        public GPIO_InPinState GPIO8 => Pin(8);
        public GPIO_InPinState GPIO9 => Pin(9);
        public GPIO_InPinState GPIO10 => Pin(10);
        public GPIO_InPinState GPIO11 => Pin(11);
        public GPIO_InPinState GPIO12 => Pin(12);
    }

    public class FirmwareVersion_Read : Base_Object
    {
        public byte Firmware_VersionA => Data[0];
        public byte Firmware_VersionB => Data[1];
        public byte Firmware_VersionC => Data[2];
        public byte Firmware_VersionD => Data[3];
    }

    public class MSP430_WordRead : Base_Object { public ushort Value => (ushort)Number(0, 2); }
    public class MSP430_ByteRead : Base_Object { public byte Value => Data[0]; }

    public class Power_ReadStatus : Base_Object
    {
        public Status_3V3 Status_3V3 => (Status_3V3)Data[0];
        public Status_5V0 Status_5V0 => (Status_5V0)Data[1];
    }

    // The reference, then four 12-bit counts of two bytes each.
    public class ADC_ConvertAndRead : Base_Object
    {
        public ADC_VREF VREF => (ADC_VREF)Data[0];
        ushort Count(int n) { return (ushort)Number(1 + 2 * n, 2); }
        double Volts(int n) { return Count(n) * (VREF == ADC_VREF.ADC_VREF_MCP4725_VDD ? 3.3 : 2.5) / 4095; }
        public ushort ADC0_DEC => Count(0);
        public ushort ADC1_DEC => Count(1);
        public ushort ADC2_DEC => Count(2);
        public ushort ADC3_DEC => Count(3);
        public double ADC0_FLT => Volts(0);
        public double ADC1_FLT => Volts(1);
        public double ADC2_FLT => Volts(2);
        public double ADC3_FLT => Volts(3);
    }

    // The gate time in milliseconds (two bytes), then for each channel its count (four bytes) and flag.
    public class FEC_Packet_CoundAndRead : Base_Object
    {
        uint Count(int n) { return Number(2 + 5 * n, 4); }
        double Frequency(int n) { return Count(n) * 1000.0 / Number(0, 2); }
        FEC_Flag Flag(int n) { return (FEC_Flag)Data[6 + 5 * n]; }
        public uint FEC0_Count => Count(0);
        public uint FEC1_Count => Count(1);
        public uint FEC2_Count => Count(2);
        public uint FEC3_Count => Count(3);
        public double FEC0_Frequency => Frequency(0);
        public double FEC1_Frequency => Frequency(1);
        public double FEC2_Frequency => Frequency(2);
        public double FEC3_Frequency => Frequency(3);
        public FEC_Flag FEC0_Flag => Flag(0);
        public FEC_Flag FEC1_Flag => Flag(1);
        public FEC_Flag FEC2_Flag => Flag(2);
        public FEC_Flag FEC3_Flag => Flag(3);
    }

    public class Interrupt_Received_Packet : Base_Object { public INT_Source Interrupt_Which_One => (INT_Source)Data[0]; }

    public class USB2ANY
    {
        // A command's code is its index here; the same table decodes the replies.
        internal static readonly (Enum Command, Type Packet)[] Commands =
        {
            (I2C_Status.I2C_ReadI2C, typeof(I2C_Packet_BytesRead)),
            (GPIO_Status.GPIO_ReadStates, typeof(GPIO_Packet_StatesRead)),
            (SPI_Status.SPI_ReadCharacters, typeof(SPI_Packet_CharactersRead)),
            (MISC_Status.MISC_ReadFirmwareVersion, typeof(FirmwareVersion_Read)),
            (MISC_Status.Factory_Get_Version, typeof(FirmwareVersion_Read)),
            (MSP430_Status.MSP430_ReadWord, typeof(MSP430_WordRead)),
            (MSP430_Status.MSP430_ReadByte, typeof(MSP430_ByteRead)),
            (UART_Status.UART_ReadCharacters, typeof(UART_Packet_CharactersRead)),
            (USB2ANY_Status.USB2ANY_POWER_READ_STATUS, typeof(Power_ReadStatus)),
            (ADC_Status.ADC_ConvertAndRead, typeof(ADC_ConvertAndRead)),
            (ADC_Status.Factory_SetADC_DAC, typeof(ADC_ConvertAndRead)),
            (FEC_Status.FEC_CountAndRead, typeof(FEC_Packet_CoundAndRead)),
            (FEC_Status.Factory_TestPWM, typeof(FEC_Packet_CoundAndRead)),
            (INT_Status.SIGNAL_INTERRUPT_RECEIVED, typeof(Interrupt_Received_Packet)),
        };

        internal static byte Code(Enum command) { return (byte)Array.FindIndex(Commands, c => c.Command.Equals(command)); }

        public event Received_RawUserData_Delegate Received_RawUserData;
        readonly BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
        USB2ANY_StandIn device;

        // False when no adapter is found.
        public bool Open()
        {
            device = USB2ANY_StandIn.Find(received.Add);
            if (device == null) return false;
            new Thread(Receive) { IsBackground = true }.Start();
            device.SendInterrupts();
            return true;
        }

        public void Send(Enum command, params byte[] data)
        {
            device?.Answer(new[] { Code(command) }.Concat(data).ToArray());
        }

        void Receive()
        {
            foreach (byte[] frame in received.GetConsumingEnumerable())
            {
                var packet = (Base_Object)Activator.CreateInstance(Commands[frame[0]].Packet);
                packet.Type = Commands[frame[0]].Command;
                packet.Data = frame.Skip(1).ToArray();
                Received_RawUserData?.Invoke(packet is Interrupt_Received_Packet ? USB2ANY_Interrupt_Status.INTERRUPT_RECEIVED : USB2ANY_Interrupt_Status.NO_INTERRUPT, packet, frame);
            }
        }
    }

    // Stand-in for the adapter and the board (a device that can't be had here). It answers each request
    // frame with a reply frame, read from the board file (USB2ANY_BOARD, else stubs/board.txt) at each request.
    class USB2ANY_StandIn
    {
        readonly string path;
        readonly Action<byte[]> reply;
        ILookup<string, string[]> board;

        USB2ANY_StandIn(string path, Action<byte[]> reply) { this.path = path; this.reply = reply; }

        public static USB2ANY_StandIn Find(Action<byte[]> reply)
        {
            string path = Environment.GetEnvironmentVariable("USB2ANY_BOARD") ?? Path.Combine("stubs", "board.txt");
            return File.Exists(path) ? new USB2ANY_StandIn(path, reply) : null;
        }

        void Read()
        {
            board = File.ReadAllLines(path).Select(l => l.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(w => w.Length > 0).ToLookup(w => w[0], w => w.Skip(1).ToArray());
        }

        string[] Line(string key) { return board[key].FirstOrDefault() ?? new string[0]; }
        static int Hex(string word) { return Convert.ToInt32(word, 16); }
        static byte[] Number(string word, int size) { return BitConverter.GetBytes(uint.Parse(word)).Take(size).ToArray(); }
        byte[] Bytes(string key, int fromBase) { return Line(key).Select(w => Convert.ToByte(w, fromBase)).ToArray(); }

        // The bytes from address on that the key's lines hold: each line has its first address (in as
        // many words as prefix, most significant first), then the bytes from there; stops at a gap.
        byte[] Memory(string key, int prefix, int address, int count)
        {
            var memory = board[key].SelectMany(l => l.Skip(prefix).Select((b, i) => new { at = l.Take(prefix).Aggregate(0, (a, w) => a << 8 | Hex(w)) + i, b }))
                .ToDictionary(m => m.at, m => (byte)Hex(m.b));
            return Enumerable.Range(address, count).TakeWhile(memory.ContainsKey).Select(a => memory[a]).ToArray();
        }

        public void SendInterrupts()
        {
            Read();
            foreach (byte source in Bytes("interrupts", 10)) reply(new[] { USB2ANY.Code(INT_Status.SIGNAL_INTERRUPT_RECEIVED), source });
        }

        public void Answer(byte[] frame)
        {
            Read();
            byte[] r = frame.Skip(1).ToArray(), data;
            switch (USB2ANY.Commands[frame[0]].Command)
            {
                case I2C_Status.I2C_ReadI2C: data = Memory("i2c", 2, r[0] << 8 | r[1], r[2]); break; // slave, register, count
                case GPIO_Status.GPIO_ReadStates: data = Bytes("gpio", 10); break;
                case SPI_Status.SPI_ReadCharacters: data = Bytes("spi", 16); break;
                case UART_Status.UART_ReadCharacters: data = Bytes("uart", 16); break;
                case MSP430_Status.MSP430_ReadWord: data = Memory("msp430", 1, r[1] << 8 | r[0], 2); break;
                case MSP430_Status.MSP430_ReadByte: data = Memory("msp430", 1, r[1] << 8 | r[0], 1); break;
                case USB2ANY_Status.USB2ANY_POWER_READ_STATUS: data = Bytes("power", 10); break;
                case ADC_Status.ADC_ConvertAndRead:
                case ADC_Status.Factory_SetADC_DAC: // the DAC is looped back to the ADC channels
                    data = Number(Line("adc")[0], 1).Concat(Line("adc").Skip(1).SelectMany(w => Number(w, 2))).ToArray(); break;
                case FEC_Status.FEC_CountAndRead:
                case FEC_Status.Factory_TestPWM: // the PWM is looped back to channel 0
                    data = Number(Line("fec_gate")[0], 2).Concat(Enumerable.Range(0, 4).SelectMany(n => Number(Line("fec" + n)[0], 4).Concat(Number(Line("fec" + n)[1], 1)))).ToArray(); break;
                case MISC_Status.MISC_ReadFirmwareVersion:
                case MISC_Status.Factory_Get_Version: data = Bytes("firmware", 10); break;
                default: return;
            }
            reply(new[] { frame[0] }.Concat(data).ToArray());
        }
    }
}
