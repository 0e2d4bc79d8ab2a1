// Stand-in for the panel device (for development and tests of the configurator).
// It is NOT the real panel: it only speaks the panel's protocol as the configurator's code
// (PU/src/Form1.Receive.cs, Base/src/ReadData.cs) shows it,
// over a pseudo-terminal and keeps its state in a plain text data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PanelStandIn
{
    public class Panel : IDisposable
    {
        const byte StartByte = 170;
        const byte ToPanel = 0x02, FromPanel = 0x01, ClockAddr = 0x03;
        const byte CmdOk = 0x80, CmdStatus = 0x01, CmdTime = 0x85, CmdGetConfig = 0x81, CmdSetConfig = 0x82,
            CmdGetKey = 0x83, CmdSetKey = 0x84, CmdDeleteKey = 0x86, CmdGetLog = 0x87, CmdReset = 0x88;
        const int LogSize = 256;

        // ---- state (guarded by stateLock) ----
        readonly object stateLock = new object();
        readonly byte[][] config = new byte[256][];
        readonly Dictionary<int, string> keys = new Dictionary<int, string>(); // group * 256 + slot -> 12 hex digits
        TimeSpan clockOffset;                                                // panel time - DateTime.Now
        readonly DateTime[] logTime = new DateTime[LogSize + 1];             // index 1..256
        readonly byte[] logEvent = new byte[LogSize + 1];
        readonly byte[] logZone = new byte[LogSize + 1];
        int newestLog;
        readonly byte[] info = new byte[6]; // device type, loops, program revision, program number, device revision, hardware revision
        int resetCount;
        readonly List<byte[]> received = new List<byte[]>();
        readonly string saveFile;

        // ---- device ----
        readonly object sendLock = new object();
        int fd = -1;
        byte sequence;
        byte lastSequence;
        volatile bool running;
        Thread readerThread, senderThread;
        readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

        public Panel(string dataFile, string saveFile)
        {
            for (int i = 0; i < 256; i++) config[i] = new byte[16];
            this.saveFile = saveFile;
            Load(dataFile);
        }

        // ================= public API =================

        public byte[] GetConfig(int address)
        {
            lock (stateLock) return (byte[])config[address & 0xFF].Clone();
        }

        public string GetKey(int group, int slot)
        {
            lock (stateLock)
            {
                string k;
                return keys.TryGetValue(KeyIndex(group, slot), out k) ? k : null;
            }
        }

        public DateTime Clock
        {
            get { lock (stateLock) return DateTime.Now + clockOffset; }
        }

        public int ResetCount { get { lock (stateLock) return resetCount; } }

        public List<byte[]> Received
        {
            get
            {
                lock (stateLock)
                {
                    var copy = new List<byte[]>();
                    foreach (var f in received) copy.Add((byte[])f.Clone());
                    return copy;
                }
            }
        }

        /// <summary>[3] of the last frame the stand-in built and sent (SendRaw does not change it).</summary>
        public byte LastSequence { get { lock (sendLock) return lastSequence; } }

        /// <summary>Sends the bytes exactly as given (no check byte, no sequence).</summary>
        public void SendRaw(byte[] frame)
        {
            lock (sendLock) WriteAll(frame);
        }

        public void Start(string devicePath)
        {
            if (running) throw new InvalidOperationException("already started");
            fd = Native.open(devicePath, Native.O_RDWR | Native.O_NOCTTY | Native.O_NONBLOCK);
            if (fd < 0) throw new IOException("cannot open " + devicePath + " (errno " + Marshal.GetLastWin32Error() + ")");
            stopEvent.Reset();
            running = true;
            readerThread = new Thread(ReaderLoop) { IsBackground = true, Name = "panel reader" };
            senderThread = new Thread(SenderLoop) { IsBackground = true, Name = "panel sender" };
            readerThread.Start();
            senderThread.Start();
        }

        public void Stop()
        {
            if (!running) return;
            running = false;
            stopEvent.Set();
            if (readerThread != null) readerThread.Join(2000);
            if (senderThread != null) senderThread.Join(2000);
            lock (sendLock)
            {
                if (fd >= 0) Native.close(fd);
                fd = -1;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        // ================= protocol helpers =================

        static byte Crc8(byte[] data, int count)
        {
            int crc = 0;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1;
            }
            return (byte)crc;
        }

        static uint PackTime(DateTime t)
        {
            return (uint)(t.Second | t.Minute << 6 | t.Hour << 12 | t.Day << 17 | t.Month << 22 | (t.Year - 2000) << 26);
        }

        /// <summary>Unpacks a packed time; returns false when it is not a valid date.</summary>
        static bool TryUnpackTime(uint p, out DateTime t)
        {
            t = DateTime.MinValue;
            int sec = (int)(p & 63), min = (int)(p >> 6 & 63), hour = (int)(p >> 12 & 31),
                day = (int)(p >> 17 & 31), month = (int)(p >> 22 & 15), year = 2000 + (int)(p >> 26);
            if (sec > 59 || min > 59 || hour > 23 || month < 1 || month > 12 || day < 1 ||
                day > DateTime.DaysInMonth(year, month)) return false;
            t = new DateTime(year, month, day, hour, min, sec);
            return true;
        }

        // Builds [170, dest, 0, seq, n, payload..., crc] with the panel's next sequence and sends it.
        void SendFrame(byte dest, params byte[] payload)
        {
            var f = new byte[payload.Length + 6];
            f[0] = StartByte;
            f[1] = dest;
            f[2] = 0;
            f[4] = (byte)payload.Length;
            Array.Copy(payload, 0, f, 5, payload.Length);
            lock (sendLock)
            {
                if (fd < 0) return;
                sequence++;
                f[3] = sequence;
                f[f.Length - 1] = Crc8(f, f.Length - 1);
                lastSequence = sequence;
                WriteAll(f);
            }
        }

        // Called under sendLock. Non-blocking fd: waits up to 200 ms for room, then drops the rest
        // (like a serial line nobody listens to).
        void WriteAll(byte[] data)
        {
            if (fd < 0) return;
            int off = 0;
            while (off < data.Length)
            {
                var chunk = new byte[data.Length - off];
                Array.Copy(data, off, chunk, 0, chunk.Length);
                long w = (long)Native.write(fd, chunk, (IntPtr)chunk.Length);
                if (w > 0) { off += (int)w; continue; }
                int err = Marshal.GetLastWin32Error();
                if (w < 0 && err != Native.EAGAIN && err != Native.EINTR) return;
                var p = new Native.PollFd { fd = fd, events = Native.POLLOUT };
                if (Native.poll(ref p, (UIntPtr)1, 200) <= 0) return;
            }
        }

        void SenderLoop()
        {
            int tick = 0;
            DateTime next = DateTime.Now;
            while (running)
            {
                SendStatus();
                if (tick % 5 == 4) SendClock();
                tick++;
                next = next.AddMilliseconds(200);
                int wait = (int)(next - DateTime.Now).TotalMilliseconds;
                if (wait < 0) { wait = 0; next = DateTime.Now; }
                if (stopEvent.WaitOne(wait)) break;
            }
        }

        void SendStatus()
        {
            byte[] p = new byte[9];
            p[0] = CmdStatus;
            lock (stateLock)
            {
                Array.Copy(info, 0, p, 1, 6);
                p[7] = (byte)(newestLog & 0xFF);
                p[8] = (byte)(newestLog >> 8 & 0xFF);
            }
            SendFrame(FromPanel, p);
        }

        void SendClock()
        {
            uint t = PackTime(Clock);
            SendFrame(ClockAddr, CmdTime, (byte)t, (byte)(t >> 8), (byte)(t >> 16), (byte)(t >> 24));
        }

        // ================= receive side =================

        void ReaderLoop()
        {
            var buf = new List<byte>();
            var chunk = new byte[256];
            DateTime lastByte = DateTime.Now;
            while (running)
            {
                var p = new Native.PollFd { fd = fd, events = Native.POLLIN };
                int r = Native.poll(ref p, (UIntPtr)1, 100);
                if (!running) break;
                if (r > 0 && (p.revents & Native.POLLIN) != 0)
                {
                    long n = (long)Native.read(fd, chunk, (IntPtr)chunk.Length);
                    if (n > 0)
                    {
                        for (int i = 0; i < n; i++) buf.Add(chunk[i]);
                        lastByte = DateTime.Now;
                    }
                    else if (n == 0 || Marshal.GetLastWin32Error() != Native.EAGAIN) Thread.Sleep(100);
                }
                else if (r != 0) Thread.Sleep(100); // hang-up or error: do not spin
                Parse(buf);
                // A partial frame that never completes (a false start byte): drop one byte and look again.
                if (buf.Count > 0 && (DateTime.Now - lastByte).TotalMilliseconds > 500)
                {
                    buf.RemoveAt(0);
                    Parse(buf);
                    lastByte = DateTime.Now;
                }
            }
        }

        void Parse(List<byte> buf)
        {
            while (buf.Count > 0)
            {
                if (buf[0] != StartByte) { buf.RemoveAt(0); continue; }
                if (buf.Count >= 2 && buf[1] != ToPanel) { buf.RemoveAt(0); continue; }
                if (buf.Count >= 3 && buf[2] != FromPanel) { buf.RemoveAt(0); continue; }
                if (buf.Count < 5) return;
                int len = buf[4] + 6;
                if (buf.Count < len) return;
                byte[] f = buf.GetRange(0, len).ToArray();
                buf.RemoveRange(0, len);
                if (Crc8(f, len - 1) != f[len - 1])
                    continue; // a wrong check byte: the frame gets no answer
                lock (stateLock) received.Add((byte[])f.Clone());
                try { Handle(f); }
                catch (Exception e) { Console.Error.WriteLine("panel stand-in: " + e.Message); }
            }
        }

        void Handle(byte[] f)
        {
            int n = f[4];
            if (n < 1) return;
            switch (f[5])
            {
                case CmdOk:
                    break;
                case CmdReset:
                    // the panel restarts with the written configuration and clears its event log
                    lock (stateLock)
                    {
                        resetCount++;
                        Array.Clear(logEvent, 0, logEvent.Length);
                        newestLog = 0;
                        Save();
                    }
                    break;
                case CmdTime:
                    if (n < 5) return;
                    DateTime t;
                    if (TryUnpackTime(BitConverter.ToUInt32(f, 6), out t))
                    {
                        lock (stateLock) { clockOffset = t - DateTime.Now; Save(); }
                    }
                    SendFrame(FromPanel, CmdTime);
                    break;
                case CmdGetConfig:
                    {
                        if (n < 2) return;
                        var p = new byte[0x12];
                        p[0] = CmdGetConfig;
                        p[1] = f[6];
                        lock (stateLock) Array.Copy(config[f[6]], 0, p, 2, 16);
                        SendFrame(FromPanel, p);
                        break;
                    }
                case CmdSetConfig:
                    if (n < 0x12) return;
                    lock (stateLock) { Array.Copy(f, 7, config[f[6]], 0, 16); Save(); }
                    SendFrame(FromPanel, CmdSetConfig, f[6]);
                    break;
                case CmdGetKey:
                    {
                        if (n < 3) return;
                        var p = new byte[0x0A];
                        p[0] = CmdGetKey; p[1] = f[6]; p[2] = f[7]; p[3] = 1;
                        string k = GetKey(f[6], f[7]);
                        if (k != null)
                            for (int i = 0; i < 6; i++)
                                p[4 + i] = byte.Parse(k.Substring((5 - i) * 2, 2), NumberStyles.HexNumber);
                        SendFrame(FromPanel, p);
                        break;
                    }
                case CmdSetKey:
                    {
                        if (n < 0x0A) return;
                        var sb = new StringBuilder();
                        bool empty = true;
                        for (int i = 14; i >= 9; i--) { sb.Append(f[i].ToString("X2")); if (f[i] != 0) empty = false; }
                        lock (stateLock)
                        {
                            if (empty) keys.Remove(KeyIndex(f[6], f[7]));
                            else keys[KeyIndex(f[6], f[7])] = sb.ToString();
                            Save();
                        }
                        SendFrame(FromPanel, CmdSetKey, f[6], f[7]);
                        break;
                    }
                case CmdDeleteKey:
                    if (n < 3) return;
                    lock (stateLock) { keys.Remove(KeyIndex(f[6], f[7])); Save(); }
                    SendFrame(FromPanel, CmdDeleteKey, f[6], f[7]);
                    break;
                case CmdGetLog:
                    {
                        if (n < 3) return;
                        int a = f[6] | f[7] << 8;
                        var p = new byte[9];
                        p[0] = CmdGetLog; p[1] = f[6]; p[2] = f[7];
                        lock (stateLock)
                        {
                            if (a >= 1 && a <= LogSize && logEvent[a] != 0)
                            {
                                uint t2 = PackTime(logTime[a]);
                                p[3] = (byte)t2; p[4] = (byte)(t2 >> 8); p[5] = (byte)(t2 >> 16); p[6] = (byte)(t2 >> 24);
                                p[7] = logEvent[a];
                                p[8] = logZone[a];
                            }
                        }
                        SendFrame(FromPanel, p);
                        break;
                    }
            }
        }

        static int KeyIndex(int group, int slot)
        {
            return (group & 0xFF) * 256 + (slot & 0xFF);
        }

        // ================= data file =================

        const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        void Load(string path)
        {
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                lineNo++;
                string line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                try
                {
                    switch (w[0])
                    {
                        case "info":
                            for (int i = 0; i < 6; i++) info[i] = byte.Parse(w[1 + i], CultureInfo.InvariantCulture);
                            break;
                        case "clock":
                            clockOffset = ParseTime(w[1], w[2]) - DateTime.Now;
                            break;
                        case "config":
                            {
                                int a = int.Parse(w[1], CultureInfo.InvariantCulture);
                                if (a < 0 || a > 255 || w.Length > 18) throw new FormatException("bad config line");
                                var data = new byte[16];
                                for (int i = 2; i < w.Length; i++) data[i - 2] = byte.Parse(w[i], NumberStyles.HexNumber);
                                config[a] = data;
                                break;
                            }
                        case "key":
                            {
                                string k = w[3].ToUpperInvariant();
                                if (k.Length != 12) throw new FormatException("key must be 12 hex digits");
                                foreach (char c in k) if (Uri.IsHexDigit(c) == false) throw new FormatException("key must be 12 hex digits");
                                keys[KeyIndex(byte.Parse(w[1]), byte.Parse(w[2]))] = k;
                                break;
                            }
                        case "log":
                            {
                                int a = int.Parse(w[1], CultureInfo.InvariantCulture);
                                if (a < 1 || a > LogSize) throw new FormatException("log address must be 1..256");
                                logTime[a] = ParseTime(w[2], w[3]);
                                logEvent[a] = byte.Parse(w[4]);
                                logZone[a] = byte.Parse(w[5]);
                                break;
                            }
                        case "lognewest":
                            newestLog = int.Parse(w[1], CultureInfo.InvariantCulture);
                            break;
                        default:
                            throw new FormatException("unknown line '" + w[0] + "'");
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    throw new FormatException(path + ":" + lineNo + ": " + e.Message, e);
                }
            }
        }

        static DateTime ParseTime(string date, string time)
        {
            return DateTime.ParseExact(date + " " + time, TimeFormat, CultureInfo.InvariantCulture);
        }

        // Called under stateLock after every change made by a request.
        void Save()
        {
            if (saveFile == null) return;
            var sb = new StringBuilder();
            sb.Append("# panel stand-in state, saved ").Append(DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture)).Append('\n');
            sb.Append("info");
            foreach (byte b in info) sb.Append(' ').Append(b);
            sb.Append('\n');
            sb.Append("clock ").Append((DateTime.Now + clockOffset).ToString(TimeFormat, CultureInfo.InvariantCulture)).Append('\n');
            for (int a = 0; a < 256; a++)
            {
                int last = 15;
                while (last >= 0 && config[a][last] == 0) last--;
                if (last < 0) continue;
                sb.Append("config ").Append(a);
                for (int i = 0; i <= last; i++) sb.Append(' ').Append(config[a][i].ToString("X2"));
                sb.Append('\n');
            }
            var keyIndexes = new List<int>(keys.Keys);
            keyIndexes.Sort();
            foreach (int k in keyIndexes)
                sb.Append("key ").Append(k / 256).Append(' ').Append(k % 256).Append(' ').Append(keys[k]).Append('\n');
            for (int a = 1; a <= LogSize; a++)
                if (logEvent[a] != 0)
                    sb.Append("log ").Append(a).Append(' ').Append(logTime[a].ToString(TimeFormat, CultureInfo.InvariantCulture))
                      .Append(' ').Append(logEvent[a]).Append(' ').Append(logZone[a]).Append('\n');
            sb.Append("lognewest ").Append(newestLog).Append('\n');
            // Write a temporary file and rename it over the save file, so a reader never sees half a file.
            string tmp = saveFile + ".tmp";
            File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
            if (Native.rename(tmp, saveFile) != 0)
            {
                File.Copy(tmp, saveFile, true);
                File.Delete(tmp);
            }
        }

        // ================= libc (the pty is opened with plain open/read/write/poll) =================

        static class Native
        {
            public const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800; // Linux values (x86_64, aarch64)
            public const int EINTR = 4, EAGAIN = 11;
            public const short POLLIN = 1, POLLOUT = 4;

            [StructLayout(LayoutKind.Sequential)]
            public struct PollFd
            {
                public int fd;
                public short events;
                public short revents;
            }

            [DllImport("libc", SetLastError = true)]
            public static extern int open(string path, int flags);
            [DllImport("libc", SetLastError = true)]
            public static extern int close(int fd);
            [DllImport("libc", SetLastError = true)]
            public static extern IntPtr read(int fd, [Out] byte[] buf, IntPtr count);
            [DllImport("libc", SetLastError = true)]
            public static extern IntPtr write(int fd, byte[] buf, IntPtr count);
            [DllImport("libc", SetLastError = true)]
            public static extern int poll(ref PollFd fds, UIntPtr nfds, int timeout);
            [DllImport("libc", SetLastError = true)]
            public static extern int rename(string oldPath, string newPath);
        }
    }
}
