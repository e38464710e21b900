// Stand-in for UnityEngine.JsonUtility (Unity's JSON serializer), on Newtonsoft.Json: public fields
// are filled, and as Unity's serializer does, no field of a serializable class type is left null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		// Unity stops serializing nested classes past this depth.
		const int MaxDepth = 10;

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldsResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			NullValueHandling = NullValueHandling.Ignore,
			MissingMemberHandling = MissingMemberHandling.Ignore
		};

		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
				return default(T);
			T result;
			try
			{
				// Unity rejects JSON whose top level is not an object; Newtonsoft here also
				// returns arrays and plain values.
				result = JsonConvert.DeserializeObject<T>(json, settings);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
			if (result != null)
				FillNulls(result, 0);
			return result;
		}

		// The fields Unity serializes: public ones and [SerializeField] private ones, neither static,
		// readonly nor [NonSerialized].
		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(flags | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || field.IsNotSerialized)
						continue;
					if (!field.IsPublic && !field.GetCustomAttributes(true).Any(a => a.GetType().Name == "SerializeField"))
						continue;
					fields.Add(field);
				}
			}
			return fields;
		}

		static bool IsUnityObject(Type type)
		{
			return typeof(Object).IsAssignableFrom(type);
		}

		// A class Unity would serialize inline, and so never leaves null.
		static bool IsSerializableClass(Type type)
		{
			return type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray
				&& type.IsSerializable && !IsUnityObject(type) && !typeof(Delegate).IsAssignableFrom(type)
				&& type.GetConstructor(Type.EmptyTypes) != null;
		}

		static void FillNulls(object target, int depth)
		{
			if (target == null || depth > MaxDepth)
				return;
			Type type = target.GetType();
			if (type.IsPrimitive || type == typeof(string) || type.IsEnum || IsUnityObject(type))
				return;
			if (target is IList list)
			{
				foreach (object element in list)
					FillNulls(element, depth + 1);
				return;
			}
			foreach (FieldInfo field in SerializedFields(type))
			{
				Type fieldType = field.FieldType;
				object value = field.GetValue(target);
				if (value == null)
				{
					if (fieldType.IsArray && fieldType.GetArrayRank() == 1)
						value = Array.CreateInstance(fieldType.GetElementType(), 0);
					else if (IsSerializableClass(fieldType) && depth < MaxDepth)
						value = Activator.CreateInstance(fieldType);
					else
						continue;
					field.SetValue(target, value);
				}
				if (fieldType.IsValueType && !fieldType.IsPrimitive && !fieldType.IsEnum && fieldType.IsSerializable)
				{
					// A struct is filled on a boxed copy, then stored back.
					FillNulls(value, depth + 1);
					field.SetValue(target, value);
				}
				else if (!fieldType.IsValueType)
				{
					FillNulls(value, depth + 1);
				}
			}
		}

		sealed class FieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				// Every listed field is filled, whatever its type: Unity skips fields of types it
				// cannot serialize, such as dictionaries and classes without [Serializable], which
				// Newtonsoft fills here.
				return SerializedFields(objectType).Cast<MemberInfo>().ToList();
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				return property;
			}
		}
	}
}
