// Stand-in for the macOS Security framework: SecKeyChain, holding only the members this program calls.
// The keychain keeps its items for real, keyed by kind, service and account, in a file in the home
// folder (~/Library/Keychains/keychain-items.json, readable by the user only), so a value saved is read back
// by later runs. A query matches the items whose attributes equal those set in the query.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Foundation;

namespace Security
{
	public static class SecKeyChain
	{
		sealed class Item
		{
			public SecKind Kind { get; set; }
			public string Service { get; set; }
			public string Account { get; set; }
			public string Label { get; set; }
			public byte [] Value { get; set; }
		}

		static readonly object gate = new object ();
		static List<Item> items;

		static string FilePath => Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), "Library", "Keychains", "keychain-items.json");

		public static SecStatusCode Add (SecRecord record)
		{
			if (record == null)
				return SecStatusCode.Param;
			lock (gate) {
				var list = Load ();
				if (list.Any (i => i.Kind == record.Kind && i.Service == record.Service && i.Account == record.Account))
					return SecStatusCode.DuplicateItem;
				list.Add (new Item {
					Kind = record.Kind,
					Service = record.Service,
					Account = record.Account,
					Label = record.Label,
					Value = record.ValueData?.ToArray (),
				});
				Save (list);
				return SecStatusCode.Success;
			}
		}

		public static SecRecord QueryAsRecord (SecRecord query, out SecStatusCode result)
		{
			if (query == null) {
				result = SecStatusCode.Param;
				return null;
			}
			lock (gate) {
				var item = Load ().FirstOrDefault (i => Matches (i, query));
				if (item == null) {
					result = SecStatusCode.ItemNotFound;
					return null;
				}
				result = SecStatusCode.Success;
				return new SecRecord (item.Kind) {
					Service = item.Service,
					Account = item.Account,
					Label = item.Label,
					ValueData = item.Value == null ? null : NSData.FromArray (item.Value),
				};
			}
		}

		// Sets the attributes and value given in attributesToUpdate on every item the query matches.
		public static SecStatusCode Update (SecRecord query, SecRecord attributesToUpdate)
		{
			if (query == null || attributesToUpdate == null)
				return SecStatusCode.Param;
			lock (gate) {
				var list = Load ();
				var found = list.Where (i => Matches (i, query)).ToList ();
				if (found.Count == 0)
					return SecStatusCode.ItemNotFound;
				foreach (var i in found) {
					if (attributesToUpdate.Service != null)
						i.Service = attributesToUpdate.Service;
					if (attributesToUpdate.Account != null)
						i.Account = attributesToUpdate.Account;
					if (attributesToUpdate.Label != null)
						i.Label = attributesToUpdate.Label;
					if (attributesToUpdate.ValueData != null)
						i.Value = attributesToUpdate.ValueData.ToArray ();
				}
				Save (list);
				return SecStatusCode.Success;
			}
		}

		public static SecStatusCode Remove (SecRecord record)
		{
			if (record == null)
				return SecStatusCode.Param;
			lock (gate) {
				var list = Load ();
				if (list.RemoveAll (i => Matches (i, record)) == 0)
					return SecStatusCode.ItemNotFound;
				Save (list);
				return SecStatusCode.Success;
			}
		}

		static bool Matches (Item i, SecRecord q) =>
			i.Kind == q.Kind
			&& (q.Service == null || q.Service == i.Service)
			&& (q.Account == null || q.Account == i.Account)
			&& (q.Label == null || q.Label == i.Label);

		static List<Item> Load ()
		{
			if (items != null)
				return items;
			items = new List<Item> ();
			try {
				if (File.Exists (FilePath))
					items = JsonSerializer.Deserialize<List<Item>> (File.ReadAllText (FilePath)) ?? new List<Item> ();
			} catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException) {
				Console.Error.WriteLine ($"Keychain: cannot read {FilePath}: {ex.Message}");
			}
			return items;
		}

		static void Save (List<Item> list)
		{
			try {
				Directory.CreateDirectory (Path.GetDirectoryName (FilePath));
				var tmp = FilePath + ".tmp";
				File.WriteAllText (tmp, JsonSerializer.Serialize (list));
				if (!OperatingSystem.IsWindows ())
					File.SetUnixFileMode (tmp, UnixFileMode.UserRead | UnixFileMode.UserWrite);
				File.Move (tmp, FilePath, true);
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
				Console.Error.WriteLine ($"Keychain: cannot write {FilePath}: {ex.Message}");
			}
		}
	}
}
