/*
 * Checks byte by byte the frames that DeviceBaseParam and the request classes build, and the
 * replies they parse. A frame starts with a two-byte little-endian length, has 0x82 at index 6 and
 * the command at index 7. Write and check frames put an eight-byte ASCII password at 8 to 15.
 * Tagged blocks follow, each a tag byte and then its value, and a CRC_1wire over every earlier
 * byte comes last. Replies are parsed as the same tag-value blocks from a given offset and length.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TklsConsts;
using TklsConsts.ClassesSender;
using Xunit;

namespace DrameTo.Tests.Consts
{
   public class DeviceBaseParamTests
   {
      /// <summary>
      /// Computes the CRC over every byte but the last, which is where a frame keeps its CRC.
      /// </summary>
      static byte Crc(byte[] frame) => TKLSConfigConst.CRC_1wire(frame, 0, frame.Length - 1);

      static void AssertHeader(byte[] frame, byte command, string pass)
      {
         // The length counts the whole frame, CRC included.
         Assert.Equal(frame.Length, frame[0] + (frame[1] << 8));
         Assert.Equal(0x82, frame[6]);
         Assert.Equal(command, frame[7]);
         Assert.Equal(Encoding.ASCII.GetBytes(pass), frame.Skip(8).Take(8));
         Assert.Equal(Crc(frame), frame[^1]);
      }

      [Fact]
      public void OneWireCrcMatchesTheMaximRomExample()
      {
         byte[] rom = { 0x02, 0x1C, 0xB8, 0x01, 0x00, 0x00, 0x00, 0xA2 };
         // The last byte of this eight-byte ROM is the CRC of the first seven, so recomputing over
         // those seven gives it back.
         Assert.Equal(0xA2, Crc(rom));
      }

      [Fact]
      public void WriteParamFramesEveryBaseBlockInOrder()
      {
         var source = new DeviceBaseParam
         {
            NewPassArray = Encoding.ASCII.GetBytes("newpass1"),
            arrayBtId = Encoding.ASCII.GetBytes("TK12345"),
            pin = Encoding.ASCII.GetBytes("1234"),
            pinEnabled = true,
            oldAdvertising = true,
            StateAirSensor = StatusWirelessSensor.DstWork,
         };
         var tags = new List<byte> { 0x12, 0x2C, 0x2F, 0x30, 0x35 };
         byte[] frame = source.GetToWrite(true, tags, "testtest").WriteParam();

         // 16 header bytes plus 1 CRC, then tag plus value for each block: password 9, Bluetooth
         // id 8, pin 5, and two one-byte blocks of 2 each, 43 in all.
         Assert.Equal(17 + 9 + 8 + 5 + 2 + 2, frame.Length);
         AssertHeader(frame, 0xF4, "testtest");
         // The blocks start after the header and stop before the CRC.
         var blocks = frame.Skip(16).Take(frame.Length - 17).ToArray();
         // Blocks come out in tag order; 0x30 packs pinEnabled and oldAdvertising into one byte,
         // 0x03 with both true.
         byte[] expected = new byte[] { 0x12 }.Concat(Encoding.ASCII.GetBytes("newpass1"))
            .Concat(new byte[] { 0x2C }).Concat(Encoding.ASCII.GetBytes("TK12345"))
            .Concat(new byte[] { 0x2F }).Concat(Encoding.ASCII.GetBytes("1234"))
            .Concat(new byte[] { 0x30, 0x03, 0x35, (byte)StatusWirelessSensor.DstWork }).ToArray();
         Assert.Equal(expected, blocks);
      }

      static byte[] Reply()
      {
         // The reply body as a sensor sends it: each tag is followed by its fixed-size value, with
         // numbers little-endian, so 78 56 34 12 after 0x06 is serial 0x12345678.
         var r = new List<byte> { 0x06, 0x78, 0x56, 0x34, 0x12, 0x07, 0x02, 0x00, 0x00, 0x00, 0x08 };
         // The firmware text is zero-padded to 16 bytes; its "3.07" becomes numberFW 307.
         r.AddRange(Encoding.ASCII.GetBytes("LSWL-3.07;").Concat(new byte[6]));
         r.AddRange(new byte[] { 0x09, 0x01, 0x00, 0x00, 0x80, 0x0A, 1, 2, 3, 4, 0x12 });
         r.AddRange(Encoding.ASCII.GetBytes("testtest"));
         r.Add(0x2C); r.AddRange(Encoding.ASCII.GetBytes("BT001").Concat(new byte[2]));
         r.Add(0x2F); r.AddRange(Encoding.ASCII.GetBytes("12").Concat(new byte[2]));
         // 0x30 with value 0x01 sets pinEnabled only, as asserted below.
         r.AddRange(new byte[] { 0x30, 0x01, 0x35, 0x04 });
         return r.ToArray();
      }

      [Fact]
      public void ParsParamBaseReadsEveryBaseParameter()
      {
         byte[] reply = Reply();
         // The leading 0xFF checks that parsing starts at the given offset 1 and not at 0.
         var dp = DeviceBaseParam.ParsParamBase(new byte[] { 0xFF }.Concat(reply).ToArray(), 1, reply.Length, true);

         Assert.True(dp.IsConfigRequest);
         Assert.Equal(0x12345678u, dp.serial);
         Assert.Equal(2u, dp.status);
         Assert.Equal(0x80000001u, dp.devFlags);
         Assert.Equal(TypePrefixFw.LSWL, dp.prefixFW);
         Assert.Equal(307, dp.numberFW);
         Assert.Equal("LSWL-03.07", dp.GetStringNumberFW());
         Assert.True(dp.IsValidPassword);
         Assert.Equal("BT001", dp.GetStringBtId());
         Assert.Equal("12", dp.GetStringBtPin());
         Assert.True(dp.pinEnabled);
         Assert.False(dp.oldAdvertising);
         Assert.Equal(StatusWirelessSensor.DstWork, dp.StateAirSensor);
         // Parsed tags are recorded even when, like 0x0A, they fill no field checked here.
         Assert.True(dp.NeedUpdateParsContains(0x0A));
         Assert.True(dp.NeedUpdateParsContains(TKLSConfigConst.PARAM_ADVERTISING));
      }

      [Fact]
      public void ParsParamBaseStopsAtAnUnknownTag()
      {
         // Serial 1 parses, then the unknown tag 0x7F stops parsing, so the status block after it
         // is never read.
         var dp = DeviceBaseParam.ParsParamBase(new byte[] { 0x06, 1, 0, 0, 0, 0x7F, 0x07, 5, 0, 0, 0 }, 0, 11, false);
         Assert.Equal(1u, dp.serial);
         Assert.False(dp.NeedUpdateParsContains(TKLSConfigConst.PARAM_STATUS));
      }

      [Fact]
      public void CheckPacketAcceptsOnlyTheMatchingEcho()
      {
         var source = new DeviceBaseParam { pin = Encoding.ASCII.GetBytes("4321"), pinEnabled = true };
         var dp = source.GetToWrite(true, new List<byte> { 0x2F, 0x30 }, "testtest");
         byte[] echo = { 0x2F, (byte)'4', (byte)'3', (byte)'2', (byte)'1', 0x30, 0x01 };
         // The echo must repeat each written tag with the same value; one changed pin digit fails.
         Assert.True(dp.CheckPacket(echo, 0, echo.Length));
         byte[] other = { 0x2F, (byte)'4', (byte)'3', (byte)'2', (byte)'0', 0x30, 0x01 };
         Assert.False(dp.CheckPacket(other, 0, other.Length));
         // Cutting the echo at 5 bytes drops the 0x30 block, so it fails too.
         Assert.False(dp.CheckPacket(echo, 0, 5));
         // Checking echoes leaves the list of tags to write unchanged.
         Assert.Equal(2, dp.NeedUpdate.Count);
      }

      [Fact]
      public void CheckPassAsksForThePasswordParameter()
      {
         var dp = DeviceBaseParam.OnlyCheckPass("secret12");
         byte[] frame = dp.CheckPass();
         Assert.True(dp.NeedCheckPass && dp.IsOnlyCheckPass);
         // 18 bytes: 16 header bytes, the 0x12 tag asking for the password, and the CRC.
         Assert.Equal(new byte[] { 0x12, 0, 0, 0, 0, 0, 0x82, 0xF5 }, frame.Take(8));
         AssertHeader(frame, 0xF5, "secret12");
         Assert.Equal(0x12, frame[16]);
      }

      [Fact]
      public void WritePasswordWithoutCheckNeedsEightSingleByteCharacters()
      {
         Assert.Equal("12345678", DeviceBaseParam.WritePasswordWithoutCheck("12345678").NewPassStr);
         // Seven characters is too short; the Cyrillic text has eight characters but they are not
         // single-byte, so it is refused as well.
         Assert.Null(DeviceBaseParam.WritePasswordWithoutCheck("1234567"));
         Assert.Null(DeviceBaseParam.WritePasswordWithoutCheck("пароль12"));
      }

      [Fact]
      public void HashAndResetPasswordFramesAndReplies()
      {
         var getHash = new RequestGetHash();
         byte[] frame = getHash.WriteParam();
         // 9 bytes: an 8-byte header with no password, then the CRC.
         Assert.Equal(9, frame.Length);
         Assert.Equal(new byte[] { 9, 0, 0x82, 0xF1, Crc(frame) }, new[] { frame[0], frame[1], frame[6], frame[7], frame[8] });
         var hash = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
         // ParsHash takes 16 bytes from the offset; with only 15 it returns null.
         Assert.Equal(hash, getHash.ParsHash(new byte[] { 0 }.Concat(hash).ToList(), 1));
         Assert.Null(getHash.ParsHash(hash.Take(15).ToList(), 0));

         // A hash shorter than 16 bytes leaves nothing to write.
         Assert.False(new RequestResetPassword(new byte[15]).needWriteParam);
         var reset = new RequestResetPassword(hash);
         Assert.True(reset.needWriteParam);
         frame = reset.WriteParam();
         // 8 header bytes, the 16-byte hash from index 8, CRC at index 24.
         Assert.Equal(25, frame.Length);
         Assert.Equal(new byte[] { 25, 0, 0x82, 0xF0, Crc(frame) }, new[] { frame[0], frame[1], frame[6], frame[7], frame[24] });
         Assert.Equal(hash, frame.Skip(8).Take(16));
         // Reply byte 0x80 at the offset maps to lcOk.
         Assert.Equal(ELoaderCmd.lcOk, reset.ParsResetPassword(new byte[] { 0x80 }, 0));
      }

      [Fact]
      public void FirmwareTextsGiveFamilyAndNumber()
      {
         Assert.Equal(TypePrefixFw.AGLS, DeviceBaseParam.GetPrefixFwFromStr("AGLS-1.52"));
         Assert.Equal(TypePrefixFw.AMWL, DeviceBaseParam.GetPrefixFwFromStr("AMWL-2.10"));
         // An unknown prefix falls back to TKLS.
         Assert.Equal(TypePrefixFw.TKLS, DeviceBaseParam.GetPrefixFwFromStr("XYZ-1.00"));
         Assert.Equal(307, DeviceBaseParam.GetNumberFWFromStr("LSWL-3.07"));
         // Gives major times 100 plus minor, with or without a prefix: 3.07 gives 307, 15.12 gives
         // 1512.
         Assert.Equal(1512, DeviceBaseParam.GetNumberFWFromStr("15.12"));
      }
   }
}
