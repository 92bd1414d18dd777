/*
 * Holds a device's common settings and converts them to and from tagged byte packets.
 * ParsParamBase reads a received buffer one tag at a time, storing each known value and recording
 * which tags it saw. WriteParam builds an outgoing packet from a header, the values whose tags are
 * in the pending-update list, and a trailing CRC. CheckPacket then compares the device's reply
 * against those same values. Subclasses extend the packet through SetBlockSizeExt and
 * WriteParamExt, and GetToWrite copies an instance into a new one with a chosen update list and
 * password.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace TklsConsts
{
	public class DeviceBaseParam
	{
		protected bool _isConfigRequest = false;

		/// <summary>
		/// Tags of the parameters to send. WriteParam and the block size count only these, and
		/// CheckPacket expects each of them echoed back. NeedUpdateAdd adds a flag only if it is
		/// not already present.
		/// </summary>
		protected List<byte> _bytesNeedUpdate = new List<byte>();
		/// <summary>
		/// Password written under PARAM_SET_PASS. GetBlockSizeBase and WriteParamBase skip it
		/// unless its length is exactly 8.
		/// </summary>
		protected byte[] pass = new byte[8];

      public int numberFW;

      public TypePrefixFw prefixFW;
		public byte[] arrayBtId = new byte[7];

      public bool pinEnabled;

      public bool oldAdvertising = false;

      public byte[] pin = new byte[4];

      public StatusWirelessSensor StateAirSensor;
		public uint serial;
		public uint status;
		public uint devFlags;
      public bool IsValidPassword;

      protected bool _needCheckPass;

		/// <summary>
		/// Tags seen by the last ParsParamBase call, each listed once.
		/// </summary>
		protected List<byte> _bytesNeedUpdatePars = new List<byte>();

		protected bool _onlyCheckPass = false;

		/// <summary>
		/// Password copied into bytes 8-15 of every outgoing header. It must encode to at least 8
		/// UTF-8 bytes, or building the header throws.
		/// </summary>
		protected string _currentPass = "testtest";

		public String NewPassStr { get {return Encoding.UTF8.GetString(pass); } }

		/// <summary>
		/// уместно только для стирания пин кода
		/// </summary>
		public byte[] NewPassArray { get {return pass; } set { pass = value; } }

		public bool NeedCheckPass { get { return _needCheckPass;} }

		public bool IsConfigRequest { get { return _isConfigRequest;}}

		public List<byte> NeedUpdate{get{return _bytesNeedUpdate;}}

		public bool IsOnlyCheckPass { get {return _onlyCheckPass; }}

		public String CurrentPass { get {return _currentPass;}}

		public void NeedUpdateAdd(byte flag){
			if(!_bytesNeedUpdate.Contains(flag)){
				_bytesNeedUpdate.Add (flag);
			}
		}

		public void NeedUpdateRemove(byte flag){
			_bytesNeedUpdate.Remove (flag);
		}

		public bool NeedUpdateContains(byte flag){
			return _bytesNeedUpdate.Contains (flag);
		}

		/// <summary>
		/// True only when this flag is the sole entry in the pending list.
		/// </summary>
		public bool NeedUpdateContainsOnly(byte flag){
			return (_bytesNeedUpdate.Count == 1) && _bytesNeedUpdate.Contains(flag);
		}

		public bool NeedUpdateEmpty(){
			return _bytesNeedUpdate.Count==0;
		}

		public bool NeedUpdateParsContains(byte flag) {
			return _bytesNeedUpdatePars.Contains(flag);
		}

		/// <summary>
		/// Это вызывается если настройка завершилась успешно - очищение списка если все пакеты пришли.
		/// </summary>
		/// <param name="buff">пакет пришедший с устройства</param>
		public virtual bool CheckPacket(IList<byte> buff, int startOffset, int len) {
			// Works on a copy so the pending list itself stays intact. Each matching echo removes
			// its tag from the copy only.
			List<byte> bytesNeedUpdateCheck = new List<byte>(_bytesNeedUpdate);
			Int32 offset = startOffset;
			while ((offset - startOffset) < len) {
				// For an unrecognised tag, CheckPacketBase returns false without moving offset.
				// Adding len pushes offset past the end and ends the loop, so any bytes after that
				// tag are ignored.
				if(!CheckPacketBase(buff, ref offset, bytesNeedUpdateCheck)){
					offset += len;
				}
			}
			// True only if every pending tag was echoed with the expected value. With nothing
			// pending, it is true at once.
			return bytesNeedUpdateCheck.Count==0;
		}

		public virtual byte[] WriteParam() {
			// The size is computed before filling, and GetBlockSizeBase and WriteParamBase test
			// the same conditions, so the bytes written match the space counted. An override of
			// WriteParamExt must add in SetBlockSizeExt exactly what it writes.
			Int32 blockSize = GetBlockSizeBase ();
			SetBlockSizeExt (ref blockSize);
			byte[] wr = GetArrayWriteParam (blockSize);
			//сдвиг относительно заголовка
			Int32 offsetWr = 16;
			WriteParamBase(wr, ref offsetWr);
			WriteParamExt (wr, ref offsetWr);
			// The CRC goes in the byte right after the last parameter and covers everything before
			// it. The block size must therefore leave one spare byte for it.
			wr[offsetWr] = TKLSConfigConst.CRC_1wire(wr, 0, offsetWr);
			return wr;
		}

		public byte[] CheckPass(){
			byte[] passToWrite;
			try{
				// A null _currentPass makes GetBytes throw, and the method then logs and returns
				// null. The password must still encode to at least 8 bytes for the copies below.
				passToWrite = Encoding.UTF8.GetBytes(_currentPass);
			}catch(Exception e){
				Console.WriteLine("CheckPass exception: {0}", e.Message);
				return null;
			}
			// Fixed 18-byte frame laid out like GetArrayWriteParam's header. Byte 0 holds the
			// length (0x12 = 18) and the time-stamp bytes are zero. Bytes 8-15 carry the password,
			// followed by a single tag and the CRC over bytes 0-16.
			byte[] wr = new byte[18];
			wr [0] = 0x12;
			wr [1] = 0x00;
			wr [2] = 0x00;
			wr [3] = 0x00;
			wr [4] = 0x00;
			wr [5] = 0x00;
			wr [6] = 0x82;
			wr [7] = 0xF5;
			wr [8] = passToWrite[0];
			wr [9] = passToWrite[1];
			wr [10] = passToWrite[2];
			wr [11] = passToWrite[3];
			wr [12] = passToWrite[4];
			wr [13] = passToWrite[5];
			wr [14] = passToWrite[6];
			wr [15] = passToWrite[7];
			// The one tag asked for is the password's.
			wr[16] = TKLSConfigConst.PARAM_SET_PASS;
			wr[17] = TKLSConfigConst.CRC_1wire(wr, 0, 17);
			return wr;
		}

		//только для того, чтобы не отображался диалоговый выбор пароля в случае его неверности
		public void ResetNeedCheckPass() {
			_needCheckPass = false;
		}

      public string GetStringNumberFW()
      {
         // Splits the stored number into two-digit halves. For example, prefix TKLS with numberFW
         // 512 gives "TKLS-05.12", and GetNumberFWFromStr reverses this.
         return String.Format("{0}-{1:d2}.{2:d2}", prefixFW.ToString(), numberFW / 100, numberFW % 100);
      }

      public string GetStringBtId() {
			return GetStringBtId (arrayBtId, 0);
		}

		public string GetStringBtPin() {
			return GetStringBtPin (pin, 0);
		}

		public static String GetStringBtId(byte[] arrayBtId, int offset) {
			Int32 resLen = 0;
			// Counts bytes up to the first zero, at most 7. For example, 'A','B',0 gives "AB", and
			// a leading zero gives an empty string. The array must reach offset+7 unless a zero
			// comes sooner.
			for(;(resLen<7)&&(arrayBtId[resLen+offset]!=0);resLen++);
			if(resLen>0){
				return Encoding.ASCII.GetString(arrayBtId, offset, resLen);
			}
			return String.Empty;
		}

		internal static String GetStringBtPin(Byte[] arrayBtPin, int offset) {
			Int32 resLen = 0;
			// Same scan as GetStringBtId, capped at 4 bytes.
			for(;(resLen<4)&&(arrayBtPin[resLen+offset]!=0);resLen++);
			if(resLen>0){
				return Encoding.ASCII.GetString(arrayBtPin, offset, resLen);
			}
			return String.Empty;
		}

      public static TypePrefixFw GetPrefixFwFromStr(string strFW)
      {
         // Prefixes are tried in the order LSWL, AGLS, AMWL. Any other string, including an empty
         // one, falls back to TKLS.
         if(strFW.StartsWith(TypePrefixFw.LSWL.ToString()))
         {
            return TypePrefixFw.LSWL;
         } else if(strFW.StartsWith(TypePrefixFw.AGLS.ToString()))
         {
            return TypePrefixFw.AGLS;
         } else if (strFW.StartsWith(TypePrefixFw.AMWL.ToString()))
         {
            return TypePrefixFw.AMWL;
         }
         return TypePrefixFw.TKLS;
      }

      public static int GetNumberFWFromStr(string strFW)
      {
         // Takes the text after the first '-' (or the whole string if there is none) and reads two
         // dot-separated numbers. For example, "TKLS-05.12" gives 5*100+12 = 512. A missing part
         // or non-digit text makes this throw.
         int pos = strFW.IndexOf('-');
         var ar = strFW.Substring(pos+1).Split(new char[] { '.' });
         return int.Parse(ar[0]) * 100 + int.Parse(ar[1]);
      }

		public static DeviceBaseParam OnlyCheckPass(String passToWrite) {
			// No tags are pending, so a packet built by WriteParam from this object holds only the
			// header and the CRC.
			return new DeviceBaseParam () { 
				_needCheckPass = true, 
				_currentPass = passToWrite, 
				_onlyCheckPass = true
			};
		}

		public static DeviceBaseParam OnlyWriteMode(String passToWrite, StatusWirelessSensor mode) {
			DeviceBaseParam dp = new DeviceBaseParam () { 
				_needCheckPass = true, 
				_currentPass = passToWrite, 
				StateAirSensor = mode				
			};
			// The air-sensor mode is the only pending tag, so it is the only value written and
			// checked.
			dp.NeedUpdateAdd (TKLSConfigConst.PARAM_STATUS_SENSOR_AIR);
			return dp;
		}

		public static DeviceBaseParam WritePasswordWithoutCheck(string newPassword) {
			try{
				// Both length checks are needed, because 8 characters can encode to more than 8
				// UTF-8 bytes and the packet reserves exactly 8. Any failing input returns null,
				// including a null string, whose exception is swallowed.
				if(newPassword.Length == 8){
					byte[] pwd = Encoding.UTF8.GetBytes(newPassword);
					if(pwd.Length == 8){
						DeviceBaseParam dbp = new DeviceBaseParam();
						dbp.NeedUpdateAdd (TKLSConfigConst.PARAM_SET_PASS);
						dbp.pass = pwd;
						return dbp;
					}
				}
			} catch {
			}
			return null;
		}

		public static DeviceBaseParam ParsParamBase(IList<byte> buff, int startOffset, int len, bool isConfigRequest){
			Int32 offset = startOffset;
			List<byte> bytesNeedUpdatePars = new List<byte> ();
			DeviceBaseParam deviceBaseParam = new DeviceBaseParam ();
			deviceBaseParam._isConfigRequest = isConfigRequest;
			// Each call consumes one tagged field and advances offset. As in CheckPacket, the
			// first unknown tag stops parsing.
			while ((offset - startOffset) < len) {
				if(!ParsParamBase(deviceBaseParam, bytesNeedUpdatePars, buff, ref offset)){
					offset += len;
				}
			}
			deviceBaseParam._bytesNeedUpdatePars = bytesNeedUpdatePars;
			return deviceBaseParam;
		}

		/// <summary>
		/// Reads the field whose tag is at buff[offset], stores its value into deviceBaseParam,
		/// advances offset past the field and records the tag. For an unknown tag it returns false
		/// and leaves offset unchanged.
		/// </summary>
		protected static bool ParsParamBase(DeviceBaseParam deviceBaseParam, List<byte> bytesNeedUpdatePars, IList<byte> buff, ref int offset){
			switch (buff[offset]) {
				case 0x0A:
					// Tag 0x0A is only skipped: 5 bytes are consumed and the tag is recorded, but
					// no value is stored.
					offset += 5;
					NeedUpdateAdd (bytesNeedUpdatePars, 0x0A);
					return true;
				case TKLSConfigConst.PARAM_SERIAL:
					// Little-endian: buff[offset+1] is the lowest byte, so bytes 01 02 03 04 after
					// the tag give 0x04030201.
					deviceBaseParam.serial = ((uint)buff [offset + 4] << 24) +
						((uint)buff [offset + 3] << 16) +
						((uint)buff [offset + 2] << 8) +
						((uint)buff [offset+1]);
					offset += TKLSConfigConst.OFFSET_PARAM_SERIAL;
					NeedUpdateAdd (bytesNeedUpdatePars, TKLSConfigConst.PARAM_SERIAL);
					return true;
				case TKLSConfigConst.PARAM_STATUS:
					deviceBaseParam.status = ((uint)buff [offset + 4] << 24) +
						((uint)buff [offset + 3] << 16) +
						((uint)buff [offset + 2] << 8) +
						((uint)buff [offset+1]);
					offset += TKLSConfigConst.OFFSET_PARAM_STATUS;
					NeedUpdateAdd (bytesNeedUpdatePars, TKLSConfigConst.PARAM_STATUS);
					return true;
				case TKLSConfigConst.PARAM_FW:
               {
						Byte[] bt = new byte[16];
						Int32 resLen = 0;
						// Copies up to 16 bytes after the tag, stopping at the first zero, while
						// resLen counts the non-zero bytes. The offset advance below does not
						// depend on where the zero was.
						for(Int32 i=0;i<bt.Length;i++) {
							Byte b = buff [offset + 1 + i];
							bt [i] = b;
							if(b==0)
							{
								break;
							}
							resLen++;	
						}
						// NUL, ';' and space characters are trimmed from both ends before parsing,
						// so "TKLS-05.12;" still yields 512.
						string strFW = Encoding.UTF8.GetString(bt, 0, resLen).Trim(new char[] { '\0', ';', ' ' });
						deviceBaseParam.prefixFW = GetPrefixFwFromStr(strFW);
						deviceBaseParam.numberFW = GetNumberFWFromStr(strFW);
						offset += TKLSConfigConst.OFFSET_PARAM_FW;
						NeedUpdateAdd (bytesNeedUpdatePars, TKLSConfigConst.PARAM_FW);
						return true;
					}
				case TKLSConfigConst.PARAM_DEV_FLAGS:
					deviceBaseParam.devFlags = ((uint)buff [offset + 4] << 24) +
						((uint)buff [offset + 3] << 16) +
						((uint)buff [offset + 2] << 8) +
						((uint)buff [offset+1]);
					offset += TKLSConfigConst.OFFSET_PARAM_DEV_FLAGS;
					NeedUpdateAdd (bytesNeedUpdatePars, TKLSConfigConst.PARAM_DEV_FLAGS);
					return true;
				case TKLSConfigConst.PARAM_SET_PASS:
					// Only the tag's presence is used here; the bytes that follow it are not read.
					deviceBaseParam.IsValidPassword = true;
					offset += TKLSConfigConst.OFFSET_PARAM_SET_PASS;
					NeedUpdateAdd (bytesNeedUpdatePars, TKLSConfigConst.PARAM_SET_PASS);
					return true;
				case TKLSConfigConst.PARAM_STATUS_SENSOR_AIR:
					deviceBaseParam.StateAirSensor = (StatusWirelessSensor)buff[offset+1];
					offset += TKLSConfigConst.BLOCK_SIZE_STATUS_AIR_SENSOR;
					NeedUpdateAdd (bytesNeedUpdatePars, TKLSConfigConst.PARAM_STATUS_SENSOR_AIR);
					return true;
				case TKLSConfigConst.PARAM_BLUETOOTH_ID:
					IListCopyToArray (buff, offset + 1, deviceBaseParam.arrayBtId);
					offset += TKLSConfigConst.OFFSET_PARAM_BLUETOOTH_ID;
					NeedUpdateAdd (bytesNeedUpdatePars, TKLSConfigConst.PARAM_BLUETOOTH_ID);
					return true;
				case TKLSConfigConst.PARAM_BT_PIN:
					IListCopyToArray (buff, offset + 1, deviceBaseParam.pin);
					offset += TKLSConfigConst.OFFSET_PARAM_BT_PIN;
					NeedUpdateAdd (bytesNeedUpdatePars, TKLSConfigConst.PARAM_BT_PIN);
					return true;
				case TKLSConfigConst.PARAM_ADVERTISING:
					// Bit 0 sets pinEnabled and bit 1 sets oldAdvertising, matching how
					// WriteParamBase packs them.
					deviceBaseParam.pinEnabled = ((buff [offset + 1] & 0x01) == 0x01);
               deviceBaseParam.oldAdvertising = ((buff[offset + 1] & 0x02) == 0x02);
					offset += TKLSConfigConst.OFFSET_PARAM_ADVERTISING;
					NeedUpdateAdd (bytesNeedUpdatePars, TKLSConfigConst.PARAM_ADVERTISING);
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Compares one echoed field with this instance's value and, on a match, removes its tag
		/// from the check list. A mismatch still advances offset, so later fields are still
		/// checked. Unknown tags return false with offset unchanged. This includes serial, status,
		/// firmware and device flags, so a reply containing them ends the scan.
		/// </summary>
		protected bool CheckPacketBase(IList<byte> buff, ref int offset, List<byte> bytesNeedUpdateCheck){
			switch (buff[offset]) {
				case TKLSConfigConst.PARAM_SET_PASS:
					if(IListCompareWithArray(buff, offset+1, pass)){
						bytesNeedUpdateCheck.Remove (TKLSConfigConst.PARAM_SET_PASS);
					}
               offset += TKLSConfigConst.OFFSET_PARAM_SET_PASS;
					return true;
				case TKLSConfigConst.PARAM_BLUETOOTH_ID:
					if(IListCompareWithArray(buff, offset+1, arrayBtId)){
						bytesNeedUpdateCheck.Remove (TKLSConfigConst.PARAM_BLUETOOTH_ID);
					}
					offset += TKLSConfigConst.OFFSET_PARAM_BLUETOOTH_ID;
					return true;
				case TKLSConfigConst.PARAM_BT_PIN:
					if(IListCompareWithArray(buff, offset+1, pin)){
						bytesNeedUpdateCheck.Remove (TKLSConfigConst.PARAM_BT_PIN);
					}
					offset += TKLSConfigConst.OFFSET_PARAM_BT_PIN;
					return true;
				case TKLSConfigConst.PARAM_ADVERTISING:
					bool pinEn = ((buff [offset + 1] & 0x01) == 0x01);
					bool oldSch = ((buff [offset + 1] & 0x02) == 0x02);
					if(pinEnabled==pinEn&&oldAdvertising == oldSch){
						bytesNeedUpdateCheck.Remove (TKLSConfigConst.PARAM_ADVERTISING);
					}
					offset += TKLSConfigConst.OFFSET_PARAM_ADVERTISING;
					return true;
				case TKLSConfigConst.PARAM_STATUS_SENSOR_AIR:
					if(((byte)StateAirSensor) == buff[offset+1]){
						bytesNeedUpdateCheck.Remove (TKLSConfigConst.PARAM_STATUS_SENSOR_AIR);
					}
					offset += TKLSConfigConst.BLOCK_SIZE_STATUS_AIR_SENSOR;
					return true;
				default:
					return false;
			}
		}

		protected static void IListCopyToArray(IList<byte> buff, Int32 offset, byte[] array){
			for (int i = 0; i < array.Length; i++) {
				array [i] = buff [offset + i];
			}
		}

		protected Boolean IListCompareWithArray(IList<byte> buff, Int32 offset, byte[] array) {
			for (int i = 0; i < array.Length; i++) {
				if (array [i] != buff [offset + i]) {
					return false;
				}
			}		
			return true;
		}

		protected static void NeedUpdateAdd(List<byte> bytesNeedUpdatePars, byte flag){
			if(!bytesNeedUpdatePars.Contains(flag)){
				bytesNeedUpdatePars.Add (flag);
			}
		}

		/// <summary>
		/// Array fields are copied element by element into the target's own buffers, and the
		/// pending list becomes a fresh copy of btsUpdate. The parsed-tag list, however, is the
		/// same object, shared by both instances.
		/// </summary>
		protected void GetToWriteBase(DeviceBaseParam deviceBaseParam, bool needCheckPass, List<byte> btsUpdate, String passToWrite){
			deviceBaseParam._needCheckPass = needCheckPass;
			deviceBaseParam._bytesNeedUpdate = new List<byte> (btsUpdate);
			deviceBaseParam._isConfigRequest = _isConfigRequest;
		   deviceBaseParam.numberFW = numberFW;
         deviceBaseParam.prefixFW = prefixFW;
         Array.Copy(pass, deviceBaseParam.pass, pass.Length);
			deviceBaseParam.IsValidPassword = IsValidPassword;
			deviceBaseParam._bytesNeedUpdatePars = _bytesNeedUpdatePars;
			deviceBaseParam._currentPass = passToWrite;
			Array.Copy (arrayBtId, deviceBaseParam.arrayBtId, arrayBtId.Length);
         deviceBaseParam.pinEnabled = pinEnabled;
         deviceBaseParam.oldAdvertising = oldAdvertising;
         Array.Copy (pin, deviceBaseParam.pin, pin.Length);
			deviceBaseParam.StateAirSensor = StateAirSensor;
			deviceBaseParam.serial = serial;
			deviceBaseParam.status = status;
			deviceBaseParam.devFlags = devFlags;
		}

		public virtual DeviceBaseParam GetToWrite(bool needCheckPass, List<byte> btsUpdate, String passToWrite){
			DeviceBaseParam dbp = new DeviceBaseParam ();
			GetToWriteBase (dbp, needCheckPass, btsUpdate, passToWrite);
			return dbp;
		}

		protected int GetBlockSizeBase() {
			int blockSize = TKLSConfigConst.BLOCK_SIZE_HEADER;
			// Each condition here mirrors one in WriteParamBase. Changing one without the other
			// leaves the buffer too short, or leaves stray bytes before the CRC.
			if (_bytesNeedUpdate.Contains (TKLSConfigConst.PARAM_SET_PASS) && pass.Length == 8) {
				blockSize += TKLSConfigConst.BLOCK_SIZE_PASS;
			}
			if (_bytesNeedUpdate.Contains (TKLSConfigConst.PARAM_BLUETOOTH_ID) && arrayBtId.Length == 7) {
				blockSize += TKLSConfigConst.BLOCK_SIZE_BT_ID;
			}
			if (_bytesNeedUpdate.Contains (TKLSConfigConst.PARAM_BT_PIN)) {
				blockSize += TKLSConfigConst.BLOCK_SIZE_BT_PIN;
			}
			if (_bytesNeedUpdate.Contains (TKLSConfigConst.PARAM_ADVERTISING)) {
				blockSize += TKLSConfigConst.BLOCK_SIZE_ADVERTISING;
			}
			if(_bytesNeedUpdate.Contains(TKLSConfigConst.PARAM_STATUS_SENSOR_AIR)){
				blockSize += TKLSConfigConst.BLOCK_SIZE_STATUS_AIR_SENSOR;
			}
			return blockSize;
		}

		/// <summary>
		/// Called by WriteParam after the base size is computed. An override adds the size of the
		/// fields its WriteParamExt writes.
		/// </summary>
		protected virtual void SetBlockSizeExt(ref int blockSize) {
		}

		protected void WriteParamBase(byte[] wr, ref Int32 offsetWr) {
			if (_bytesNeedUpdate.Contains (TKLSConfigConst.PARAM_SET_PASS) && pass.Length == 8) {
				wr [offsetWr] = TKLSConfigConst.PARAM_SET_PASS;
				Array.Copy (pass, 0, wr, offsetWr + 1, pass.Length);
				offsetWr += TKLSConfigConst.BLOCK_SIZE_PASS;
			}
			if (_bytesNeedUpdate.Contains (TKLSConfigConst.PARAM_BLUETOOTH_ID) && arrayBtId.Length == 7) {
				wr [offsetWr] = TKLSConfigConst.PARAM_BLUETOOTH_ID;
				Array.Copy (arrayBtId, 0, wr, offsetWr + 1, arrayBtId.Length);
				offsetWr += TKLSConfigConst.BLOCK_SIZE_BT_ID;
			}
			if (_bytesNeedUpdate.Contains (TKLSConfigConst.PARAM_BT_PIN)) {
				wr [offsetWr] = TKLSConfigConst.PARAM_BT_PIN;
				Array.Copy (pin, 0, wr, offsetWr + 1, pin.Length);
				offsetWr += TKLSConfigConst.BLOCK_SIZE_BT_PIN;
			}
			if (_bytesNeedUpdate.Contains (TKLSConfigConst.PARAM_ADVERTISING)) {
				wr [offsetWr] = TKLSConfigConst.PARAM_ADVERTISING;
			   // Bit 0 comes from pinEnabled and bit 1 from oldAdvertising; both true gives 0x03.
			   wr[offsetWr + 1] = (byte)((pinEnabled ? 0x01 : 0x00) + ((oldAdvertising ? 0x02 : 0x00)));
				offsetWr += TKLSConfigConst.BLOCK_SIZE_ADVERTISING;
			}
			if(_bytesNeedUpdate.Contains(TKLSConfigConst.PARAM_STATUS_SENSOR_AIR)){
				wr[offsetWr] = TKLSConfigConst.PARAM_STATUS_SENSOR_AIR;
				wr[offsetWr+1] = (byte)StateAirSensor;
				offsetWr += TKLSConfigConst.BLOCK_SIZE_STATUS_AIR_SENSOR;
			}
		}

		/// <summary>
		/// Runs after WriteParamBase, so the fields written here follow the base fields and come
		/// before the CRC.
		/// </summary>
		protected virtual void WriteParamExt(byte[] wr, ref Int32 offsetWr) {
		}

		protected byte[] GetArrayWriteParam(Int32 blockSize){
			byte[] passToWrite;
			try{
				passToWrite = Encoding.UTF8.GetBytes(_currentPass);
			}catch(Exception ex){
				Trace.WriteLine(ex.Message);
				return null;
			}
			byte[] wr = new byte[blockSize];
			// Bytes 0-1 hold the total size little-endian; for example, 300 gives 0x2C, 0x01.
			// Bytes 2-5 hold the low 32 bits of GetTimeSpan, bytes 6-7 fixed values, and bytes
			// 8-15 the first 8 password bytes.
			wr [0] = (byte)(blockSize & 0xFF);
			wr [1] = (byte)((blockSize >> 8) & 0xFF);
			long timeToSetStamp = TKLSConfigConst.GetTimeSpan();
			wr [2] = (byte)(timeToSetStamp & 0xFF);
			wr [3] = (byte)((timeToSetStamp >> 8) & 0xFF);
			wr [4] = (byte)((timeToSetStamp >> 16) & 0xFF);
			wr [5] = (byte)((timeToSetStamp >> 24) & 0xFF);
			wr [6] = 0x82;
			wr [7] = 0xF4;
			wr [8] = passToWrite[0];
			wr [9] = passToWrite[1];
			wr [10] = passToWrite[2];
			wr [11] = passToWrite[3];
			wr [12] = passToWrite[4];
			wr [13] = passToWrite[5];
			wr [14] = passToWrite[6];
			wr [15] = passToWrite[7];
			return wr;
		}
	}
}
