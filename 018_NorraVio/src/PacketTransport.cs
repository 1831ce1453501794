using System;
using System.Linq;
using System.IO;
using System.Net.Sockets;

namespace NorraVio
{
    /// <summary>
    /// Packet headers is of the next format:
    /// 
    ///     sizeType        fieldName   fieldDescription
    ///     ------------------------------------------
    ///     UInt32          size        size of the buffer including this header
    ///     UInt8           verMajor    protocol version major
    ///     UInt8           verMinor    protocol version minor
    ///     ---------------------------
    ///     headerSize      = 6 bytes
    ///
    /// </summary>


    /// <summary>
    /// Transport layer protocol is dedicated for handling sending and receiving data using
    /// simple encrypting algorithm and TCP\IP sockets
    /// This layer only encrypts\decrypts data recieved and presented
    /// </summary>
    internal class PacketTransport
    {

        /// <summary>
        /// provides encrypting abilities to the lower packet data level
        /// </summary>
        private PacketEncryptorProcessor m_packEncProcessor = new PacketEncryptorProcessor();

        /// <summary>
        /// Provides errors code coming from the stream transport lower level
        /// This property is affected on the latest operation only
        /// it is up-to-you to discover the error code after each packet send/receive
        /// operation
        /// </summary>
        public int ErrorCode { get; set; }   
        /// <summary>
        /// Must be set before the first send, because EncryptPacket uses it unconditionally. The
        /// resulting exception is reported as PS_SendReceiveError.
        /// </summary>
        public IPacketEncryptor PacketEncryptor
        {
            set  { 
                m_packEncProcessor.PacketEncryptor = value; }
        }
        public int PortNumber { set { m_port_num = value; } }
        public string HostName { set { m_host_name = value; } }
        /// <summary>
        /// Milliseconds, applied to every network read; the default is 1000.
        /// </summary>
        public int TimeOut { set { m_timeout = value; } }
        
        /// <summary>
        /// Contains server\port data which provides transportation perspectives
        /// </summary>
        private int m_port_num=0;
        private string m_host_name="";
        private int m_timeout = 1000;

        /// <summary>
        /// Defines client for streaming purposes
        /// </summary>
        private TcpClient m_client;
        /// <summary>
        /// Incremented before each request, so the first request carries 1. Wraps to 0 after
        /// UInt32.MaxValue.
        /// </summary>
        private uint m_call_sequence;

        /// <summary>
        /// Constructs general preconditions
        /// such as socket and stream client creation
        /// </summary>
        public PacketTransport()
        {
            m_client = new TcpClient();
        }

        ~PacketTransport()
        {
            if (m_client.Connected)
            {
                m_client.Close();
            }
        }

        /// <summary>
        /// Sends and recieves stream packet
        /// Generated common error codes can be access through ErrorCode property
        /// </summary>
        /// <param name="i_source_packet">Packet source data</param>
        /// <param name="o_res_packet">Packet recieved data</param>
        /// <returns>true success</returns>
        public bool SendAndRecievePacket(ref MPacket i_source_packet, ref MPacket o_res_packet)
        {
            // Reset so that ErrorCode reflects only this call.
            ErrorCode = 0;
            
            // increment call sequence number
            m_call_sequence++;

            // send packet
            if (!SendPacket(ref i_source_packet, m_call_sequence))
            {
                // error code already set
                return false;
            }

            // recieve packet
            if (!RecievePacket(ref o_res_packet, m_call_sequence))
            {
                // error code already set
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the packet data over stream
        /// Consideres encryption\decryption process and common version constants
        /// </summary>
        /// <param name="i_src">Packet object to be sent</param>
        /// <returns>true - success</returns>
        public bool SendPacket(ref MPacket i_src, UInt32 i_call_seq)
        {
            UInt32 block_size = 0;

            try
            {
                MPacket enc_pack = new MPacket();

                // encrypt 
                m_packEncProcessor.EncryptPacket(ref enc_pack, i_src, i_call_seq);

                //determine packet block version
                // get the header from stream
                enc_pack.Seek(0, SeekOrigin.Begin);

                BinaryReader rdr = new BinaryReader(enc_pack);
                // The first header field is the full packet length, header included. Exactly that
                // many bytes are sent, even though the buffer behind GetBuffer can be longer.
                block_size = rdr.ReadUInt32();
                rdr.Close();

                return _SendStream(ref enc_pack, block_size);
            }
            catch
            {
                // Any failure in encrypting, connecting or writing is collapsed into this one
                // code.
                ErrorCode = (int)ProxyManager.PS_ERROR.PS_SendReceiveError;
                return false;
            }
        }

        /// <summary>
        /// Sends streamed data
        /// </summary>
        /// <param name="i_src">Source stream buffer to be sent</param>
        /// <param name="i_block_size">Block size to be sent</param>
        /// <returns>true - success</returns>
        private bool _SendStream(ref MPacket i_src, UInt32 i_block_size)
        {
            // Connects on first use, and again after a failed read has replaced the client.
            if (!m_client.Connected)
            {
                // start connection
                m_client.Connect(m_host_name,m_port_num);
            }

            // write data
            m_client.GetStream().Write(i_src.GetBuffer(), 0,(int) i_block_size);

            // finished
            return true;
        }


        /// <summary>
        /// Recieves the packet data over stream
        /// Consideres encryption\decryption process and common version constants
        /// </summary>
        /// <param name="o_src">Packet object to recieve data to</param>
        /// <returns>true - success</returns>
        public bool RecievePacket(ref MPacket o_src, UInt32 i_call_seq)
        {       
            
            // check if connection is valid
            try
            {
                if (!m_client.Connected)
                {
                    // start connection
                    m_client.Connect(m_host_name, m_port_num);
                }
            }
            catch
            {
                ErrorCode =(int) ProxyManager.PS_ERROR.PS_SendReceiveError;
                return false;
            }

            // error indicators
            bool recieved_correct = false;

            /*
             * 
             * 
             * 
             * DO-Loop is not very correct for waiting to transfer call data,
             * this may hang if given bad call seque
             */

            // loop until the packet with the expected call sequence arrives
            while (!recieved_correct)
            {
                // get network stream
                NetworkStream ns = m_client.GetStream();

                // set time out before exceptions
                ns.ReadTimeout = m_timeout;

                // create stream buffer to be recieved
                MPacket recv_stream = new MPacket();

                // open stream input
                const int size = 1024;
                byte[] local_buffer = new byte[size];
                int total_bytes = 0;
                int bytes_count = -1;

                bool wait_more = true;

                // read packet by packet
                while (wait_more)
                {
                    try
                    {
                        // With ReadTimeout set, a read waiting longer than m_timeout throws and is
                        // handled like a broken connection.
                        bytes_count = ns.Read(local_buffer, 0, local_buffer.Length);
                        if (bytes_count == -1)
                        {
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        // A closed TcpClient cannot be reconnected, so a fresh one is created and
                        // the next call connects again.
                        m_client.Close();
                        m_client = new TcpClient();
                        ErrorCode = (int)ProxyManager.PS_ERROR.PS_SendReceiveError;
                        return false;
                    }

                    // Read returns 0 when the peer has closed the connection.
                    if (bytes_count == 0)
                    {
                        m_client.Close();
                        m_client = new TcpClient();
                        ErrorCode = (int)ProxyManager.PS_ERROR.PS_SendReceiveError;
                        return false;
                    }

                    // increment
                    total_bytes += bytes_count;

                    recv_stream.Write(local_buffer, 0, bytes_count);
                    
                    // define packet descriptor to obtain total packets size
                    BinaryReader rdr = new BinaryReader(recv_stream);
                    // Peeks at the size field at offset 0. Reading continues until the bytes
                    // received reach the size the packet declares.
                    recv_stream.Seek(0, SeekOrigin.Begin);

                    if (rdr.ReadUInt32() > total_bytes)
                    {
                        wait_more = true;
                    }
                    else
                    {
                        wait_more = false;
                    }
                    // Moves back to the end so the next chunk is appended instead of overwriting.
                    recv_stream.Seek(0, SeekOrigin.End); 
                }

                // received packet to be decrypted
                // send call id to out
                UInt32 rcv_call_seq = 0;

                // decrypt
                if (!m_packEncProcessor.DecryptPacket(ref o_src, recv_stream, ref rcv_call_seq))
                {
                    // Reached only when DecryptPacket returns false. A failed signature check
                    // raises an exception instead, which is not caught here.
                    ErrorCode = (int) ProxyManager.PS_ERROR.PS_DecryptError;
                    return false;
                }

                // A reply carrying a different call sequence does not end the outer loop; another
                // full packet is read.
                if (rcv_call_seq == i_call_seq)
                {
                    recieved_correct = true;
                }
            }

            return true;
        }

        #region IDisposable Members

        private bool _disposed;

        protected virtual void Dispose(bool disposing) 
        {
           // Makes every Dispose call after the first do nothing.
           if (!_disposed)
            {
                if (disposing)
                {
                    m_client.Close();
                }

                _disposed = true;
            }

        }

        public void Dispose()
        {
            Dispose(true);
            // The client has already been closed, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
