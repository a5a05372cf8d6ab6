/*
 * Assigns increasing long keys to object instances and maps in both directions. keyToObject maps a
 * key to its object. objectToKey maps a type's full name to an ArrayList of ObjectWrapper entries,
 * each pairing an instance with its key. Register and Unregister keep both tables in step, and
 * lookups by object compare references, not Equals.
 */
using System;
using System.Collections;

namespace Qualavio {
	public class InnerRegistry {
		private Hashtable keyToObject;
		private Hashtable objectToKey;
		/// <summary>
		/// Starts at 0 and is incremented before use, so the first key is 1; keys are not reused
		/// after Unregister.
		/// </summary>
		private long lastKey;

		//
		// One DotNetRegistry consists of two inner ones one for objects tohers for classes
		//

		public InnerRegistry () {
			keyToObject = new Hashtable();
			objectToKey = new Hashtable();
		}

		public string[] GetObjectList () {
			ArrayList result = new ArrayList();
			ICollection anAllCollection = objectToKey.Values;
			// Walks the lists grouped by type name, so entries of one type come out together.
			foreach(ArrayList anObjectVector in anAllCollection) {
				foreach(ObjectWrapper anObject in anObjectVector) {
					string anOidDescription = "<" + anObject.TheObject.GetType().FullName + ">" + anObject.TheKey.ToString();
					result.Add(anOidDescription);
				}
			}
			string[] arrayresult = new String[result.Count];
			for (int i = 0 ; i < result.Count ; i++)
				arrayresult[i] = (String) result[i];
			return arrayresult;
		}

		public string[] GetReverseObjectList () {
			ArrayList result = new ArrayList();
			ICollection objectsReferenced = keyToObject.Keys;
			foreach(long key in objectsReferenced) {
				string anOidDescription = "<" + keyToObject[key].GetType().FullName + ">" + key;
				result.Add(anOidDescription);
			}
			string[] arrayresult = new String[result.Count];
			for (int i = 0 ; i < result.Count ; i++)
				arrayresult[i] = (String) result[i];
			return arrayresult;
		}

		private long NewId () {
			return ++lastKey;
		}

		public long Register (Object anObject) {
			long resultkey;
			// A null argument throws here, through GetType.
			string classname = anObject.GetType().FullName;
			ArrayList anObjectVector = (ArrayList) objectToKey[classname];

			if (anObjectVector != null) {
				// Searches the type's list linearly; an instance already present keeps its old
				// key.
				ObjectWrapper wrapper = GetMatch (anObjectVector, anObject);
				if (wrapper == null) {
					resultkey = AddToLists (anObjectVector, anObject);
				} else {
					resultkey = wrapper.TheKey;
				}
			} else {
				ArrayList newObjectVector = new ArrayList();
				resultkey = AddToLists (newObjectVector, anObject);
				objectToKey.Add(classname, newObjectVector);
			}
			return resultkey;
		}

		private ObjectWrapper GetMatch (ArrayList theList, Object anObject) {
			foreach(ObjectWrapper anObjectWrapper in theList) {
				if (anObjectWrapper.SameInstance(anObject)) {
					return anObjectWrapper;
				}
			}
			return null;
		}

		private long AddToLists (ArrayList objects, object anObject) {
			long anObjectKey = NewId();
			ObjectWrapper wrapper = new ObjectWrapper(anObject, anObjectKey);
			objects.Add(wrapper);
			// Hashtable.Add throws on a duplicate key; NewId keeps every key unique.
			keyToObject.Add(anObjectKey, anObject);
			return anObjectKey;
		}

		public Object ObjectForReference (long objectId) {
			// The Hashtable indexer gives null for a missing key, so callers get null for unknown
			// ids.
			return keyToObject[objectId];
		}

		public bool Contains (long objectId) {
			return keyToObject.Contains(objectId);
		}

		public void Unregister (long objectId) {
			// Counter 1 times the whole call, and counters 10 to 70 time its separate steps.
			ManagedProfiler.Start(1);
			ManagedProfiler.Start(10);
			Object anObject = keyToObject[objectId];
			ManagedProfiler.Stop(10);
			ManagedProfiler.Start(20);
			// Unknown ids are ignored.
			if (anObject == null) {
				return;
			}

			string key = anObject.GetType().FullName;
			ManagedProfiler.Stop(20);
			ManagedProfiler.Start(30);
			ArrayList anObjectVector = (ArrayList) objectToKey[key];
			ManagedProfiler.Stop(30);
			ManagedProfiler.Start(40);
			int anIndex = GetIndex(anObjectVector, anObject);
			ManagedProfiler.Stop(40);
			ManagedProfiler.Start(50);
			
			if (anIndex >= 0 ) 
				anObjectVector.RemoveAt(anIndex);
			else
				throw new Exception("inconsitent registry error 2");
			ManagedProfiler.Stop(50);
			ManagedProfiler.Start(60);
			// Dropping the empty list lets Register create a fresh one the next time this type
			// appears.
			if (anObjectVector.Count == 0) { //the list is empty
				objectToKey.Remove(key);
			}
			ManagedProfiler.Stop(60);
			ManagedProfiler.Start(70);
			keyToObject.Remove(objectId);
			ManagedProfiler.Stop(70);
			ManagedProfiler.Stop(1);
		}

		private int GetIndex (ArrayList aList, Object anObject) {
			for (int i = 0; i < aList.Count; i++) {
				ObjectWrapper wrapper = (ObjectWrapper) aList[i];
				if (wrapper.SameInstance(anObject)) {
					return i;
				}
			}
			return -1;
		}




	}
}
