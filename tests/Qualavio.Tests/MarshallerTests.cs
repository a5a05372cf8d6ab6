/*
 * Checks that DotNETMarshaller writes each value as a two-digit type tag followed by its text, and
 * that StringToObject reads it back to an equal value of the same type. An object without a tag of
 * its own, here a bare object, is registered with the shared registry and sent as tag 42 plus its
 * id.
 */
using System;
using System.Globalization;
using Xunit;

namespace Qualavio.Tests {
	public class MarshallerTests {
		private DotNETRegistry registry = DotNETRegistry.Current();
		private DotNETMarshaller marshaller = new DotNETMarshaller(DotNETRegistry.Current());

		// Each value with its wire string; the enum's class id is filled in by Wire.
		private static readonly object[] values = { null, (byte) 1, (sbyte) -2, (short) -3, (ushort) 4, -5, 6u, -7L, 8UL,
			1.5f, 2.5, 'c', "abc", true, false, 3.25m, DayOfWeek.Tuesday };
		private static readonly string[] wires = { "00", "011", "02-2", "03-3", "044", "05-5", "066", "07-7", "088",
			"091.5", "102.5", "11c", "12abc", "13T", "13F", "143.25", "15{0}:2" };

		/// <summary>
		/// Any DayOfWeek member yields the same class id, so Monday's fills the slot for Tuesday,
		/// whose underlying value 2 follows the colon.
		/// </summary>
		private string Wire (int i) {
			return string.Format(wires[i], registry.GetClassId(DayOfWeek.Monday));
		}

		[Fact]
		public void EncodeTagsEachValue () {
			for (int i = 0; i < values.Length; i++)
				Assert.Equal(Wire(i), marshaller.ObjectToString(values[i]));

			object anObject = new object();
			string aWire = marshaller.ObjectToString(anObject);
			Assert.StartsWith("42", aWire);
			Assert.Same(anObject, registry.ObjectForReference(aWire.Substring(2)));
		}

		[Fact]
		public void EncodeKeepsTheDecimalPointUnderAnotherCulture () {
			CultureInfo aCulture = CultureInfo.CurrentCulture;
			// Under de-DE, 2.5 would be written as 2,5, yet the wire keeps the point; finally
			// restores the culture so later tests are unaffected.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try {
				Assert.Equal("102.5", marshaller.ObjectToString(2.5));
				Assert.Equal("143.25", marshaller.ObjectToString(3.25m));
				Assert.Equal(3.25m, marshaller.StringToObject("143.25"));
			} finally {
				CultureInfo.CurrentCulture = aCulture;
			}
		}

		[Fact]
		public void DecodeReadsEachTagBack () {
			for (int i = 0; i < values.Length; i++) {
				object aValue = marshaller.StringToObject(Wire(i));
				Assert.Equal(values[i], aValue);
				Assert.Equal(values[i]?.GetType(), aValue?.GetType());
			}

			object anObject = new object();
			string anId = marshaller.ObjectToString(anObject).Substring(2);
			Assert.Same(anObject, marshaller.StringToObject("42" + anId));
			// Tag 99, which no value in the table uses, still resolves the id to the same object,
			// while an id never issued decodes to null.
			Assert.Same(anObject, marshaller.StringToObject("99" + anId));
			Assert.Null(marshaller.StringToObject("42" + long.MaxValue));
		}

		[Fact]
		public void DecodeThrowsOnInputShorterThanItsTag () {
			Assert.Throws<ArgumentOutOfRangeException>(() => marshaller.StringToObject(""));
			// Tag 11 with nothing after it leaves no character to read.
			Assert.Throws<IndexOutOfRangeException>(() => marshaller.StringToObject("11"));
		}
	}
}
