// Stand-in for the USB/COM cable to the receiver: a Linux pseudo-terminal whose slave (/dev/pts/N) RSConnection opens as its port.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ReceiverStandIn
{
    /// <summary>
    /// A pty pair from libc. The receiver side reads and writes the master. One slave descriptor
    /// stays open here in raw mode (no echo, no line editing), so the link survives the program
    /// closing and reopening the port.
    /// </summary>
    internal sealed class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int ptsname_r(int fd, byte[] buf, IntPtr len);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, uint nfds, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);

        private readonly int _master;
        private readonly int _slave;

        public string PortName { get; }

        public PseudoTerminal()
        {
            _master = Check(posix_openpt(O_RDWR | O_NOCTTY), "posix_openpt");
            Check(grantpt(_master), "grantpt");
            Check(unlockpt(_master), "unlockpt");
            var name = new byte[128];
            Check(ptsname_r(_master, name, (IntPtr)name.Length), "ptsname_r");
            PortName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
            _slave = Check(open(PortName, O_RDWR | O_NOCTTY), "open " + PortName);
            // struct termios differs between C libraries; a large buffer holds any of them.
            var termios = new byte[256];
            Check(tcgetattr(_slave, termios), "tcgetattr");
            cfmakeraw(termios);
            Check(tcsetattr(_slave, 0, termios), "tcsetattr");
        }

        /// <summary>
        /// The bytes the program wrote, waiting up to timeoutMs for the first; empty when none came.
        /// </summary>
        public byte[] Read(int timeoutMs)
        {
            var fd = new PollFd { Fd = _master, Events = POLLIN };
            if (poll(ref fd, 1, timeoutMs) <= 0 || (fd.Revents & POLLIN) == 0)
                return new byte[0];
            var buffer = new byte[4096];
            var n = (long)read(_master, buffer, (IntPtr)buffer.Length);
            if (n <= 0)
                return new byte[0];
            Array.Resize(ref buffer, (int)n);
            return buffer;
        }

        public void Write(byte[] data)
        {
            var done = 0L;
            while (done < data.Length)
            {
                var part = new byte[data.Length - done];
                Array.Copy(data, done, part, 0, part.Length);
                var n = (long)write(_master, part, (IntPtr)part.Length);
                if (n < 0)
                    throw new IOException("write on the pty master failed, errno " + Marshal.GetLastWin32Error());
                done += n;
            }
        }

        public void Dispose()
        {
            close(_slave);
            close(_master);
        }

        private static int Check(int result, string call)
        {
            if (result < 0)
                throw new IOException(call + " failed, errno " + Marshal.GetLastWin32Error());
            return result;
        }
    }
}
