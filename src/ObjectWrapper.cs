/*
 * Pairs a registered instance with its key so that InnerRegistry can find an entry by object
 * identity. SameInstance uses reference equality and returns false when the stored object is null.
 */
namespace Qualavio {
	internal class ObjectWrapper {
		private object theObject;
		private long theKey;

		public object TheObject { get {return theObject;} set{ theObject = value;} }
		public  long TheKey { get {return theKey;} set{ theKey = value;} }

		public bool SameInstance (object anObject) {
			if (theObject == null)
				return false;
			return object.ReferenceEquals(theObject, anObject);
		}

		public ObjectWrapper(object anObject, long anId) {
			theObject = anObject;
			theKey = anId;
		}
	}
}
