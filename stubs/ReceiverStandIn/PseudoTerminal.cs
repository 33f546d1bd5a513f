// Stand-in for the serial cable to a receiver: a Linux pseudo-terminal pair whose slave (/dev/pts/N) the program opens as its COM port.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ReceiverStandIn
{
    /// <summary>
    /// A pty pair from libc. The program opens <see cref="PortName"/> like a COM port; the device
    /// side reads and writes the master. One slave descriptor stays open here, set to raw mode, so
    /// the master keeps working while the program closes and reopens the port.
    /// </summary>
    public sealed class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 1;
        private const int EINTR = 4;
        private const int EAGAIN = 11;
        private const int EIO = 5;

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
            Check(ptsname_r(_master, name, name.Length), "ptsname_r");
            PortName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
            _slave = Check(open(PortName, O_RDWR | O_NOCTTY), "open " + PortName);
            // termios is 60 bytes on glibc; the buffer is larger to be safe.
            var termios = new byte[256];
            Check(tcgetattr(_slave, termios), "tcgetattr");
            cfmakeraw(termios);
            Check(tcsetattr(_slave, 0, termios), "tcsetattr");
        }

        /// <summary>Bytes the program wrote, waiting up to timeoutMs for the first; empty when none came.</summary>
        public byte[] Read(int timeoutMs)
        {
            var fd = new PollFd { Fd = _master, Events = POLLIN };
            if (poll(ref fd, 1, timeoutMs) <= 0 || (fd.Revents & POLLIN) == 0)
                return new byte[0];
            var buffer = new byte[4096];
            long n = read(_master, buffer, buffer.Length);
            if (n <= 0)
            {
                int error = Marshal.GetLastWin32Error();
                if (n < 0 && error != EINTR && error != EAGAIN && error != EIO)
                    throw new IOException("read on the pty master failed, errno " + error);
                return new byte[0];
            }
            Array.Resize(ref buffer, (int)n);
            return buffer;
        }

        /// <summary>Sends bytes to the program, as the device's reply.</summary>
        public void Write(byte[] data)
        {
            int done = 0;
            while (done < data.Length)
            {
                var part = new byte[data.Length - done];
                Array.Copy(data, done, part, 0, part.Length);
                long n = write(_master, part, part.Length);
                if (n < 0)
                {
                    int error = Marshal.GetLastWin32Error();
                    if (error == EINTR || error == EAGAIN)
                        continue;
                    throw new IOException("write on the pty master failed, errno " + error);
                }
                done += (int)n;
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
