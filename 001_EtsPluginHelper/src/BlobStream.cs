namespace Ets.Plugin.Helper
{
	using System.IO;
	using System.Diagnostics;

	using EIBA.Interop.EtecDOM;

	/// <summary>
	/// Memory copy of a device's extended data under one key; the data is written back on Flush.
	/// </summary>
	internal class BlobStream : MemoryStream
	{
		IDeviceExtData extData = null;
		string key = string.Empty;

		public BlobStream(string key, IDevice device)
		{
			Debug.Assert(!string.IsNullOrEmpty(key), "a key must be specified");
			this.key = key;
			if (device is IDeviceExtData)
			{
				this.extData = (device as IDeviceExtData);
				object data = this.extData.ReadExtData(key);
				if (data is byte[])
				{
					byte[] buffer = (byte[])data;
					// Preloads the stored bytes and rewinds so reading starts at the beginning;
					// data that is not a byte array leaves the stream empty.
					base.Write(buffer, 0, buffer.Length);
					base.Position = 0;
				}
			}
			else
			{
				throw new System.ArgumentNullException("a reference to an IDeviceExtData object required");
			}
		}
		public override void Flush()
		{
			base.Flush();
			if (this.extData != null)
			{
				// Writes the whole buffer, not only the changes, replacing the stored value under
				// the key.
				this.extData.WriteExtData(this.key, this.ToArray());
			}
		}
		public override void Close()
		{
			// Close does not call Flush, so unflushed writes are lost.
			base.Close();
			// The device is the caller's and stays in use after the stream: the stream only lets
			// go of it, so nothing is written through it any more.
			this.extData = null;
		}
	}
}
