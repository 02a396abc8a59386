/*
 * Checks the string properties of X and EVENT against the way the code uses them.
 * EveryResourceResolves reads each static non-public string property of both classes by reflection
 * and fails, naming it, if any is null; it also requires RelIcon to be non-null.
 * ValuesFitTheirCallers takes each key=count pair in FORMAT_KEYS and requires the value's distinct
 * {n} placeholders to be exactly 0 to count-1. It then formats the value with that many arguments,
 * and checks a few values for the shape their readers expect.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TelnoRia.Properties;
using Xunit;

namespace TelnoRia.Tests {
	public class ResourcesTests {
		// Keys that the code passes to string.Format, with the number of arguments its callers pass.
		const string FORMAT_KEYS = "About=1 AddTo0=1 Change0=1 CharsetForFile=2 CharsetNotSupp=1 CharsetNotSupported=1 " +
			"ChildRefToNonExist=3 ChildRefToNotExistNotFound=2 ChildRefToNothing=2 ChildRefToNothingNotFound=1 " +
			"ConfDefUndo=1 DirNotExistCreate=1 EmptyFamRemoved=2 ErrConfWrite=1 ErrExportGedcom=1 ErrGedcomFile=1 " +
			"ErrInLine=2 ErrLoadNetFile=1 ErrorInSCHEMA=1 ErrorX=1 FamChildRefToNonExist=3 " +
			"FamChildRefToNotExistNotFound=2 FamChildRefToNothing=2 FamChildRefToNothingNotFound=1 " +
			"FamHusbRefToNonExist=3 FamHusbRefToNothing=2 FamWifeRefToNonExist=3 FamWifeRefToNothing=2 Families2=1 " +
			"FamsInFile=1 FamsOfPer=1 FamsRefToNotExistNotFound=2 FamsRefToNothingNotFound=1 FathMothAdded=3 " +
			"FileNotFound=1 FileReadErr=1 FileWriteErr=1 Format=1 HusbRefToNonExist=3 HusbRefToNotExistNotFound=2 " +
			"HusbRefToNothing=2 HusbRefToNothingNotFound=1 LoadNetFile=1 MembersOfFam=1 MissSpouseAdded=2 " +
			"NbrOfEmptyRemvd=1 Nbytes=1 NewTmplDef=1 NoHead=1 NotIdNorStdNorUser=1 NotNbrBegOfLine=1 NotStdNorUser=1 " +
			"OBJESkipped=1 OLevNonStdFound=2 OneMemFamRemoved=2 PersAndFamsInBranch=3 PersByThems=1 PersIn1Fam=1 " +
			"PersInFams=2 PersInFile=1 Persons2=1 RecordsReferTo=1 Remove0=1 RefToNotExist=7 RefToNothing=5 SharRecWithoutID=2 " +
			"SharedRecSameIdInClpbrd=3 SrchNoWhere=1 StdTagFoundNotInPlace=3 TemplFileErr=1 WarnFor=2 " +
			"WifeRefToNonExist=3 WifeRefToNotExistNotFound=2 WifeRefToNothing=2 WifeRefToNothingNotFound=1 " +
			"WrongFileVers=2 WrongTagToUser=2 YesReferers=1 ZeroLevTagToUser=2";

		[Fact]
		public void EveryResourceResolves() {
			var missing = typeof(X).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
				.Where(p => p.PropertyType == typeof(string) && p.GetValue(null) == null).Select(p => p.Name);
			Assert.Empty(missing);
			Assert.NotNull(X.RelIcon);
			Assert.Empty(typeof(EVENT).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
				.Where(p => p.PropertyType == typeof(string) && p.GetValue(null) == null).Select(p => p.Name));
		}

		[Fact]
		public void ValuesFitTheirCallers() {
			foreach (string kn in FORMAT_KEYS.Split(' ')) {
				string key = kn.Split('=')[0];
				int n = int.Parse(kn.Split('=')[1]);
				string val = X.ResourceManager.GetString(key, X.Culture);
				// Only plain {n} is matched, so forms such as {0:N} are not counted, and Distinct
				// makes a placeholder used twice count once.
				var used = Regex.Matches(val, @"\{(\d+)\}").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).Distinct();
				// For RefToNothing=5 the value must use exactly {0} to {4}. A gap such as {0},{2},
				// or an extra {5}, fails with the key as the message.
				Assert.True(used.OrderBy(i => i).SequenceEqual(Enumerable.Range(0, n)), key);
				// An array of n nulls: string.Format throws FormatException if the value has an
				// index of n or more or an unbalanced brace.
				string.Format(val, new object[n]);
			}
			// SearchDlg reads the places to search by position; ConfigEdit parses the number back.
			Assert.Equal(7, X.WherePer.Split(',').Length);
			Assert.Equal(3, X.WhereFam.Split(',').Length);
			Assert.StartsWith("{0} ", X.ConfDefUndo);
			Assert.False(string.IsNullOrEmpty(U.SPLIT_NAME(X._unknown_)[1]));
		}
	}
}
