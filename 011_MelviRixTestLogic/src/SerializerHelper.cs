using System;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using System.Drawing;
using MelviRix.Log;
using System.Collections.ObjectModel;

namespace MelviRix.Test.Logic {
	public static class SerializerHelper {

		public static ObservableCollection<T> DeserializeParamList<T>(string jsonStr) {
			var setting = new JsonSerializerSettings();
			setting.TypeNameHandling = TypeNameHandling.All;


			return JsonConvert.DeserializeObject(jsonStr, typeof(ObservableCollection<T>), setting) as ObservableCollection<T>;
		}


		public static T DeserializeParam<T>(string jsonStr) {
			var setting = new JsonSerializerSettings();
			setting.TypeNameHandling = TypeNameHandling.All;
			return (T)JsonConvert.DeserializeObject(jsonStr, typeof(T), setting);
		}

		static public void StoreDateTime(BinaryWriter writer, DateTime time) {
			writer.Write(time.ToString());
		}

		static public DateTime RestoreDateTime(BinaryReader reader) {
			DateTime time = DateTime.MinValue;
			string t;
			DateTime currTime;

			t = reader.ReadString();
			if (DateTime.TryParse(t, out currTime)) {
				time = currTime;
			}

			return time;
		}

		static public void StoreImage(BinaryWriter writer, Image image) {
			byte[] imageBuf = (image != null) ? MakeBinaryFromImage(image) : null;
			if (imageBuf != null) {
				writer.Write(imageBuf.Length);
				writer.Write(imageBuf);
			} else {
				writer.Write(0);
			}
		}
		static public Image RestoreImage(BinaryReader reader) {
			Image image = null;
			int len = reader.ReadInt32();

			if (len > 0) {
				image = MakeImageFromBinary(reader.ReadBytes(len));
			}

			return image;
		}

		static private byte[] MakeBinaryFromImage(Image image) {
			byte[] ret = null;

			try {
				MemoryStream ms = new MemoryStream();
				image.Save(ms, ImageFormat.Jpeg);
				ret = ms.ToArray();
			} catch (Exception e) {
				LogWriter.Instance.WriteDebugLog(EventLogEntryType.Error, string.Format("Failed to store bitmap to binary stream. Message:{0}", e.Message));
			}

			return ret;
		}

		static private Image MakeImageFromBinary(byte[] data) {
			Image image = null;

			try {
				image = Image.FromStream(new MemoryStream(data));
			} catch (Exception e) {
				LogWriter.Instance.WriteDebugLog(EventLogEntryType.Error, string.Format("Failed to restore bitmap from binary stream. Message:{0}", e.Message));
			}

			return image;
		}
	}

}
