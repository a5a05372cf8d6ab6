/*
 * Hands out numeric ids for .NET objects sent to Smalltalk and converts values to and from tagged
 * strings. DotNETRegistry is a lazily created single instance that holds two InnerRegistry tables,
 * one for exported objects and one for their types. It also keeps a list of ids that were issued
 * but not yet confirmed. DotNETMarshaller turns primitives into a two-digit tag plus text, and any
 * other object into tag 42 plus a registry id. It reverses this through the same registry.
 */
using System;
using System.Collections.Generic;

namespace Qualavio {
	//
	// Registry to provide update and garbage collection for all objects that where
	// exported to vw.
	//

	// Class to keep track of all orefs that where send to Smalltalk.
	// We need to keep track of them to prevent that they are garbage collected in .net
	public class DotNETRegistry {
		/// <summary>
		/// Created on the first call to Current; the constructor also resets every profiler counter
		/// through ManagedProfiler.Initialize.
		/// </summary>
		private static DotNETRegistry current;

		private InnerRegistry objects;
		private InnerRegistry classes;
		/// <summary>
		/// Ids returned by Register or RegisterObject stay here until ConfirmRegistration removes
		/// them, and while an id is listed Unregister leaves its object in place. Registering the
		/// same object twice adds its id twice, so it takes two confirmations to clear.
		/// </summary>
		private List<long> waitList;

		public static DotNETRegistry Current () {
			if (current == null)
				current = new DotNETRegistry();
			return current;
		}

		private DotNETRegistry () {
			objects = new InnerRegistry();
			classes = new InnerRegistry();
			waitList = new List<long>();
			ManagedProfiler.Initialize();
		}

		public string[] GetObjectList () {
			// Writes profile.txt as a side effect before listing the entries.
			ManagedProfiler.DumpResults();
			return objects.GetObjectList();
		}

		public string[] GetReverseObjectList () {
			return objects.GetReverseObjectList();
		}

		public string Register (Object anObject) {
			// The same instance always gets back the same id, because InnerRegistry matches by
			// reference.
			long oid = objects.Register(anObject);
			waitList.Add(oid);
			return oid.ToString();
		}

		public long RegisterObject (Object anObject) {
			long oid = objects.Register(anObject);
			waitList.Add(oid);
			return oid;
		}

		public void ConfirmRegistration (string objectId) {
			long oid = IdFromString(objectId);
			ConfirmRegistration(oid);
		}

		public void ConfirmRegistration (long objectId) {
			waitList.Remove(objectId);
		}

		public long GetClassId (Object anObject) {
			// Class ids come from a counter separate from object ids, so a class id and an object
			// id may share a number.
			return (classes.Register(anObject.GetType()));
		}

		public long GetClassIdOfClassObjectWithId (long objectId) {
			// Looks up the object stored under objectId and registers it in the classes table. An
			// exported Type object therefore gets the same class id that GetClassId gives for its
			// instances, since both look up the one Type instance by reference.
			return classes.Register(objects.ObjectForReference(objectId));
		}

		public Object ObjectForReference (string objectId) {
			long oid = IdFromString(objectId);
			return objects.ObjectForReference(oid);
		}

		public Object ObjectForReference (long objectId) {
			return objects.ObjectForReference(objectId);
		}

		private long IdFromString (string objectId) {
			// Non-numeric text throws a FormatException, and text beyond the long range throws an
			// OverflowException.
			return long.Parse(objectId);
		}

		private bool Contains (string objectId) {
			long oid = IdFromString(objectId);
			return objects.Contains(oid);
		}

		public void Unregister (string objectId) {
			Unregister(IdFromString(objectId));
		}

		public void Unregister (long objectId) {
			// Pending ids are ignored, so an object the other side has not yet confirmed stays
			// registered; ids unknown to InnerRegistry are ignored there too.
			if (waitList.Contains(objectId))
				return;
			objects.Unregister(objectId);
		}

		public string GetTypeForReference (string objectId) {
			object res = ObjectForReference(objectId);
			if (res != null ) {
				return res.GetType().FullName;
			}
			// Gives an empty string, not null, when no object is registered under the id.
			return "";
		}

		public string GetTypeForReference (long objectId) {
			object res = ObjectForReference(objectId);
			if (res != null ) {
				return res.GetType().FullName;
			}
			return "";
		}

		public long GetTypeIdForReference (long objectId) {
			object res = ObjectForReference(objectId);
			if (res != null ) {
				return GetClassId(res);
			}
			// 0 means no object; InnerRegistry never issues 0 because its keys start at 1.
			return 0;
		}

		public Type GetTypeObjectForClassId (long classId) {
			// Gives null for a class id that was never issued.
			return (Type) classes.ObjectForReference(classId);
		}

		public string GetTypeStringForClassId (long classId) {
			Type atype = (Type) classes.ObjectForReference(classId);
			if (atype != null)
				return atype.FullName;
			return "";
		}


	}

	public class DotNETMarshaller {

		DotNETRegistry registry;

		public DotNETMarshaller (DotNETRegistry reg) {
			registry = reg;
		}

		
		/// <summary>
		/// Picks the tag by the simple Name of the runtime type. For example, null becomes "00",
		/// Int32 5 becomes "055" and true becomes "13T".
		/// </summary>
		public string ObjectToString (object data) {
			if (data == null)
				return "00";
			// A fixed en-US culture and the "R" format keep floating values dot-separated and
			// round-trippable on any machine culture; StringToObject parses with the same culture.
			System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
			string typeName = data.GetType().Name;
			if (typeName == "Byte") // 01
				return "01" + ((Byte) data).ToString();
			if (typeName == "SByte") // 02
				return "02" + ((sbyte) data).ToString();
			if (typeName == "Int16") // 03
				return "03" + ((Int16) data).ToString();
			if (typeName == "UInt16") // 04
				return "04" + ((UInt16) data).ToString();
			if (typeName == "Int32") // 05
				return "05" + ((Int32) data).ToString();
			if (typeName == "UInt32") // 06
				return "06" + ((UInt32) data).ToString();
			if (typeName == "Int64") // 07
				return "07" + ((Int64) data).ToString();
			if (typeName == "UInt64") // 08
				return "08" + ((UInt64) data).ToString();
			if (typeName == "Single") // 09
				return "09" + ((Single) data).ToString("R", culture);
			if (typeName == "Double") // 10
				return "10" + ((double) data).ToString("R", culture);
			if (typeName == "Char") // 11
				return "11" + ((Char) data).ToString();
			if (typeName == "String") // 12
				return "12" + ((String) data);
			if (typeName == "Boolean") { // 13
				bool b = (bool) data;
				if (b)
					return "13T";
				else
					return "13F";
			}
			if (typeName == "Decimal") // 14
				return "14" + ((Decimal) data).ToString(culture);
			// Carries the class id of the enum's type and its numeric value: a value of 2 whose
			// type has class id 3 becomes "153:2".
			if (data.GetType().IsEnum) { // 15
				Enum en = (Enum) data;
				return "15" + registry.GetClassId(data).ToString()+ ":" + en.ToString("d");
			}
			// Any other object is kept here and sent only as its id under tag 42, e.g. id 17
			// becomes "4217".
			// make sure someone catches this object later
			return "42" + registry.Register(data);
		}

		public Object StringToObject (string data) {
			System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
			// The first two characters are always the tag; input shorter than two characters
			// throws.
			int argType = Int32.Parse(data.Substring(0,2));
			switch (argType) {
				case 0 : // nil
					return null;
				case 1 : // Byte
					return Byte.Parse(data.Substring(2, (data.Length -2)));
				case 2 : // int8
					return SByte.Parse(data.Substring(2, (data.Length -2)));
				case 3 : // Int16
					return Int16.Parse(data.Substring(2, (data.Length -2)));
				case 4 : // UInt16
					return UInt16.Parse(data.Substring(2, (data.Length -2)));
				case 5 : // int32
					return Int32.Parse(data.Substring(2, (data.Length -2)));
				case 6 : // UInt32
					return UInt32.Parse(data.Substring(2, (data.Length -2)));
				case 7 : // int64
					return Int64.Parse(data.Substring(2, (data.Length -2)));
				case 8 : //  UInt64
					return UInt64.Parse(data.Substring(2, (data.Length -2)));
				case 9 : // float
					return float.Parse(data.Substring(2, (data.Length -2)), culture);
				case 10: // Double
					return Double.Parse(data.Substring(2, (data.Length -2)), culture);
				case 11: // Char
					// Only the single character after the tag is used.
					return data[2];
				case 12: // string
					return data.Substring(2, (data.Length -2));
				case 13: // Bool
					// Any character other than T, including F, gives false.
					return (data.Substring(2, 1) == "T");
				case 14: // Decimal
					return Decimal.Parse(data.Substring(2, (data.Length -2)), culture);
				case 15: // Enumeration
					int ix = data.IndexOf(':');
					// The class id is the text between the tag and the colon. Both the id and the
					// value are parsed as Int32, and the Type must already be in the classes
					// table, as ObjectToString puts it there.
					Type type = registry.GetTypeObjectForClassId(Int32.Parse(data.Substring(2, (ix -2))));
					return Enum.ToObject(type, Int32.Parse(data.Substring(ix+1)));
				default:
					// Every tag outside 0–15, such as 42, is read as an object id: "4217" returns
					// the object registered as 17, or null if there is none.
					return registry.ObjectForReference(data.Substring(2, (data.Length -2)));
			}
		}

	}
}
