/*
 * Gathers the serialization helpers the test settings use for their ExtSetting bytes. JSON lists
 * and values are read with "$type" names honoured, but a binder allows only this assembly's types,
 * primitives, strings and lists of them. Dates are written as round-trip strings and images as a
 * length-prefixed JPEG block. Each restore method reads exactly what its store method wrote.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Drawing.Imaging;
using System.Drawing;
using MelviRix.Log;
using System.Collections.ObjectModel;

namespace MelviRix.Test.Logic {
	public static class SerializerHelper {
		/// <summary>
		/// Binds the "$type" names of stored data to this assembly's types (items, formulas) and to the
		/// lists of them, of numbers and of strings only; any other type named is refused.
		/// </summary>
		private class OwnTypeBinder : DefaultSerializationBinder {
			public override Type BindToType(string assemblyName, string typeName) {
				// Resolution is left to the default binder and the result is checked afterwards.
				// An unresolvable name fails in the base call, while a known but disallowed type
				// fails below.
				Type type = base.BindToType(assemblyName, typeName);
				if (!IsOwnType(type)) {
					throw new JsonSerializationException(string.Format("Type {0} is not allowed in stored data.", type));
				}
				return type;
			}

			private static bool IsOwnType(Type type) {
				if (type.IsGenericType) {
					Type def = type.GetGenericTypeDefinition();
					// Checked recursively: List<List<int>> passes, while Dictionary<string, int>
					// is refused because its definition is neither list type.
					return (def == typeof(List<>) || def == typeof(ObservableCollection<>)) && type.GetGenericArguments().All(IsOwnType);
				}
				return type.Assembly == typeof(SerializerHelper).Assembly || type.IsPrimitive || type == typeof(string);
			}
		}

		private static readonly ISerializationBinder Binder = new OwnTypeBinder();

		public static ObservableCollection<T> DeserializeParamList<T>(string jsonStr) {
			var setting = new JsonSerializerSettings();
			setting.TypeNameHandling = TypeNameHandling.All;
			setting.SerializationBinder = Binder;


			// Returns null rather than throwing when the result is not an ObservableCollection<T>,
			// for example when the JSON is the literal null.
			return JsonConvert.DeserializeObject(jsonStr, typeof(ObservableCollection<T>), setting) as ObservableCollection<T>;
		}


		public static T DeserializeParam<T>(string jsonStr) {
			var setting = new JsonSerializerSettings();
			setting.TypeNameHandling = TypeNameHandling.All;
			setting.SerializationBinder = Binder;
			return (T)JsonConvert.DeserializeObject(jsonStr, typeof(T), setting);
		}

		static public void StoreDateTime(BinaryWriter writer, DateTime time) {
			// The "o" pattern keeps full ticks and the Kind, so RestoreDateTime gives back the
			// same instant.
			writer.Write(time.ToString("o"));
		}

		static public DateTime RestoreDateTime(BinaryReader reader) {
			DateTime time = DateTime.MinValue;
			string t;
			DateTime currTime;

			t = reader.ReadString();
			// Unparseable text yields DateTime.MinValue instead of an exception.
			if (DateTime.TryParse(t, null, DateTimeStyles.RoundtripKind, out currTime)) {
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
				// A null image, or one whose encoding failed, is stored as length 0, which
				// RestoreImage reads back as null.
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
				// JPEG is lossy, so a restored image is not pixel-identical to the stored one.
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
