/*
 * Exercises DotNETRegistry, which hands each exported object a numeric id, looks it up by that id
 * given as a long or as a string, and maps each type to a class id. Release is counted against
 * confirmations: an object stays reachable until Unregister follows as many ConfirmRegistration
 * calls as it had registrations. The object lists name each live entry as its type in angle
 * brackets followed by its id.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// The registry is a process-wide singleton and the profiler is static, so no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Qualavio.Tests {
	public class RegistryTests {
		/// <summary>
		/// An id taken to be never issued; lookups on it give null, an empty string or 0 rather
		/// than throwing.
		/// </summary>
		private const long Unknown = long.MaxValue;
		private DotNETRegistry registry = DotNETRegistry.Current();

		/// <summary>
		/// One registration with its one confirmation, so a later Unregister can drop the object.
		/// </summary>
		private long Exported (object anObject) {
			long anId = registry.RegisterObject(anObject);
			registry.ConfirmRegistration(anId);
			return anId;
		}

		[Fact]
		public void ExportGivesOneIdPerInstance () {
			Version aVersion = new Version(1, 2);
			string anId = registry.Register(aVersion);
			Assert.Equal(long.Parse(anId), registry.RegisterObject(aVersion));
			// Ids follow the instance, not its value: the two Version(1, 2) objects are equal yet
			// get different ids.
			Assert.NotEqual(anId, registry.Register(new Version(1, 2)));
			Assert.Same(aVersion, registry.ObjectForReference(anId));
			Assert.Same(aVersion, registry.ObjectForReference(long.Parse(anId)));
			Assert.Null(registry.ObjectForReference(Unknown));
			Assert.Null(registry.ObjectForReference(Unknown.ToString()));
		}

		[Fact]
		public void WaitListKeepsAnIdUntilEachRegistrationIsConfirmed () {
			// The steps are: Register then Unregister keeps it; Register, Confirm, Unregister
			// keeps it; a second Confirm then Unregister drops it. So two registrations need two
			// confirmations.
			object anObject = new object();
			string anId = registry.Register(anObject);
			registry.Unregister(anId);
			Assert.Same(anObject, registry.ObjectForReference(anId));

			registry.Register(anObject);
			registry.ConfirmRegistration(anId);
			registry.Unregister(anId);
			Assert.Same(anObject, registry.ObjectForReference(anId));

			registry.ConfirmRegistration(long.Parse(anId));
			registry.Unregister(anId);
			Assert.Null(registry.ObjectForReference(anId));
		}

		[Fact]
		public void ReleaseDropsTheObjectFromLookupAndBothLists () {
			Version aFirst = new Version(3, 4);
			Version aSecond = new Version(3, 4);
			long aFirstId = Exported(aFirst);
			long aSecondId = Exported(aSecond);

			registry.Unregister(aSecondId.ToString());
			Assert.Null(registry.ObjectForReference(aSecondId));
			Assert.DoesNotContain("<System.Version>" + aSecondId, registry.GetObjectList());
			Assert.DoesNotContain("<System.Version>" + aSecondId, registry.GetReverseObjectList());
			// The other object of the same type stays.
			Assert.Same(aFirst, registry.ObjectForReference(aFirstId));
			Assert.Contains("<System.Version>" + aFirstId, registry.GetObjectList());

			registry.Unregister(aFirstId);
			Assert.Null(registry.ObjectForReference(aFirstId));
			Assert.DoesNotContain("<System.Version>" + aFirstId, registry.GetReverseObjectList());

			// Releasing an id already gone or never issued is ignored, but a string that is not a
			// number throws.
			registry.Unregister(aFirstId);
			registry.Unregister(Unknown);
			Assert.Throws<FormatException>(() => registry.Unregister("x1"));
		}

		[Fact]
		public void TypesAreKeptUnderClassIds () {
			Uri anUri = new Uri("http://localhost/");
			long anId = Exported(anUri);
			Assert.Equal("System.Uri", registry.GetTypeForReference(anId));
			Assert.Equal("System.Uri", registry.GetTypeForReference(anId.ToString()));
			Assert.Equal("", registry.GetTypeForReference(Unknown));
			Assert.Equal("", registry.GetTypeForReference(Unknown.ToString()));

			long aClassId = registry.GetClassId(anUri);
			Assert.Equal(aClassId, registry.GetTypeIdForReference(anId));
			Assert.Equal(0, registry.GetTypeIdForReference(Unknown));
			Assert.Equal("System.Uri", registry.GetTypeStringForClassId(aClassId));
			Assert.Same(typeof(Uri), registry.GetTypeObjectForClassId(aClassId));
			Assert.Equal("", registry.GetTypeStringForClassId(Unknown));
			Assert.Null(registry.GetTypeObjectForClassId(Unknown));

			// Exporting the Type object itself maps back to the class id its instances carry.
			Assert.Equal(aClassId, registry.GetClassIdOfClassObjectWithId(Exported(typeof(Uri))));
		}

		[Fact]
		public void ListingNamesEachLiveObjectAndWritesTheProfile () {
			long anId = Exported(new Version(5, 6));
			// Deleting the file first shows that listing the objects writes the profile; the
			// reverse list holds the same entries in any order.
			File.Delete("profile.txt");
			string[] aList = registry.GetObjectList();
			Assert.True(File.Exists("profile.txt"));
			Assert.Contains("<System.Version>" + anId, aList);
			Assert.Equal(aList.OrderBy(each => each), registry.GetReverseObjectList().OrderBy(each => each));
		}
	}
}
