using System;
using System.Buffers.Binary;
using System.IO.Hashing;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FrimwareTools.Server
{
    /// <summary>
    /// Client of the firmware server. Over TCP each message is one TypeComand byte, the payload
    /// length (two bytes, little-endian) and the payload; numbers are little-endian:
    /// - REQUEST_FW_RELEASE / REQUEST_FW_BETA with the sensor's version text ("LSWL-03.07") gets
    ///   RESPONSE_FW_RELEASE / RESPONSE_FW_BETA: length (int32), CRC-32 (uint32), time_t (uint32)
    ///   and the offered version text;
    /// - REQUEST_STEP_FW_RELEASE / REQUEST_STEP_FW_BETA with an offset (int32) and the version text
    ///   to download gets RESPONSE_STEP_FW_RELEASE / RESPONSE_STEP_FW_BETA: the image length (int32)
    ///   and the bytes from that offset on, one piece at a time;
    /// - any request may get RESPONSE_ERROR with one byte, the TypeServerError value.
    /// The CRC is the plain CRC-32 (IEEE 802.3, as zlib computes it) of the whole image.
    /// The server is "host:port" from the environment variable DRAMETO_FIRMWARE_SERVER, by default
    /// this machine. The tasks never fault: every failure comes back as an error result.
    /// </summary>
    public class LoaderFw
    {
        private const string ServerSetting = "DRAMETO_FIRMWARE_SERVER";

        private readonly string _server = Environment.GetEnvironmentVariable(ServerSetting) ?? "localhost:5077";

        public Task<ResultCheckAllFw> CheckFw(string curVersion, CancellationToken token)
        {
            return Task.Run(async () =>
            {
                try
                {
                    using (TcpClient client = await Connect(token))
                    {
                        NetworkStream stream = client.GetStream();
                        ResultCheckFw releaseFw = await RequestFw(stream, TypeComand.REQUEST_FW_RELEASE, TypeComand.RESPONSE_FW_RELEASE, curVersion, token);
                        ResultCheckFw betaFw = await RequestFw(stream, TypeComand.REQUEST_FW_BETA, TypeComand.RESPONSE_FW_BETA, curVersion, token);
                        return new ResultCheckAllFw(releaseFw, betaFw);
                    }
                }
                catch (Exception ex)
                {
                    return new ResultCheckAllFw(new ResultCheckFw(ex.Message, TypeServerError.EXCEPTION, true),
                        new ResultCheckFw(ex.Message, TypeServerError.EXCEPTION, true));
                }
            });
        }

        /// <summary>
        /// type is REQUEST_FW_RELEASE or REQUEST_FW_BETA, the channel fw was offered on.
        /// </summary>
        public Task<ResultLoadFw> LoadFw(TypeComand type, ResultCheckFw fw, CancellationToken token)
        {
            return Task.Run(async () =>
            {
                try
                {
                    TypeComand request = type == TypeComand.REQUEST_FW_BETA ? TypeComand.REQUEST_STEP_FW_BETA : TypeComand.REQUEST_STEP_FW_RELEASE;
                    TypeComand response = type == TypeComand.REQUEST_FW_BETA ? TypeComand.RESPONSE_STEP_FW_BETA : TypeComand.RESPONSE_STEP_FW_RELEASE;
                    byte[] version = Encoding.ASCII.GetBytes(fw.VersionFw);
                    byte[] arrayFw = new byte[fw.LenghtFw];
                    using (TcpClient client = await Connect(token))
                    {
                        NetworkStream stream = client.GetStream();
                        int offset = 0;
                        while (offset < arrayFw.Length)
                        {
                            byte[] step = new byte[4 + version.Length];
                            BinaryPrimitives.WriteInt32LittleEndian(step, offset);
                            version.CopyTo(step, 4);
                            await Send(stream, request, step, token);
                            (TypeComand answer, byte[] data) = await Receive(stream, token);
                            if (answer != response)
                            {
                                TypeServerError error = GetServerError(answer, data);
                                return new ResultLoadFw(error.ToString(), error, false);
                            }
                            int length = BinaryPrimitives.ReadInt32LittleEndian(data);
                            if (length != arrayFw.Length || data.Length == 4)
                                return new ResultLoadFw($"Image of {length} bytes, {fw.LenghtFw} announced", TypeServerError.INVALID_SIZE, false);
                            Array.Copy(data, 4, arrayFw, offset, data.Length - 4);
                            offset += data.Length - 4;
                        }
                    }
                    uint crc = Crc32.HashToUInt32(arrayFw);
                    if (crc != fw.CrcFw)
                        return new ResultLoadFw($"Image CRC {crc:X8}, {fw.CrcFw:X8} announced", TypeServerError.INVALID_CRC, false);
                    return new ResultLoadFw(type, arrayFw, crc);
                }
                catch (Exception ex)
                {
                    return new ResultLoadFw(ex.Message, TypeServerError.EXCEPTION, true);
                }
            });
        }

        private async Task<TcpClient> Connect(CancellationToken token)
        {
            int i = _server.LastIndexOf(':');
            TcpClient client = new TcpClient();
            try
            {
                await client.ConnectAsync(_server.Substring(0, i), int.Parse(_server.Substring(i + 1)), token);
                return client;
            }
            catch
            {
                client.Dispose();
                throw;
            }
        }

        private static async Task<ResultCheckFw> RequestFw(NetworkStream stream, TypeComand request, TypeComand response, string curVersion, CancellationToken token)
        {
            await Send(stream, request, Encoding.ASCII.GetBytes(curVersion), token);
            (TypeComand answer, byte[] data) = await Receive(stream, token);
            if (answer != response)
            {
                TypeServerError error = GetServerError(answer, data);
                return new ResultCheckFw(error.ToString(), error, false);
            }
            return new ResultCheckFw(request, Encoding.ASCII.GetString(data, 12, data.Length - 12),
                BinaryPrimitives.ReadInt32LittleEndian(data), BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(4)),
                BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(8)));
        }

        /// <summary>
        /// An error byte outside the received errors, or an answer of another type, is kept as the
        /// matching RESPONSE_UNKNOWN_* error.
        /// </summary>
        private static TypeServerError GetServerError(TypeComand answer, byte[] data)
        {
            if (answer != TypeComand.RESPONSE_ERROR)
                return TypeServerError.RESPONSE_UNKNOWN_TYPE;
            if (data.Length == 1 && data[0] >= (byte)TypeServerError.RESPONSE_UNKNOWN_TYPE && data[0] <= (byte)TypeServerError.RESPONSE_DEVICE_NO_SUPPORT)
                return (TypeServerError)data[0];
            return TypeServerError.RESPONSE_UNKNOWN_ERROR;
        }

        private static async Task Send(NetworkStream stream, TypeComand type, byte[] data, CancellationToken token)
        {
            byte[] frame = new byte[3 + data.Length];
            frame[0] = (byte)type;
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(1), (ushort)data.Length);
            data.CopyTo(frame, 3);
            await stream.WriteAsync(frame, token);
        }

        private static async Task<(TypeComand, byte[])> Receive(NetworkStream stream, CancellationToken token)
        {
            byte[] header = new byte[3];
            await stream.ReadExactlyAsync(header, token);
            byte[] data = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(1))];
            await stream.ReadExactlyAsync(data, token);
            return ((TypeComand)header[0], data);
        }
    }
}
