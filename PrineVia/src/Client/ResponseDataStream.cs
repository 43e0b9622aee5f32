/*
 * Read-only stream over a response of known length whose first bytes were already read into
 * memory. Read returns those preloaded bytes first and then reads from the source stream, and
 * Position counts the bytes handed out. Seeking, writing, flushing and setting Position throw.
 * Disposing this stream also disposes the source stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace PrineVia.Client
{
    internal class ResponseDataStream : Stream
    {
        private ResponseDataStream()
            : base()
        { }

        public ResponseDataStream(Stream responseStream, long length, byte[] preloadedData)
        {
            this.sourceStream = responseStream;
            this.dataLength = length;
            this.preloadedData = preloadedData;
        }

        Stream sourceStream;

        /// <summary>
        /// Returned as Length; Read does not use it to stop.
        /// </summary>
        long dataLength;
        public override bool CanRead
        {
            get { return sourceStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return sourceStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return sourceStream.CanWrite; }
        }

        public override long Length
        {
            get { return dataLength; }
        }

        long position = 0;
        public override long Position
        {
            get
            {
                return position;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override void Flush()
        {
            throw new NotImplementedException();
        }

        byte[] preloadedData;
        public override int Read(byte[] buffer, int offset, int count)
        {
            var preBytes = new List<byte>();
            // Preloaded bytes are returned while position is inside them, e.g. with 10 preloaded
            // bytes, position 8 and count 5, the last 2 are taken and 3 more are requested from
            // the source.
            if (preloadedData.Length > 0 && position < preloadedData.Length)
            {
                preBytes = preloadedData.Skip(Convert.ToInt32(position)).Take(Convert.ToInt32((count > (preloadedData.Length - position)) ? (preloadedData.Length - position) : count)).ToList();
            }

            var readBytes = new byte[count - preBytes.Count];


            // realRead is the preloaded count plus what the source actually returned, and only
            // that sum moves position forward.
            int realRead = preBytes.Count + sourceStream.Read(readBytes, 0, readBytes.Length);
            preBytes.AddRange(readBytes);

            if (realRead > 0)
                position += realRead;

            // Copies the preloaded bytes and then the read buffer into the caller's buffer,
            // starting at offset.
            preBytes.CopyTo(0, buffer, offset, preBytes.Count);
            return realRead;
        }

        /// <summary>
        /// Closes the source stream too, releasing the response it reads from.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                sourceStream.Dispose();
            base.Dispose(disposing);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }
    }

}
