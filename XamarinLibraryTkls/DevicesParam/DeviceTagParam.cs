using System.Collections.Generic;
using System.Linq;
using TklsConsts;

namespace XamarinLibraryTkls.DevicesParam
{
   /// <summary>
   /// What DeviceLlsParam and DeviceAngleParam share: past DeviceBaseParam's tags, a block is a tag of the
   /// sensor's family and its little-endian value, of the size the family gives the tag; blocks are parsed,
   /// checked against the answer to a write and written the same way for both.
   /// </summary>
   public abstract class DeviceTagParam : DeviceBaseParam
   {
      private protected DeviceTagParam()
      {
      }

      /// <summary>Bytes of the value of a tag of this family, -1 for a tag it does not have.</summary>
      private protected abstract int Size(byte tag);

      private protected abstract long GetValue(byte tag);

      private protected abstract void SetValue(byte tag, long value);

      /// <summary>A tag a configuration write sends: the family's own, not a reading.</summary>
      private protected virtual bool IsConfigTag(byte tag)
      {
         return TKLSMeasuringConst.Size(tag) < 0 && Size(tag) > 0;
      }

      /// <summary>The little-endian bytes of a tag's value.</summary>
      private protected virtual byte[] Bytes(byte tag)
      {
         var bytes = new byte[Size(tag)];
         TKLSMeasuringConst.Write(bytes, 0, GetValue(tag), bytes.Length);
         return bytes;
      }

      /// <summary>Whether the block of tag at offset in the answer to a write holds the value written.</summary>
      private protected virtual bool Echoes(byte tag, IList<byte> buff, int offset)
      {
         return Bytes(tag).SequenceEqual(buff.Skip(offset + 1).Take(Size(tag)));
      }

      private protected static T Pars<T>(T param, IList<byte> buff, int startOffset, int len, bool isConfigRequest) where T : DeviceTagParam
      {
         param._isConfigRequest = isConfigRequest;
         var pars = new List<byte>();
         int offset = startOffset;
         // An unknown tag ends the parse, since its length is unknown.
         while (offset - startOffset < len)
         {
            if (!ParsParamBase(param, pars, buff, ref offset) && !param.ParsParamExt(pars, buff, ref offset))
            {
               break;
            }
         }
         param._bytesNeedUpdatePars = pars;
         return param;
      }

      bool ParsParamExt(List<byte> pars, IList<byte> buff, ref int offset)
      {
         byte tag = buff[offset];
         int size = Size(tag);
         if (size < 0)
         {
            return false;
         }
         SetValue(tag, TKLSMeasuringConst.Read(buff, offset + 1, size));
         offset += 1 + size;
         NeedUpdateAdd(pars, tag);
         return true;
      }

      public override bool CheckPacket(IList<byte> buff, int startOffset, int len)
      {
         var check = new List<byte>(_bytesNeedUpdate);
         int offset = startOffset;
         while (offset - startOffset < len)
         {
            if (CheckPacketBase(buff, ref offset, check))
            {
               continue;
            }
            byte tag = buff[offset];
            int size = Size(tag);
            if (size < 0)
            {
               break;
            }
            if (Echoes(tag, buff, offset))
            {
               check.Remove(tag);
            }
            offset += 1 + size;
         }
         return check.Count == 0;
      }

      protected override void SetBlockSizeExt(ref int blockSize)
      {
         foreach (byte tag in _bytesNeedUpdate)
         {
            if (IsConfigTag(tag))
            {
               blockSize += 1 + Size(tag);
            }
         }
      }

      protected override void WriteParamExt(byte[] wr, ref int offsetWr)
      {
         foreach (byte tag in _bytesNeedUpdate)
         {
            if (IsConfigTag(tag))
            {
               wr[offsetWr] = tag;
               Bytes(tag).CopyTo(wr, offsetWr + 1);
               offsetWr += 1 + Size(tag);
            }
         }
      }

      /// <summary>
      /// A copy to write: the tags btsUpdate lists, checked with the password passToWrite if needCheckPass.
      /// </summary>
      public override DeviceBaseParam GetToWrite(bool needCheckPass, List<byte> btsUpdate, string passToWrite)
      {
         var param = (DeviceTagParam)MemberwiseClone();
         param.pass = new byte[pass.Length];
         param.arrayBtId = new byte[arrayBtId.Length];
         param.pin = new byte[pin.Length];
         GetToWriteBase(param, needCheckPass, btsUpdate, passToWrite);
         return param;
      }
   }
}
