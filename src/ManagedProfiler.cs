/*
 * Collects call counts and elapsed time for 100 numbered counters held in a static array.
 * Initialize must run before Start or Stop, and an index outside 0–99 throws. Each Stop adds the
 * time since the latest Start of the same counter, and DumpResults writes the totals to
 * profile.txt in the working directory.
 */
using System;
using System.IO;

namespace Qualavio {
	public class ManagedProfiler {

		private const int AnzCounters = 100;
		private static ManagedProfiler[] instances;

		private long invocationCount;
		private long totalTime;
		private long startTime;

		public static void Initialize() {
			instances = new ManagedProfiler[AnzCounters];
			for (int i = 0; i < AnzCounters; i++) {
				instances[i] = new ManagedProfiler();
			}
			Start(99);
			// Counter 99 times this fixed number of empty Start and Stop pairs on counter 98.
			for (int i = 0; i < 131056; i++) {
				Start(98);
				Stop(98);
			}
			Stop(99);
		}

		private ManagedProfiler() {
			invocationCount = 0;
			totalTime = 0;
		}

		private void Start() {
			startTime = DateTime.Now.Ticks;
			invocationCount++;
		}

		private void Stop() {
			totalTime += DateTime.Now.Ticks - startTime;
		}


		public static void Start(int n) {
			instances[n].Start();
		}

		public static void Stop(int n) {
			instances[n].Stop();
		}

		public static void DumpResults() {
			StreamWriter aFile = new StreamWriter("profile.txt");
			for (int i = 0; i < AnzCounters; i++) {
				if (instances[i].invocationCount > 0) {
					// DateTime ticks are 100 nanoseconds, so dividing by 1e7 gives seconds; only
					// counters that were started at least once are written.
					aFile.WriteLine("{0} {1} {2}", i, instances[i].invocationCount, instances[i].totalTime/1e7);
				}
			}
			aFile.Close();
		}

	}
}
