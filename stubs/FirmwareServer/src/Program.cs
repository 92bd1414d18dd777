// Stands in for the firmware update server that LoaderFw (FrimwareTools) asks for new sensor firmware and
// downloads it from. Usage: FirmwareServer [folder] [port]; the folder holds firmware.txt and the
// images (default: the images folder beside the program), the port defaults to 5077 and 0 picks a
// free one. It listens on this machine only and prints "Listening on 127.0.0.1:port" when ready.
// The protocol is the one LoaderFw describes: a TypeComand byte, a two-byte payload length, the payload.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace FirmwareServer
{
    static class Program
    {
        // Request and answer codes: the values of FrimwareTools' TypeComand.
        const byte RequestFwRelease = 0, RequestFwBeta = 1, RequestStepFwRelease = 4, RequestStepFwBeta = 5, ResponseError = 8;
        // Error codes: the values of FrimwareTools' TypeServerError.
        const byte ErrorUnknownType = 3, ErrorUnknown = 4, ErrorNoNewVersion = 5, ErrorVersionOutOfDate = 6, ErrorDeviceNoSupport = 7;
        const int PieceSize = 256;

        static async Task Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "images");
            int port = args.Length > 1 ? int.Parse(args[1]) : 5077;
            Dictionary<string, FirmwareImage> images = FirmwareImage.ReadFolder(folder);
            foreach (FirmwareImage image in images.Values)
                Console.WriteLine($"{image.Channel} {image.Version}: {image.Length} bytes, CRC {image.Crc:X8}, time {image.Time}");
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"Listening on {listener.LocalEndpoint}");
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Serve(client, images);
            }
        }

        static async Task Serve(TcpClient client, Dictionary<string, FirmwareImage> images)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] header = new byte[3];
                    while (await stream.ReadAtLeastAsync(header, header.Length, false) == header.Length)
                    {
                        byte[] data = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(1))];
                        await stream.ReadExactlyAsync(data);
                        (byte type, byte[] answer) = Answer(header[0], data, images);
                        byte[] frame = new byte[3 + answer.Length];
                        frame[0] = type;
                        BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(1), (ushort)answer.Length);
                        answer.CopyTo(frame, 3);
                        await stream.WriteAsync(frame);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is SocketException)
                {
                    Console.WriteLine("Connection dropped: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// A check offers the channel's image if it is newer than the sensor's version; a step
        /// sends the piece at the asked offset of the image whose version it names, which must
        /// still be the one on offer. A step answer carries the real file's length.
        /// </summary>
        static (byte, byte[]) Answer(byte type, byte[] data, Dictionary<string, FirmwareImage> images)
        {
            bool step = type == RequestStepFwRelease || type == RequestStepFwBeta;
            if (!step && type != RequestFwRelease && type != RequestFwBeta)
                return Error(ErrorUnknownType, $"unknown request {type}");
            int start = step ? 4 : 0;
            string version = data.Length >= start ? Encoding.ASCII.GetString(data, start, data.Length - start) : "";
            if (!FirmwareImage.TryParseVersion(version, out string prefix, out int number))
                return Error(ErrorUnknown, $"bad version '{version}'");
            if (!images.Values.Any(i => i.Prefix == prefix))
                return Error(ErrorDeviceNoSupport, $"{version}: device not supported");
            string channel = type == RequestFwBeta || type == RequestStepFwBeta ? "beta" : "release";
            images.TryGetValue(channel + " " + prefix, out FirmwareImage image);
            if (!step)
            {
                if (image == null || image.Number <= number)
                    return Error(ErrorNoNewVersion, $"{version}: no new {channel} version");
                Console.WriteLine($"{version}: {channel} {image.Version} offered");
                byte[] offer = new byte[12 + image.Version.Length];
                BinaryPrimitives.WriteInt32LittleEndian(offer, image.Length);
                BinaryPrimitives.WriteUInt32LittleEndian(offer.AsSpan(4), image.Crc);
                BinaryPrimitives.WriteUInt32LittleEndian(offer.AsSpan(8), image.Time);
                Encoding.ASCII.GetBytes(image.Version).CopyTo(offer, 12);
                return ((byte)(type + 2), offer);
            }
            if (image == null || image.Number != number)
                return Error(ErrorVersionOutOfDate, $"{version}: {channel} version out of date");
            byte[] file = File.ReadAllBytes(image.Path);
            int offset = BinaryPrimitives.ReadInt32LittleEndian(data);
            if (offset == 0)
                Console.WriteLine($"{channel} {image.Version}: sending {file.Length} bytes");
            byte[] piece = file.Skip(offset).Take(PieceSize).ToArray();
            byte[] answer = new byte[4 + piece.Length];
            BinaryPrimitives.WriteInt32LittleEndian(answer, file.Length);
            piece.CopyTo(answer, 4);
            return ((byte)(type + 2), answer);
        }

        static (byte, byte[]) Error(byte error, string text)
        {
            Console.WriteLine(text);
            return (ResponseError, new[] { error });
        }
    }
}
