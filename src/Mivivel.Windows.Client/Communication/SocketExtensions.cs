using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Mivivel.Windows.Client.Communication
{
    public static class SocketExtensions
    {
        /// <summary>
        /// Milliseconds between unanswered keep-alive probes.
        /// </summary>
        private const uint DefaultKeepAliveInterval = 1000;

        /// <summary>
        /// Set Keep-Alive parameters for a TCP socket
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="time"></param>
        public static void EnableKeepAlive(this Socket socket, uint time)
        {
            SetKeepAlive(socket, true, /*keep-alive time=*/ time, /*keep-alive interval=*/ DefaultKeepAliveInterval);
        }

        /// <summary>
        /// Set Keep-Alive parameters for a TCP socket
        /// </summary>
        /// <param name="socket">The socket to set</param>
        /// <param name="on">Turn Keep-Alive on/off</param>
        /// <param name="interval">The interval, in milliseconds between when successive keep-alive packets are sent if no acknowledgement is received</param>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/dd877220(v=vs.85).aspx"/>
        private static void SetKeepAlive(Socket socket, bool on, uint time, uint interval)
        {
            if (socket == null)
                throw new ArgumentNullException("socket");

            // the native structure
            //struct tcp_keepalive {
            //    ULONG onoff;
            //    ULONG keepalivetime;
            //    ULONG keepaliveinterval;
            //};

            if (time <= 0)
                throw new ArgumentOutOfRangeException("time");

            // Both values are unsigned, so these checks only reject 0.
            if (interval <= 0)
                throw new ArgumentOutOfRangeException("interval");

            // marshal the equivalent of the native structure into a byte array
            int size = Marshal.SizeOf(typeof(uint));
            // Three consecutive 32-bit values in host byte order, 12 bytes in all, matching the
            // tcp_keepalive layout above. IOControlCode.KeepAliveValues is Windows-specific.
            byte[] inOptionValues = new byte[size * 3];

            BitConverter.GetBytes((uint)(on ? 1 : 0)).CopyTo(inOptionValues, 0);
            BitConverter.GetBytes(time).CopyTo(inOptionValues, size);
            BitConverter.GetBytes(interval).CopyTo(inOptionValues, size * 2);

            // write SIO_VALS to Socket IOControl
            socket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
        }
    }
}
