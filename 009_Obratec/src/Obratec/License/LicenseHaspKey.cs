/*
 * Represents one license key on a port and reads or writes the list of licenses kept in its memory
 * from offset 0. Keys compare and hash by Id, which lets HaspHandler recognise a key it already
 * knows on a later scan. LoadLicenses rebuilds Licenses from memory, and StoreLicenses writes
 * Licenses back.
 */
using System;
using System.Collections;
using Obratec.Core;

namespace Obratec.License
{
	public class LicenseHaspKey : global::Obratec.Core.HaspKey
	{
		private ArrayList licenses;

		public LicenseHaspKey(int port, int seed) : base(port, seed)
		{
			base.Port = port;
			base.Seed = seed;
			licenses = new ArrayList();
		}

		public override bool Equals(object k)
		{
			if(!(k is LicenseHaspKey))
			{
				return false;
			}
			// Port and seed are ignored, so the same key moved to another port still counts as
			// equal.
			return ((k as LicenseHaspKey).Id == base.Id);
		}
		public static bool Equals(LicenseHaspKey l, LicenseHaspKey r)
		{
			return (l.Id == r.Id);
		}

		public override int GetHashCode()
		{
			return (int)base.Id;
		}

		public void StoreLicenses()
		{
			short LicCount = Convert.ToInt16(licenses.Count);
			// The header holds the key Id in four bytes, most significant first, followed by the
			// license count in two bytes.
			byte[] Data = new byte[LicCount * 8 + 6];

			Data[0] = Convert.ToByte(Id >> 24);
			uint mask = (uint)(Id << 8);
			mask >>= 24;
			Data[1] = Convert.ToByte(mask);
			mask = (uint)(Id << 16);
			mask >>= 24;
			Data[2] = Convert.ToByte(mask);
			mask = (uint)(Id << 24);
			mask >>= 24;
			Data[3] = Convert.ToByte(mask);
			Data[4] = Convert.ToByte(LicCount >> 8);
			mask = (uint)(LicCount << 8);
			Data[5] = Convert.ToByte((mask >> 8));
			int index = 6;
			foreach(LicenseInfo li in licenses)
			{
				Data[index++] = Convert.ToByte(li.Id >> 8);
				mask = (uint)(li.Id << 8);
				mask >>= 8;
				Data[index++] = Convert.ToByte(mask);
				Data[index++] = Convert.ToByte(li.Count >> 8);
				mask = (uint)(li.Count << 8);
				mask >>= 8;
				Data[index++] = Convert.ToByte(mask);
				Data[index++] = Convert.ToByte(li.Expire.Day);
				Data[index++] = Convert.ToByte(li.Expire.Month);
				Data[index++] = Convert.ToByte((li.Expire.Year - 2000) | (li.Floating?128:127));
			}

			this.Write(0, Data);
		}
		public void LoadLicenses()
		{
			licenses.Clear();

			int fieldIndex = 0;
			int fieldLen = 6;

			// Read length of area
			byte[] Data = new byte[fieldLen];
			// The list was cleared first, so a failed read here or any check below leaves Licenses
			// empty rather than stale.
			if(Read(0, Data) != 0) return;

			uint mask = Data[0];
			mask <<= 24;
			uint b = Data[1];
			b <<= 16;
			uint c = Data[2];
			c <<= 8;
			uint d = Data[3];

			uint result = mask | b | c | d;
			// Memory whose first four bytes, read most significant first, differ from this key's
			// Id is treated as holding no licenses.
			if(result != Id) return;

			UInt16 LicCount = Convert.ToUInt16(Data[4]);
			LicCount = Convert.ToUInt16(LicCount << 8);
			LicCount = Convert.ToUInt16(LicCount | Data[5]);

			// Refuses a count whose records would not fit in the key's memory; a count of 10 needs
			// 10 * 8 + 6 = 86 bytes.
			if(((LicCount * 8) + 6) > MemorySize) return;
			fieldLen = LicCount * 8;
			fieldIndex = 3;// skip key id
			Data = new byte[fieldLen];

			// Read Licenses Data
			if(Read(fieldIndex, Data) != 0) return;
			for(int li = 0; li < LicCount; li++)
			{
				// Each record holds a two-byte id and a two-byte count, most significant byte
				// first, then day, month, and a byte whose low seven bits plus 2000 give the year
				// and whose top bit marks a floating license.
				Int16 id = Convert.ToInt16(Data[li * 7]);
				id = Convert.ToInt16((id << 8) | (Data[li * 7 + 1]));
				Int16 count = Convert.ToInt16(Data[li * 7 + 2]);
				count = Convert.ToInt16((count << 8) | (Data[li * 7 + 3]));
				UInt32 day = Convert.ToUInt32(Data[li * 7 + 4]);
				UInt32 month = Convert.ToUInt32(Data[li * 7 + 5]);
				UInt32 year = Convert.ToUInt32(Data[li * 7 + 6] & (127)) + 2000;
				Boolean floating = Convert.ToBoolean(Data[li * 7 + 6] >> 7);

				// An invalid day or month makes this constructor throw, leaving the licenses read
				// so far in the list.
				DateTime expire = new DateTime((int)year, (int)month, (int)day, 0, 0, 0, 0);

				licenses.Add(new LicenseInfo(id, 
											 count,
											 LicenseStatus.Available,
											 expire,
											 floating,
											 Id.ToString()));
			}
		}

		public ArrayList Licenses
		{
			get { return licenses; }
			set { licenses = value; }
		}
	}
}
