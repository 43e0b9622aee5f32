/*
 * Moves one chunk of bytes at a time through a shared memory view using a fixed header: byte 0 is
 * the message type, byte 1 the status, byte 2 the side, byte 3 the transmission mode, bytes 4–7
 * the data length, and then the data. Every access to the view happens while holding the shared
 * mutex. A writer stores a chunk with status Ready and, for WaitResult, polls the status byte
 * until the peer sets Ok or Response. A reader consumes the chunk and sets Ok, and a Response
 * status raises ResponseReceived so the caller can read the reply.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace PrineVia.Client
{
    /// <summary>
    /// Value of header byte 1: Ready marks an unread chunk, Ok is set once the reader has consumed
    /// it, and Response makes a waiting writer raise ResponseReceived.
    /// </summary>
    public enum MsgStatus : int
    {
        Ok = 0,
        Ready = 1,
        Fail = 2,
        Response = 4
    }

    public enum MsgTransmission : int
    {
        Chunk = 0,
        End = 1
    }

    public enum MsgType : int
    {
        NoWait = 0,
        WaitResult = 1
    }

    /// <summary>
    /// Коды режимов работы сервиса
    /// </summary>
    public enum caMode : int
    {
        mode_encrypt = 12,
        mode_sign = 14,
        mode_verify = 15,
        mode_setcert = 21,
        mode_getcertinfo = 22,
        mode_translatecrl = 23,
        mode_testconn = 24,
        mode_iskeyvalid = 25,
        mode_encryptmulty = 26,
        mode_sign2 = 27,
        mode_cosign = 28,
        mode_getsigninfo = 29,
        mode_showsign = 30,
        mode_streamencode = 31,
        mode_streammultyenc = 32,
        mode_streamdecode = 33,
        mode_getcertinfo2 = 34,
        mode_getcert = 35,
        mode_setcurstore = 36,
        mode_enumstore = 37,
        mode_enumcert = 38,
        mode_showcert = 39,
        mode_translatecrl2 = 40,
        mode_getreciplist = 41,
        mode_initcrysvc = 42,
        mode_stopcrysvc = 43,
        mode_getsigntype = 44,
        mode_setcert2 = 45,
        mode_setcertpk = 46,
        mode_CreateHash = 50,
        mode_SignRaw = 51,
        mode_VerifyRaw = 52,
        mode_streamsign = 53,
        mode_streamverify = 54,
        mode_streamsigninfo = 55,
        mode_signhash = 56,
        mode_getsigninfo2 = 57,
        mode_SignHashRaw = 58,
        mode_streamshowsign = 59,
        mode_import = 60,
        mode_releaseClient = 61,
        mode_streamhash = 63,
        mode_streamcosign = 64,
        mode_parsecert = 65,
        mode_parsecrl = 66
    }

    public class SMemMessage
    {
        /// <summary>
        /// Максимальный размер порции данных
        /// </summary>
        public const int MaxBufferSize = 1024 * 1024; //1Мб

        public delegate void ResponseReceivedEvent(SMemMessage message);

        public MsgType type;
        public MsgStatus status;
        public int side;
        public MsgTransmission mode;
        public byte[] data;

        MemoryMappedViewStream stream;
        Mutex mutex;
        public ResponseReceivedEvent ResponseReceived;

        public SMemMessage(MemoryMappedViewStream viewStream, Mutex workingMutex)
        {
            stream = viewStream;
            side = 1;
            mutex = workingMutex;
        }

        /// <summary>
        /// Reads the status byte and seeks back to offset 0, so the next Read starts at the header;
        /// callers take the mutex around this call.
        /// </summary>
        public static MsgStatus GetStatus(MemoryMappedViewStream stream)
        {
            stream.Seek(1, SeekOrigin.Begin);
            var status = (MsgStatus)stream.ReadByte();
            stream.Seek(0, SeekOrigin.Begin);

            return status;
        }

        public static void SetStatus(MemoryMappedViewStream stream, MsgStatus status)
        {
            stream.Seek(1, SeekOrigin.Begin);
            stream.WriteByte((byte)status);
            stream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Assumes the stream sits at offset 0, where GetStatus and SetStatus leave it; the data
        /// array is sized from the length field, so a length of 0 yields an empty array.
        /// </summary>
        public void Read()
        {
            mutex.WaitOne();
            byte[] lengthBytes = new byte[4];
            type = (MsgType)stream.ReadByte();
            status = (MsgStatus)stream.ReadByte();
            stream.ReadByte();
            mode = (MsgTransmission)stream.ReadByte();
            stream.Read(lengthBytes, 0, 4);
            Int32 dataLength = BitConverter.ToInt32(lengthBytes, 0);
            data = new byte[dataLength];
            stream.Read(data, 0, dataLength);

            // Marking the chunk Ok releases a writer that is polling in Write and lets the peer
            // put the next chunk into the view.
            status = MsgStatus.Ok;

            SetStatus(stream, status);
            mutex.ReleaseMutex();
        }

        public void Write()
        {
            // Checked before taking the mutex, so a chunk over 1,048,576 bytes throws without
            // touching the view.
            if (data.Length > MaxBufferSize)
            {
                throw new Exception("Размер передаваемых данных больше максимального значения " + MaxBufferSize);
            }

            mutex.WaitOne();

            stream.Seek(0, SeekOrigin.Begin);

            stream.WriteByte((byte)type);
            stream.WriteByte((byte)status);
            stream.WriteByte((byte)side);
            stream.WriteByte((byte)mode);
            stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            stream.Write(data, 0, data.Length);
            // The mutex must be released here, or the peer could never read the chunk and change
            // its status.
            mutex.ReleaseMutex();

            //WaitResult = 1, NoWait = 0 
            MsgStatus recStatus = MsgStatus.Fail;
            if (type == MsgType.WaitResult)
            {
                bool answered = false;
                // Busy-waits, taking the mutex only for each status check, until the peer sets Ok
                // or Response.
                while (!answered)
                {
                    mutex.WaitOne();

                    recStatus = GetStatus(stream);
                    if (recStatus == MsgStatus.Ok || recStatus == MsgStatus.Response)
                    {
                        answered = true;
                    }

                    mutex.ReleaseMutex();
                }

                // Ok alone means the chunk was taken; only Response hands control to
                // ResponseReceived, which in SMemRequest reads the reply.
                if (recStatus == MsgStatus.Response)
                {
                    ResponseReceived?.Invoke(this);
                }
            }
        }

    }
}
