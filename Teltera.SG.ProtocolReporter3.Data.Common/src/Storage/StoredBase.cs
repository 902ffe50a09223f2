using System;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
	public abstract class StoredBase
	{
		[SQLite.PrimaryKey, SQLite.MaxLength(255)]
		public string InternalID { get; set; }

		public string SerializedObject { get; set; }

		protected virtual void Serialize(IDeclarationData obj)
		{
			//Update the InternalID and SerializedObject here, so that subclasses don't worry about these fields
			this.InternalID = obj.InternalID;

			this.SerializedObject = StoredBase.SerializeObject(obj);
		}
		public static string SerializeObject(object obj)
		{
			return SerializerAndCompressor.SerializeAndCompress(obj, _serializeWithType);
		}


		private static JsonSerializerSettings _serializeWithType = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects, MissingMemberHandling = MissingMemberHandling.Ignore };
		private static JsonSerializerSettings _deserializeWithType = new JsonSerializerSettings()
		{
			TypeNameHandling = TypeNameHandling.Objects,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			//Handle deserialization errors so that the whole file doesn't fail
			Error = HandleDeserializationError
		};
		private static JsonSerializerSettings _serializeWithoutType = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.None, Error = HandleDeserializationError };

		/// <summary>
		/// This event handler will be used when the JSON deserializer can't deserializer something, unless settings specify it should be ignored.
		/// Basically all that means is that we'll log the error by default, and in the future we can use it to record settings, or something.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void HandleDeserializationError(object sender, ErrorEventArgs e)
		{
			LoggingWrapper.Error("Deserialization error", e.ErrorContext.Error);
			e.ErrorContext.Handled = true;
		}

		protected T Deserialize<T>() where T : class
		{
			try
			{
				return DeserializeObject<T>(this.SerializedObject);
			}
			catch (JsonException ex)
			{
				LoggingWrapper.Error($"Could not deserialize {typeof(T).FullName} with ID {this.InternalID} from the database", ex);
			}

			return null;
		}

		public static T DeserializeObject<T>(string json) where T : class
		{
			if (string.IsNullOrWhiteSpace(json)) { return null; }

			T result = null;

			result =
				SerializerAndCompressor.DecompressAndDeserialize(json, typeof(T), _deserializeWithType) as T;

			if (result != null)
				return result;

			return SerializerAndCompressor.DecompressAndDeserialize(json, typeof(T), _serializeWithoutType) as T;
		}

		public static object DeserializeObject(string json, Type T)
		{
			if (string.IsNullOrWhiteSpace(json)) { return null; }

			var result = SerializerAndCompressor.DecompressAndDeserialize(json, T, _deserializeWithType);

			if(result != null)
			{
				return result;
			}

			return SerializerAndCompressor.DecompressAndDeserialize(json, T, _serializeWithoutType);
		}
	}
}
