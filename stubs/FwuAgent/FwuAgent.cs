// Stand-in for the FWU agent, the device end of handset firmware update on the DECT system, which
// can't be had here. The FWU service connects to it over TCP at the address of the handset's radio (so it
// listens on every address of this machine) and sends "FU" frames (46 55 16, a length byte, the
// message); it answers as the agent would, for any number of handsets (DNRs), and
// keeps what the requests change: each handset has a running firmware with its release label and a
// staging area that the service erases, writes and checks by CRC (the CRC-16 of CRCCalculator).
// A firmware image starts with its release label (ASCII, up to a NUL byte); when the service sets
// the mode Other, the handset takes the image from the staging area at the end of the call, runs
// that label and erases the staging area.
//   FwuAgent.exe PORT DEVICE_ID RELEASE_LABEL    e.g. FwuAgent.exe 28013 228196395 G355_v0150
// (DEVICE_ID is the handset type the handsets report, RELEASE_LABEL the firmware they run at first.)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CALTETIX.FWU.Common;

namespace FwuAgent
{
    /// <summary>One handset behind the agent.</summary>
    public class Device
    {
        public const int StagingStart = 0x10000;
        public const int StagingSize = 0x20000;

        public string ReleaseLabel;
        public readonly byte[] Staging = Erased(StagingSize);
        public bool SwitchAtRelease;

        public static byte[] Erased(int size)
        {
            byte[] area = new byte[size];
            for (int i = 0; i < size; i++)
            {
                area[i] = 0xFF;
            }
            return area;
        }

        /// <summary>The release label at the start of the staged image, or null if none is there.</summary>
        public string StagedLabel()
        {
            int end = Array.IndexOf(Staging, (byte)0);
            string label = end > 0 ? Encoding.ASCII.GetString(Staging, 0, end) : string.Empty;
            return Regex.IsMatch(label, @"^\w+_v\d+") ? label : null;
        }
    }

    public class Agent
    {
        private const byte Request = 0x00, Response = 0x01;
        private const byte Ok = 0, BadAddress = 3, BadData = 6;
        private static readonly byte[] identifier = { 0x46, 0x55, 0x16 };

        private readonly TcpListener listener;
        private readonly int deviceId;
        private readonly string firstLabel;
        private readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();

        public Agent(int port, int deviceId, string releaseLabel)
        {
            listener = new TcpListener(IPAddress.Any, port);
            this.deviceId = deviceId;
            firstLabel = releaseLabel;
        }

        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: FwuAgent.exe PORT DEVICE_ID RELEASE_LABEL");
                Environment.Exit(2);
            }
            Agent agent = new Agent(int.Parse(args[0]), int.Parse(args[1]), args[2]);
            agent.Start();
            Console.WriteLine("FWU agent stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        public Device GetDevice(string dnr)
        {
            lock (devices)
            {
                Device device;
                if (!devices.TryGetValue(dnr, out device))
                {
                    device = new Device { ReleaseLabel = firstLabel };
                    devices[dnr] = device;
                }
                return device;
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] header = new byte[4];
                    while (ReadFully(stream, header))
                    {
                        if (header[0] != identifier[0] || header[1] != identifier[1] || header[2] != identifier[2])
                        {
                            Console.WriteLine("bad frame identifier, connection closed");
                            return;
                        }
                        byte[] message = new byte[header[3]];
                        if (!ReadFully(stream, message))
                        {
                            return;
                        }
                        byte[] answer = Handle(message);
                        if (answer != null)
                        {
                            byte[] frame = new byte[answer.Length + 4];
                            Array.Copy(identifier, frame, 3);
                            frame[3] = (byte)answer.Length;
                            Array.Copy(answer, 0, frame, 4, answer.Length);
                            stream.Write(frame, 0, frame.Length);
                        }
                    }
                }
                catch (IOException)
                {
                    // The service closed the connection.
                }
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Request: 00, 03 01 operation, 04 n DNR, [05 01 board], and for a data request 15 L followed
        /// by the transparent data (operation, device number, arguments).
        /// </summary>
        private byte[] Handle(byte[] message)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            if (reader.ReadByte() != Request || reader.ReadByte() != 3 || reader.ReadByte() != 1)
            {
                Console.WriteLine("not a request, ignored");
                return null;
            }
            byte operation = reader.ReadByte();
            reader.ReadByte();
            string dnr = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()));
            int tag = NextTag(reader);
            if (tag == 5)
            {
                reader.ReadBytes(2);
                tag = NextTag(reader);
            }
            Device device = GetDevice(dnr);
            var answer = new MemoryStream();
            answer.WriteByte(Response);
            answer.Write(new byte[] { 3, 1, (byte)(operation + 1), 4, (byte)dnr.Length }, 0, 5);
            answer.Write(Encoding.ASCII.GetBytes(dnr), 0, dnr.Length);
            lock (device)
            {
                switch (operation)
                {
                    case 0x02:
                        Console.WriteLine(dnr + ": service call set up");
                        break;
                    case 0x04:
                        Release(dnr, device);
                        answer.Write(new byte[] { 22, 1, 0 }, 0, 3);
                        break;
                    case 0x06:
                        if (tag != 21)
                        {
                            Console.WriteLine(dnr + ": data request without transparent data, ignored");
                            return null;
                        }
                        reader.ReadByte();
                        byte[] data = Transparent(dnr, device, reader);
                        answer.WriteByte(21);
                        answer.WriteByte((byte)data.Length);
                        answer.Write(data, 0, data.Length);
                        break;
                    default:
                        Console.WriteLine(dnr + ": unknown operation " + operation + ", ignored");
                        return null;
                }
            }
            return answer.ToArray();
        }

        private static void Release(string dnr, Device device)
        {
            Console.WriteLine(dnr + ": service call released");
            if (device.SwitchAtRelease)
            {
                device.SwitchAtRelease = false;
                device.ReleaseLabel = device.StagedLabel();
                Array.Copy(Device.Erased(Device.StagingSize), device.Staging, Device.StagingSize);
                Console.WriteLine(dnr + ": restarted with firmware " + device.ReleaseLabel);
            }
        }

        /// <summary>Answers one transparent data request; the confirm's operation is the request's plus 1.</summary>
        private byte[] Transparent(string dnr, Device device, BinaryReader reader)
        {
            byte operation = reader.ReadByte();
            byte deviceNumber = reader.ReadByte();
            var answer = new MemoryStream();
            answer.WriteByte((byte)(operation + 1));
            answer.WriteByte(deviceNumber);
            switch (operation)
            {
                case 0x12:
                    Console.WriteLine(dnr + ": device version");
                    answer.WriteByte(Ok);
                    Write(answer, (short)1, (short)255, deviceId, 0);
                    answer.WriteByte(4);
                    Write(answer, 0);
                    answer.WriteByte(0);
                    Write(answer, VersionNumber(device.ReleaseLabel));
                    break;
                case 0x17:
                    byte mode = reader.ReadByte();
                    string label = mode == 0x06 ? device.StagedLabel() ?? string.Empty : device.ReleaseLabel;
                    Console.WriteLine(dnr + ": device info, mode " + mode + ", release label " + label);
                    answer.WriteByte(Ok);
                    answer.WriteByte(mode);
                    Write(answer, Device.StagingStart, Device.StagingSize, 0x1000, 128);
                    answer.WriteByte(4);
                    Write(answer, 0);
                    answer.WriteByte(0);
                    answer.WriteByte(0);
                    answer.WriteByte((byte)label.Length);
                    answer.Write(Encoding.ASCII.GetBytes(label), 0, label.Length);
                    break;
                case 0x32:
                    int eraseStart = ReadInt(reader) - Device.StagingStart, eraseSize = ReadInt(reader);
                    Console.WriteLine(dnr + ": erase " + eraseSize + " bytes at " + eraseStart);
                    bool inArea = eraseStart >= 0 && eraseSize >= 0 && eraseStart + eraseSize <= Device.StagingSize;
                    if (inArea)
                    {
                        Array.Copy(Device.Erased(eraseSize), 0, device.Staging, eraseStart, eraseSize);
                    }
                    answer.WriteByte(inArea ? Ok : BadAddress);
                    break;
                case 0x40:
                    int offset = ReadInt(reader) - Device.StagingStart;
                    byte[] block = reader.ReadBytes(64 * 1024);
                    bool fits = offset >= 0 && offset + block.Length <= Device.StagingSize;
                    Console.WriteLine(dnr + ": write " + block.Length + " bytes at " + offset);
                    if (fits)
                    {
                        Array.Copy(block, 0, device.Staging, offset, block.Length);
                    }
                    answer.WriteByte(fits ? Ok : BadAddress);
                    break;
                case 0x42:
                    int crcStart = ReadInt(reader) - Device.StagingStart, crcSize = ReadInt(reader);
                    bool valid = crcStart >= 0 && crcSize >= 0 && crcStart + crcSize <= Device.StagingSize;
                    byte[] range = new byte[valid ? crcSize : 0];
                    if (valid)
                    {
                        Array.Copy(device.Staging, crcStart, range, 0, crcSize);
                    }
                    ushort crc = CRCCalculator.GetCRC(range);
                    Console.WriteLine(dnr + ": CRC of " + crcSize + " bytes at " + crcStart + " is " + crc);
                    answer.WriteByte(valid ? Ok : BadAddress);
                    answer.Write(new byte[] { (byte)(crc >> 8), (byte)crc }, 0, 2);
                    break;
                case 0x50:
                    byte newMode = reader.ReadByte();
                    bool staged = newMode == 0x05 && device.StagedLabel() != null;
                    device.SwitchAtRelease = staged;
                    Console.WriteLine(dnr + ": set mode " + newMode + (staged ? ", takes the staged firmware at release" : ", nothing staged"));
                    answer.WriteByte(staged ? Ok : BadData);
                    break;
                default:
                    Console.WriteLine(dnr + ": unknown transparent operation " + operation);
                    answer.WriteByte(BadData);
                    break;
            }
            return answer.ToArray();
        }

        private static int NextTag(BinaryReader reader)
        {
            return reader.BaseStream.Position < reader.BaseStream.Length ? reader.ReadByte() : -1;
        }

        private static int VersionNumber(string label)
        {
            Match match = Regex.Match(label, @"_v(\d+)");
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        private static int ReadInt(BinaryReader reader)
        {
            byte[] value = reader.ReadBytes(4);
            return (value[0] << 24) | (value[1] << 16) | (value[2] << 8) | value[3];
        }

        private static void Write(Stream stream, params object[] values)
        {
            foreach (object value in values)
            {
                byte[] bytes = value is short ? BitConverter.GetBytes((short)value) : BitConverter.GetBytes((int)value);
                Array.Reverse(bytes);
                stream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
