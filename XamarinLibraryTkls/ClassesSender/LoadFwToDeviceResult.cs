using System.Collections.Generic;
using FrimwareTools.Server;
using XamarinLibraryTkls.DevicesParam;

namespace XamarinLibraryTkls.ClassesSender
{
   /// <summary>
   /// The bootloader's answer to an announced image or to a piece: its reply code, the command it wants the
   /// next piece with, and the offset of that piece (the image length once it has the whole image and its
   /// CRC-32 matched the announced one).
   /// </summary>
   public class LoadFwToDeviceResult
   {
      internal LoadFwToDeviceResult(ELoaderCmd eLoaderCmd, byte modeReadWrite, int offsetStepFw)
      {
         ELoaderCmd = eLoaderCmd;
         ModeReadWrite = modeReadWrite;
         OffsetStepFw = offsetStepFw;
      }

      public ELoaderCmd ELoaderCmd { get; }

      /// <summary>The command to send the next piece with (SendPieceFw).</summary>
      public byte ModeReadWrite { get; }

      public int OffsetStepFw { get; }

      /// <summary>Reads the payload of an answer frame: code, mode, offset (4 bytes, little-endian).</summary>
      internal static LoadFwToDeviceResult ParsResult(IList<byte> buff, int startOffset)
      {
         return new LoadFwToDeviceResult((ELoaderCmd)buff[startOffset], buff[startOffset + 1],
            (int)TKLSMeasuringConst.Read(buff, startOffset + 2, 4));
      }
   }
}
