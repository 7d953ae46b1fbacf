using System;
using System.Threading;

namespace Zenlarel
{
    /// <summary>
    /// A BSON ObjectId: 12 bytes of the seconds since the Unix epoch (big-endian), a machine hash,
    /// the process id and a counter, so ids made anywhere differ. Shown as 24 hex digits.
    /// </summary>
    public struct ObjectId
    {
        static int s_Increment = new Random().Next(0xffffff);
        static readonly int s_Machine = Environment.MachineName.GetHashCode();
        readonly byte[] m_Bytes;

        ObjectId(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public static ObjectId GenerateNewId()
        {
            var seconds = (uint)(DateTime.UtcNow - BsonConstants.UnixEpoch).TotalSeconds;
            int increment = Interlocked.Increment(ref s_Increment);
            int pid = Environment.ProcessId;
            return new ObjectId(new byte[] {
                (byte)(seconds >> 24), (byte)(seconds >> 16), (byte)(seconds >> 8), (byte)seconds,
                (byte)(s_Machine >> 16), (byte)(s_Machine >> 8), (byte)s_Machine,
                (byte)(pid >> 8), (byte)pid,
                (byte)(increment >> 16), (byte)(increment >> 8), (byte)increment });
        }

        public override string ToString()
        {
            return Convert.ToHexString(m_Bytes).ToLowerInvariant();
        }
    }
}
