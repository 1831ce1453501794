using System;
using System.Linq;
using System.IO;

namespace NorraVio
{
    /// <summary>
    /// 
    /// Provides encryption mechanism for binary stream
    /// Use it for input\output streams of any binary packets
    /// 
    /// Mechanism includes two phase procedure of encryption:
    /// 1st phase: determines encryption through public key. Generates seed for
    /// pseudo-number generator
    /// 2nd phase: takes generated srand from seconds phase and encrypts using standatd 
    /// algorithm of PDES
    /// </summary>
    class PacketEncryptorProcessor
    {

        /// <summary>
        /// Seeds the byte generator with the millisecond part of the construction time, so the
        /// start value lies in 0..999.
        /// </summary>
        private UInt32 mg_RandSeed = (UInt32)DateTime.Now.Millisecond;
        private readonly byte PROTOCOL_VERSION_MAJOR = 2;
        private readonly byte PROTOCOL_VERSION_MINOR = 1;

        /// <summary>
        /// Represents estabilished uprotocol version between client and server
        /// Every packet send recieved should contain verion, otherwise server 
        /// corresponds us differently and disassociation made
        /// </summary>


        /// <summary>
        /// Provides ability dynamically change encryptor
        /// </summary>
        private IPacketEncryptor m_packetEncryptor=null;
        public IPacketEncryptor PacketEncryptor 
        { 
            set  { m_packetEncryptor = value;}
        }

        /// <summary>
        /// Builds [6-byte header][UInt32 PDES seed][encrypted block]. The block is [key id, only
        /// when keys are hashed][UInt32 call sequence][i_packet bytes]. For example, with hashing
        /// skipped and 20 data bytes, the block is 4+20 = 24 and the total is 6+4+24 = 34, which
        /// goes into the size field. Requires PacketEncryptor to be set and o_packet to be empty on
        /// entry.
        /// </summary>
        public bool EncryptPacket(ref MPacket o_packet, MPacket i_packet, UInt32 i_call_seq)
        {
            bool skipKeysHashing = false;
            // Service packets and servers of version 5 or lower get no key id and are labelled
            // version 1.1. Everything else is labelled
            // PROTOCOL_VERSION_MAJOR.PROTOCOL_VERSION_MINOR.
            skipKeysHashing = _IsServicePacket(i_packet) || (m_packetEncryptor.ServerVersion <= 5);

            // allocate pack encryption buffer
            MPacket enc_buffer = new MPacket();
            BinaryWriter e_wrt = new BinaryWriter(enc_buffer);

            // emplace public key id
            byte[] key_id = new byte[LicSrvDefines.KeyIdBinSize];
            if (!skipKeysHashing)
            {
                e_wrt.Write(key_id, 0, (int)LicSrvDefines.KeyIdBinSize);  
            }

            // write call sequence
            e_wrt.Write(i_call_seq);

            // write data itself
            enc_buffer.Write(i_packet.GetBuffer(), 0, (int)i_packet.Length);

            // get rand seed for PDES encryption
            UInt32 rand_seed = GetNextRand();

            // encrypt packet itself
            byte[] encrypted_block = new byte[enc_buffer.Length];

            // encrypt buffer
            byte[] enc_bufCopy = new byte[enc_buffer.Length];
            int block_size = (int)enc_buffer.Length;
            // GetBuffer returns the whole internal array, which can be longer than Length, so
            // copying only Length bytes gives the encryptor an exact-size input.
            Array.Copy(enc_buffer.GetBuffer(), enc_bufCopy, enc_buffer.Length);
            encrypted_block = MatSAXReader.PDESEncryptor.EncryptBuffer(enc_bufCopy, block_size, rand_seed);

            // copy on to result
            _AddEmptyHeader(ref o_packet);
            // The 6 header bytes were reserved just before this writer appends the seed and the
            // block. The size is only known once both are written.
            BinaryWriter r_wrt = new BinaryWriter(o_packet);

            // write PDES generation seed
            r_wrt.Write(rand_seed);

            // write PDES encrypted block
            r_wrt.Write(encrypted_block, 0, block_size);

            // fill header data
            UInt32 packet_block_size = (UInt32)o_packet.Length;
            byte commonVerMaj = 1;
            byte commonVerMin = 1;
            if (!skipKeysHashing)
            {
                commonVerMaj = PROTOCOL_VERSION_MAJOR;
                commonVerMin = PROTOCOL_VERSION_MINOR;
            }
            // Must run last. It seeks back to offset 0 and overwrites the reserved header, taking
            // the size from o_packet.Length, which counts header, seed and block.
            _FillHeader(ref o_packet, packet_block_size, commonVerMaj, commonVerMin);

            // Closing the writer also closes enc_buffer, which is no longer needed after the copy.
            e_wrt.Close();
            return true;
        }

        /// <summary>
        /// Increases memory buffer for source stream by inserting 6 bytes
        /// in the stream begining, which will be filled by version descriptors and so on.
        /// duplicates every packet send\recieve
        /// </summary>
        /// <param name="o_packet">Empty source stream</param>
        private void _AddEmptyHeader(ref MPacket o_packet)
        {
            BinaryWriter wrt = new BinaryWriter(o_packet);

            UInt32 size = 0;
            byte min_ver = 0;
            byte maj_ver = 0;

            // Zero size first, then major, then minor: the same order _FillHeader uses, so the
            // overwrite lands on the reserved bytes.
            wrt.Write(size);
            wrt.Write(maj_ver);
            wrt.Write(min_ver);
        }

        /// <summary>
        /// Fills the source stream for empty buffer 6 bytes in the begining
        /// with common version data
        /// </summary>
        /// <param name="o_packet"></param>
        private void _FillHeader(ref MPacket o_packet, UInt32 block_size, byte i_ver_maj, byte i_ver_min)
        {
            BinaryWriter wrt = new BinaryWriter(o_packet);
            // Leaves the stream position at 6, just past the header.
            wrt.Seek(0, SeekOrigin.Begin);

            wrt.Write(block_size);
            wrt.Write(i_ver_maj);
            wrt.Write(i_ver_min);
        }

        /// <summary>
        /// Decrypts data if binary form
        /// </summary>
        /// <param name="o_dec_packet"></param>
        /// <param name="i_enc_packet"></param>
        /// <returns></returns>
        public bool DecryptPacket(ref MPacket o_dec_packet, MPacket i_enc_packet, ref UInt32 o_call_seq)
        {
            // Only version 1.1 or PROTOCOL_VERSION_MAJOR.PROTOCOL_VERSION_MINOR is accepted. Any
            // other pair leaves res_packet empty and returns false, as does an empty decrypted
            // result. block_size is the total packet length counted from offset 0, header
            // included.
            BinaryReader rdr = new BinaryReader(i_enc_packet);

            // read precompile version descriptors 6 bytes
            i_enc_packet.Seek(0, SeekOrigin.Begin);

            // recieve block size in UInt32
            UInt32 block_size = rdr.ReadUInt32();

            // recieve version descriptor 2 bytes
            byte ver_maj    = rdr.ReadByte();
            byte ver_min    = rdr.ReadByte();

            // allocate packet buffer 
            MPacket res_packet = new MPacket();
            BinaryReader resRdr = new BinaryReader(res_packet);

            // check for version protocol
            if (ver_maj == 1 && ver_min == 1) // current version
            {
                // decrypt for frst protocol vesrion
                UInt32 key = rdr.ReadUInt32();
                // After the 6-byte header and the 4-byte seed the position is 10, so the PDES
                // block spans offsets 10 to block_size.
                long cur_pos = i_enc_packet.Position;
                byte[] dcrytBlock = _DecryptRecievedDataVersion1(i_enc_packet.GetBuffer(), block_size, cur_pos, key);
                res_packet.Write(dcrytBlock, 0, dcrytBlock.Length);
            }
            else if (ver_maj == PROTOCOL_VERSION_MAJOR && ver_min == PROTOCOL_VERSION_MINOR) // if other version
            {
                // decrypt for second protocol vesrion
                long cur_pos = i_enc_packet.Position;
                // Version 2 data starts right after the header, at offset 6, with no seed.
                byte[] dcrytBlock = _DecryptRecievedDataVersion2(i_enc_packet.GetBuffer(), block_size, cur_pos);
                res_packet.Write(dcrytBlock, 0, dcrytBlock.Length);
            }

            // check for errcode
            if (res_packet.Length == 0)
            {
                rdr.Close();
                resRdr.Close();
                return false;
            }

            // obtain call sequence
            res_packet.Seek(0, SeekOrigin.Begin);
            // The first UInt32 of the decrypted data is the call sequence written by
            // EncryptPacket. The rest, from the current position on, is the payload.
            o_call_seq = resRdr.ReadUInt32();
            
            // write to out
            o_dec_packet.Write(res_packet.GetBuffer(), (int) res_packet.Position, 
                (int)(res_packet.Length- res_packet.Position));

            // close handle
            rdr.Close();
            resRdr.Close();
            return true;
        }

        /// <summary>
        /// Expects [key id][UInt32 signature length][signature][data], with the data running up to
        /// i_block_size measured from the packet start. The key id is handed to the encryptor
        /// before verification. A failed check throws instead of returning empty, so it leaves
        /// DecryptPacket as an exception.
        /// </summary>
        private byte[] _DecryptRecievedDataVersion2(byte[] i_enc_data, uint i_block_size, long i_start_from)
        {
            uint dataSize = 0;

            byte[] dataSource = new byte[i_block_size - i_start_from];
             
            // copy encrypted recieved data
            Array.Copy(i_enc_data, i_start_from, dataSource, 0, i_block_size - i_start_from);
            MemoryStream memStream = new MemoryStream(dataSource);
            BinaryReader rdr = new BinaryReader(memStream);

            var keyData = new NorraVio.LicenseServerInterfaceTypes.PublicKeyInfo();
            keyData.m_key_Id = new byte[LicSrvDefines.KeyIdBinSize];
            rdr.Read(keyData.m_key_Id, 0, (int)LicSrvDefines.KeyIdBinSize);
            m_packetEncryptor.PubKeyInfo = keyData;

            dataSize = rdr.ReadUInt32();
            byte[] dataSignature = new byte[dataSize];
            rdr.Read(dataSignature, 0, (int)dataSize);

            long cur_pos = memStream.Position;
            // Subtracts both the offset within this copy and i_start_from, because i_block_size
            // counts from the packet start.
            UInt32 decrDataSize = i_block_size - ((UInt32)cur_pos + (UInt32)i_start_from);
            byte[] decrData = new byte[decrDataSize];
            rdr.Read(decrData, 0, (int)decrDataSize);

            memStream.Position = cur_pos;
            rdr.ReadUInt32();

            if (m_packetEncryptor.CryptoManager.VerifySignature(decrData, decrDataSize, dataSignature))
                return decrData;

            throw new Exceptions.LicenseManagerCryptException("License manager failed durign crypt operation.");
        }

        /// <summary>
        /// Decrypts PDES equivalent portion of data which starts after ten first bytes
        /// i.e. i_enc_data+(i_start_from) should contain pointer to 10-LastSent bytes block
        /// </summary>
        /// <param name="i_enc_data"></param>
        /// <param name="i_block_size"></param>
        /// <param name="i_start_from"></param>
        /// <param name="i_key"></param>
        /// <returns></returns>
        private byte[] _DecryptRecievedDataVersion1(byte[] i_enc_data, UInt32 i_block_size, long i_start_from, UInt32 i_key)
        {
            // shift +10 to avoid first descriptors
            byte[] res;

            byte[] dataSource = new byte[i_block_size - i_start_from];
            // copy encrypted recieved data
            Array.Copy(i_enc_data, i_start_from, dataSource, 0, i_block_size - i_start_from);
            res = MatSAXReader.PDESDecryptor.DecryptBuffer(dataSource, (int)(i_block_size- i_start_from), i_key);

            return res;
        }

        /// <summary>
        /// Random byte generator
        /// </summary>
        private UInt32 NextRand8(UInt32 x)
        {
            // Linear congruential step with the C runtime rand constants, wrapping modulo 2^32.
            // The returned byte is bits 16..23 of the new state. Example: x = 0 gives 2531011 =
            // 0x00269EC3, which returns 0x26 = 38.
            x = x * 214013 + 2531011;
            x = (x >> 16) & 0x7fff;
            return (x & 0xFF);
        }

        /// <summary>
        /// random srtring of 32bit length, ectracts next ramdom
        /// for the input x sending NextRand8
        /// </summary>
        /// <returns>32bit random number</returns>
        private UInt32 GetNextRand()
        {
            // Packs four NextRand8 results into one UInt32, with the first result in the most
            // significant byte.
            return (((NextRand8(mg_RandSeed) << 8 | NextRand8(mg_RandSeed)) << 8 | NextRand8(mg_RandSeed)) << 8 | NextRand8(mg_RandSeed));
        }

        /// <summary>
        /// Checks if the current packet has been issued by the registration system and thus has to be handled
        /// in a different way. 
        /// </summary>
        /// <param name="i_packet"></param>
        /// <returns></returns>
        private bool _IsServicePacket(MPacket i_packet)
        {
            // Method ids handled as service packets. They are compared with byte 1 of the packet.
            byte[] commandIdArray = { 13, 19, 22, 29, 32, 33};
            // A separate stream over the same buffer keeps i_packet's position unchanged, and
            // closing the reader leaves i_packet open. Byte 0 holds the proxy version written by
            // ProxyManager; the method id is at byte 1.
            MPacket localPacket = new MPacket(i_packet.GetBuffer());
            BinaryReader localReader = new BinaryReader(localPacket);
            localReader.ReadByte();
            int command = localReader.ReadByte();
            localReader.Close();

            foreach (var currentId in commandIdArray)
            {
                if (currentId == command)
                    return true;
            }

            return false;
        }
    }
}
