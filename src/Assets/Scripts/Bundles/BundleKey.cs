// Names a bundle: its type, its key and an optional subtype (e.g. "ICN" for an item's icon, "MDA_F" for female media).
// Serialized as "Type:InnerKey[:Subtype]".
using System;
using UnityEngine;

namespace Bundles
{
	[Serializable]
	public class BundleKey
	{
		private const char Separator = ':';

		[SerializeField] private BundleType type;
		[SerializeField] private string innerKey;
		[SerializeField] private string subtype;

		public BundleKey(BundleType type, string innerKey, string subtype = null)
		{
			this.type = type;
			this.innerKey = innerKey;
			// An empty subtype is stored as null, so a key built with "" and one built with null
			// serialize, compare and hash the same.
			this.subtype = string.IsNullOrEmpty(subtype) ? null : subtype;
		}

		public BundleType Type { get { return type; } }
		public string InnerKey { get { return innerKey; } }
		/// <summary>
		/// The serialized field can still hold an empty string after deserialization, so it is
		/// normalized to null here too, and the members below read Subtype rather than the field.
		/// </summary>
		public string Subtype { get { return string.IsNullOrEmpty(subtype) ? null : subtype; } }

		public string ToSerializableString()
		{
			return Subtype == null ? type.ToString() + Separator + innerKey : type.ToString() + Separator + innerKey + Separator + Subtype;
		}

		public static BundleKey FromSerializableString(string text)
		{
			if (string.IsNullOrEmpty(text))
				return null;
			// The count of 3 keeps any further separators inside the subtype; "Npc:bob:ICN" gives
			// Npc, bob and ICN, while "Npc" alone gives one part and is rejected below.
			string[] parts = text.Split(new[] { Separator }, 3);
			BundleType parsedType;
			// The type name matches BundleType ignoring case.
			if (parts.Length < 2 || !Enum.TryParse(parts[0], true, out parsedType))
			{
				Debug.LogWarning("[BundleKey] Not a bundle key: \"" + text + "\"");
				return null;
			}
			return new BundleKey(parsedType, parts[1], parts.Length > 2 ? parts[2] : null);
		}

		public override bool Equals(object obj)
		{
			BundleKey other = obj as BundleKey;
			// Subtype is compared rather than the field, so a stored empty string equals null.
			return other != null && other.type == type && other.innerKey == innerKey && other.Subtype == Subtype;
		}

		public override int GetHashCode()
		{
			// Hashes the same normalized values Equals compares, so keys that are equal hash
			// alike.
			return ((int)type * 397) ^ (innerKey ?? "").GetHashCode() ^ ((Subtype ?? "").GetHashCode() * 31);
		}

		public override string ToString()
		{
			return ToSerializableString();
		}
	}
}
