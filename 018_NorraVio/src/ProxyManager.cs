using System;
using System.Linq;
using System.IO;

namespace NorraVio
{
    /// <summary>
    /// General class providing connection interface to underlying 
    /// layers. I.e the class using protocol layer for data interchange
    /// </summary>
    class ProxyManager : IDisposable
    {
        #region IDISPOSABLE_PART

        public void Dispose()
        {
            if (m_transport_packet != null)
            {
                // Disposing the transport closes its TcpClient.
                m_transport_packet.Dispose();
            }

             GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Using transport layer for purposes of manager 
        /// </summary>
        private PacketTransport m_transport_packet;

        /// <summary>
        /// Constructs manager objects
        /// </summary>
        public ProxyManager()
        {
            // host initialization
            m_transport_packet = new PacketTransport();
        }

        /// <summary>
        /// Provides client for server transportation requirements
        /// </summary>
        public LicMgrServerData LicServerData
        {
            get  { return m_data; }
            // Host and port are passed straight to the transport, which reads them when it next
            // connects. This must be set before the first InvokeMethod; the defaults are an empty
            // host and port 0.
            set
            {
                m_data = value;
                m_transport_packet.HostName     = m_data.IPAddress;
                m_transport_packet.PortNumber   = (int)(m_data.IPPort);
            }
        }
        public int TimeOut
        {
            set { m_transport_packet.TimeOut = value; }
        }

        /// <summary>
        /// Provides proxy manager abitilties to controll the encryption
        /// </summary>
        public IPacketEncryptor PacketEncryptor
        {
            set { m_transport_packet.PacketEncryptor = value; }
        }
        private LicMgrServerData m_data;

        /// <summary>
        /// Invokes the method specified by passing the selected packet
        /// as input parameter and recieving data for further processing
        /// </summary>
        /// <param name="i_method_id">Method number to be passed</param>
        /// <param name="i_source_packet">Input packet</param>
        /// <param name="i_res_packet">Return packet</param>
        /// <returns></returns>
        public int InvokeMethod( byte i_method_id , ref MPacket i_source_packet , ref MPacket i_res_packet )
        {
            int err_code = -1;

            try
            {
                err_code = _InvokeMethodInternal( i_method_id , ref i_source_packet , ref i_res_packet );
            }
            catch( Exception )
            {
                // Any exception, including a failed signature check during decryption, becomes
                // this value, which lies outside the 0x8001xxxx block used by PS_ERROR.
                err_code = unchecked((int)0x80020002);
            }

            return err_code;
        }

        private int _InvokeMethodInternal( byte i_method_id , ref MPacket i_source_packet , ref MPacket o_res_packet )
        {
            // fill general header
            MPacket header = new MPacket();
            byte proxy_ver = PROXY_VERSION;
            // The request layout is [proxy version][method id][payload]. PacketEncryptorProcessor
            // reads the method id at byte 1 to recognise service packets.
            header.WriteByte( proxy_ver ); // proxy version descriptor
            header.WriteByte(i_method_id);   // method to be invoked


            // join header with the stamp content
            if (i_source_packet.Length != 0)
            {
                header.Write(i_source_packet.GetBuffer(), 0,(int)i_source_packet.Length);
            }

            

            // packet receiving the answer from proxy handler
            MPacket rcv_packet = new MPacket();

            // transport check
            if (!m_transport_packet.SendAndRecievePacket(ref header, ref rcv_packet))
            {
                return m_transport_packet.ErrorCode;
            }
      
            // assume packet is slightly encrypted
            rcv_packet.Seek(0, SeekOrigin.Begin);
            // The reply layout is [proxy version][Int32 error code][payload]. A version byte other
            // than PROXY_VERSION is rejected.
            BinaryReader rdr = new BinaryReader(rcv_packet);

            // check if the packet version satisfies the client proxy version
            if (rdr.ReadByte() != proxy_ver)
            {
                return (int)(PS_ERROR.PS_WrongProxyVersion);
            }
            int err_code = rdr.ReadInt32();
            // check for error message

            if ((err_code & unchecked((int)0xFFFF0000)) != PS_ERRORS && o_res_packet != null)
            {
                // The payload is copied only when the code's high 16 bits differ from PS_ERRORS.
                // For example, 0x80010008 masks to 0x80010000 and copies nothing, while 0 copies
                // the payload.
                o_res_packet.Write(rcv_packet.GetBuffer(), (int)(rcv_packet.Position),
                    (int)(rcv_packet.Length-rcv_packet.Position));
                // Rewound so the caller reads the payload from its start.
                o_res_packet.Seek(0, SeekOrigin.Begin);
            }

            rdr.Close();
            return err_code;
        }

        private static readonly byte PROXY_VERSION = 3;

        public enum PS_ERROR
        {
            PS_OK = 0,
            PS_SendReceiveError         = unchecked((int)0x80010001) ,
            PS_ProxyError               = unchecked((int)0x80010002),
            PS_InvokeMethodFailed       = unchecked((int)0x80010004),
            PS_IllegalMethodNumber      = unchecked((int)0x80010005),
            PS_WrongStubVersion         = unchecked((int)0x80010006),
            PS_WrongProxyVersion        = unchecked((int)0x80010007),
            PS_DecryptError             = unchecked((int)0x80010008)
        };

    /// <summary>
    /// High 16 bits shared by every non-zero PS_ERROR code, used as the mask for error detection.
    /// </summary>
    public static readonly int PS_ERRORS = unchecked((int)0x80010000);
    }

    /// <summary>
    /// Define binary packet type, which is utilized for any data transfer
    /// transactions
    /// uses BinaryReader and BinaryWriter classes as an interfaces for reading
    /// and writing data to proper packet
    /// 
    /// </summary>
    class MPacket : MemoryStream
    {
        // USE BinaryReader for reading
        // USE BinaryWriter for writing
        // the type has been defined cuz of some overloades method access should take place

        public MPacket()
            : base()
        { }

        /// <summary>
        /// A stream built over an existing array has a fixed size and does not expose that array
        /// through GetBuffer.
        /// </summary>
        public MPacket(byte[] buffer)
            : base(buffer)
        { }

        public MPacket(byte[] buffer, int index, int count)
            : base(buffer,index,count)
        { }

    }

}
