// Stand-in for Easy Save 2 (ES2Types): ES2Type, how each kind of value is written and read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace ES2Types
{
	/// <summary>
	/// Encodes one type: numbers, bool, string, enums (as int), vectors, quaternions, colours,
	/// arrays, lists, dictionaries, Transform and Rigidbody2D, and any other struct or class by
	/// its public fields.
	/// </summary>
	public abstract class ES2Type
	{
		internal abstract void Write(BinaryWriter w, object value);
		internal abstract object Read(BinaryReader r);

		/// <summary>
		/// Reads the saved state into an existing object; only components support it.
		/// </summary>
		internal virtual void ReadInto(BinaryReader r, object target)
		{
			throw new NotSupportedException("Cannot read into an existing " + target.GetType());
		}

		static readonly Dictionary<Type, ES2Type> types = new Dictionary<Type, ES2Type>();

		internal static ES2Type For(Type t)
		{
			lock (types)
			{
				ES2Type found;
				if (!types.TryGetValue(t, out found))
				{
					found = Create(t);
					types[t] = found;
				}
				return found;
			}
		}

		internal static byte[] Encode(Type t, object value)
		{
			using (var ms = new MemoryStream())
			using (var w = new BinaryWriter(ms, Encoding.UTF8))
			{
				For(t).Write(w, value);
				w.Flush();
				return ms.ToArray();
			}
		}

		internal static object Decode(Type t, byte[] data)
		{
			using (var r = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
				return For(t).Read(r);
		}

		internal static void DecodeInto(byte[] data, object target)
		{
			using (var r = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
				For(target.GetType()).ReadInto(r, target);
		}

		/// <summary>
		/// The primitive a number was saved as, so it can be read back as another number type.
		/// </summary>
		internal static Type Primitive(string typeName)
		{
			foreach (var t in primitives)
			{
				if (t.FullName == typeName)
					return t;
			}
			return null;
		}

		static readonly Type[] primitives = { typeof(bool), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(char) };

		static ES2Type Create(Type t)
		{
			if (t == typeof(bool)) return new Simple(t, (w, v) => w.Write((bool)v), r => r.ReadBoolean());
			if (t == typeof(byte)) return new Simple(t, (w, v) => w.Write((byte)v), r => r.ReadByte());
			if (t == typeof(sbyte)) return new Simple(t, (w, v) => w.Write((sbyte)v), r => r.ReadSByte());
			if (t == typeof(short)) return new Simple(t, (w, v) => w.Write((short)v), r => r.ReadInt16());
			if (t == typeof(ushort)) return new Simple(t, (w, v) => w.Write((ushort)v), r => r.ReadUInt16());
			if (t == typeof(int)) return new Simple(t, (w, v) => w.Write((int)v), r => r.ReadInt32());
			if (t == typeof(uint)) return new Simple(t, (w, v) => w.Write((uint)v), r => r.ReadUInt32());
			if (t == typeof(long)) return new Simple(t, (w, v) => w.Write((long)v), r => r.ReadInt64());
			if (t == typeof(ulong)) return new Simple(t, (w, v) => w.Write((ulong)v), r => r.ReadUInt64());
			if (t == typeof(float)) return new Simple(t, (w, v) => w.Write((float)v), r => r.ReadSingle());
			if (t == typeof(double)) return new Simple(t, (w, v) => w.Write((double)v), r => r.ReadDouble());
			if (t == typeof(char)) return new Simple(t, (w, v) => w.Write((char)v), r => r.ReadChar());
			if (t == typeof(string)) return new Simple(t, (w, v) => { w.Write(v != null); if (v != null) w.Write((string)v); }, r => r.ReadBoolean() ? r.ReadString() : null);
			if (t.IsEnum) return new Simple(t, (w, v) => w.Write(Convert.ToInt32(v)), r => Enum.ToObject(t, r.ReadInt32()));
			if (t == typeof(Vector2)) return new Simple(t, (w, v) => { var x = (Vector2)v; w.Write(x.x); w.Write(x.y); }, r => new Vector2(r.ReadSingle(), r.ReadSingle()));
			if (t == typeof(Vector3)) return new Simple(t, (w, v) => WriteVector3(w, (Vector3)v), r => ReadVector3(r));
			if (t == typeof(Quaternion)) return new Simple(t, (w, v) => WriteQuaternion(w, (Quaternion)v), r => ReadQuaternion(r));
			if (t == typeof(Color)) return new Simple(t, (w, v) => { var c = (Color)v; w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(c.a); }, r => new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
			if (typeof(Transform).IsAssignableFrom(t)) return new TransformType();
			if (typeof(Rigidbody2D).IsAssignableFrom(t)) return new Rigidbody2DType();
			if (t == typeof(byte[])) return new Simple(t, (w, v) => { var b = (byte[])v; w.Write(b != null); if (b != null) { w.Write(b.Length); w.Write(b); } }, r => r.ReadBoolean() ? r.ReadBytes(r.ReadInt32()) : null); // same layout as other arrays, in one go
			if (t.IsArray && t.GetArrayRank() == 1) return new ItemsType(t, t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return new ItemsType(t, t.GetGenericArguments()[0]);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return new DictionaryType(t);
			if (typeof(UnityEngine.Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract)
				throw new NotSupportedException("ES2 cannot save values of type " + t);
			// Any other struct or class is saved here by its public fields, whereas Easy Save 2
			// saves a custom type only once an ES2Type has been made for it, and otherwise reports
			// the type as unsupported.
			return new FieldsType(t);
		}

		static void WriteVector3(BinaryWriter w, Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
		static Vector3 ReadVector3(BinaryReader r) { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
		static void WriteQuaternion(BinaryWriter w, Quaternion q) { w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
		static Quaternion ReadQuaternion(BinaryReader r) { return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }

		class Simple : ES2Type
		{
			readonly Action<BinaryWriter, object> write;
			readonly Func<BinaryReader, object> read;

			public Simple(Type t, Action<BinaryWriter, object> write, Func<BinaryReader, object> read)
			{
				this.write = write;
				this.read = read;
			}

			internal override void Write(BinaryWriter w, object value) { write(w, value); }
			internal override object Read(BinaryReader r) { return read(r); }
		}

		/// <summary>
		/// Local position, rotation and scale, read back into the object's own transform.
		/// </summary>
		class TransformType : ES2Type
		{
			internal override void Write(BinaryWriter w, object value)
			{
				var t = (Transform)value;
				WriteVector3(w, t.localPosition);
				WriteQuaternion(w, t.localRotation);
				WriteVector3(w, t.localScale);
			}

			internal override object Read(BinaryReader r)
			{
				throw new NotSupportedException("A Transform is read into an existing GameObject with ReadComponent");
			}

			internal override void ReadInto(BinaryReader r, object target)
			{
				var t = (Transform)target;
				t.localPosition = ReadVector3(r);
				t.localRotation = ReadQuaternion(r);
				t.localScale = ReadVector3(r);
			}
		}

		class Rigidbody2DType : ES2Type
		{
			internal override void Write(BinaryWriter w, object value)
			{
				var rb = (Rigidbody2D)value;
				w.Write(rb.velocity.x);
				w.Write(rb.velocity.y);
				w.Write(rb.angularVelocity);
			}

			internal override object Read(BinaryReader r)
			{
				throw new NotSupportedException("A Rigidbody2D is read into an existing GameObject with ReadComponent");
			}

			internal override void ReadInto(BinaryReader r, object target)
			{
				var rb = (Rigidbody2D)target;
				rb.velocity = new Vector2(r.ReadSingle(), r.ReadSingle());
				rb.angularVelocity = r.ReadSingle();
			}
		}

		/// <summary>
		/// An array or a list: a null flag, the count, then the elements; both use the same layout,
		/// so either can be read as the other.
		/// </summary>
		class ItemsType : ES2Type
		{
			readonly Type type;
			readonly Type element;

			public ItemsType(Type type, Type element)
			{
				this.type = type;
				this.element = element;
			}

			internal override void Write(BinaryWriter w, object value)
			{
				var items = (IList)value;
				w.Write(items != null);
				if (items == null)
					return;
				w.Write(items.Count);
				var itemType = For(element);
				foreach (var item in items)
					itemType.Write(w, item);
			}

			internal override object Read(BinaryReader r)
			{
				if (!r.ReadBoolean())
					return null;
				int n = r.ReadInt32();
				var items = type.IsArray ? Array.CreateInstance(element, n) : (IList)Activator.CreateInstance(type);
				var itemType = For(element);
				for (int i = 0; i < n; i++)
				{
					if (type.IsArray)
						items[i] = itemType.Read(r);
					else
						items.Add(itemType.Read(r));
				}
				return items;
			}
		}

		class DictionaryType : ES2Type
		{
			readonly Type dictType;
			readonly Type keyType;
			readonly Type valueType;

			public DictionaryType(Type dictType)
			{
				this.dictType = dictType;
				var args = dictType.GetGenericArguments();
				keyType = args[0];
				valueType = args[1];
			}

			internal override void Write(BinaryWriter w, object value)
			{
				var dict = (IDictionary)value;
				w.Write(dict != null);
				if (dict == null)
					return;
				w.Write(dict.Count);
				var keys = For(keyType);
				var values = For(valueType);
				foreach (DictionaryEntry kv in dict)
				{
					keys.Write(w, kv.Key);
					values.Write(w, kv.Value);
				}
			}

			internal override object Read(BinaryReader r)
			{
				if (!r.ReadBoolean())
					return null;
				int n = r.ReadInt32();
				var dict = (IDictionary)Activator.CreateInstance(dictType);
				var keys = For(keyType);
				var values = For(valueType);
				for (int i = 0; i < n; i++)
				{
					var key = keys.Read(r);
					dict[key] = values.Read(r);
				}
				return dict;
			}
		}

		/// <summary>
		/// Any other struct or class: its public instance fields by name, each length-prefixed so
		/// a field that no longer exists is skipped. Fields holding engine objects are not saved.
		/// </summary>
		class FieldsType : ES2Type
		{
			readonly Type type;
			readonly List<FieldInfo> fields = new List<FieldInfo>();

			public FieldsType(Type type)
			{
				this.type = type;
				foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					fields.Add(f);
				}
			}

			internal override void Write(BinaryWriter w, object value)
			{
				bool present = value != null;
				if (!type.IsValueType)
					w.Write(present);
				if (!present)
					return;
				w.Write(fields.Count);
				foreach (var f in fields)
				{
					w.Write(f.Name);
					var data = Encode(f.FieldType, f.GetValue(value));
					w.Write(data.Length);
					w.Write(data);
				}
			}

			internal override object Read(BinaryReader r)
			{
				if (!type.IsValueType && !r.ReadBoolean())
					return null;
				object value = type.GetConstructor(Type.EmptyTypes) != null || type.IsValueType
					? Activator.CreateInstance(type)
					: RuntimeHelpers.GetUninitializedObject(type);
				int n = r.ReadInt32();
				for (int i = 0; i < n; i++)
				{
					string name = r.ReadString();
					var data = r.ReadBytes(r.ReadInt32());
					var f = fields.Find(x => x.Name == name);
					if (f != null)
						f.SetValue(value, Decode(f.FieldType, data));
				}
				return value;
			}
		}
	}
}
