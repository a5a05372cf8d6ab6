/*
 * Times counter 5 through two Start and Stop pairs, dumps the results to profile.txt and checks
 * that each line begins with a counter and its count, that an unused counter is left out and that
 * out-of-range counters throw.
 */
using System;
using System.IO;
using Xunit;

namespace Qualavio.Tests {
	public class ProfilerTests {
		[Fact]
		public void ProfilerCountsEachCounterUsed () {
			ManagedProfiler.Initialize();
			ManagedProfiler.Start(5);
			ManagedProfiler.Stop(5);
			ManagedProfiler.Start(5);
			ManagedProfiler.Stop(5);
			ManagedProfiler.DumpResults();
			string[] aList = File.ReadAllLines("profile.txt");
			Assert.Single(aList, each => each.StartsWith("5 2 "));
			Assert.Single(aList, each => each.StartsWith("98 131056 "));
			Assert.DoesNotContain(aList, each => each.StartsWith("6 "));
			Assert.Throws<IndexOutOfRangeException>(() => ManagedProfiler.Start(100));
			Assert.Throws<IndexOutOfRangeException>(() => ManagedProfiler.Stop(-1));
		}
	}
}
