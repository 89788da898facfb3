namespace Talrora.Social.Contacts
{
	/// <summary>
	/// A user the player can see (friend, clan mate, message sender). A contact is identified by its user id;
	/// Info is null until a ContactInfoRequest has fetched it.
	/// </summary>
	public class Contact
	{
		public Contact(string userId, BackingNetwork network)
		{
			UserId = userId;
			Network = network;
		}

		public string UserId { get; private set; }

		public BackingNetwork Network { get; private set; }

		public ContactInfo Info { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as Contact;
			return !ReferenceEquals(other, null) && other.UserId == UserId;
		}

		public override int GetHashCode()
		{
			return UserId == null ? 0 : UserId.GetHashCode();
		}

		public static bool operator ==(Contact a, Contact b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(Contact a, Contact b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			return UserId;
		}
	}
}
