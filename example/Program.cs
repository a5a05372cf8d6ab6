// Plays the caller on the other side of the bridge, which is not part of this project: it sends a few
// values over as wire strings, reads them back, confirms the object it was handed and releases it.
using System;
using Qualavio;

DotNETRegistry registry = DotNETRegistry.Current();
DotNETMarshaller marshaller = new DotNETMarshaller(registry);

string aWire = "";
foreach (object aValue in new object[] { 42, "hello", true, DayOfWeek.Friday, new Version(1, 2) }) {
	aWire = marshaller.ObjectToString(aValue);
	Console.WriteLine("{0,-8} read back as {1}", aWire, marshaller.StringToObject(aWire));
}

// The object went over as tag 42 and its id; the other side confirms that id once it holds it.
string anId = aWire.Substring(2);
registry.ConfirmRegistration(anId);
Console.WriteLine("objects: " + string.Join(" ", registry.GetObjectList()));
registry.Unregister(anId);
Console.WriteLine("after release: " + string.Join(" ", registry.GetObjectList()));
