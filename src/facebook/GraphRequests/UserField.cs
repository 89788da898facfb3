namespace Talrora.Social.Facebook
{
    /// <summary>   A user facing feild from Facebook graph. </summary>
    public class UserField
    {
        /// <summary>   Construct a new UserField instance. </summary>
        /// <param name="name">         The name. </param>
        /// <param name="permission">   The permission. </param>
        public UserField(string name, string permission = "public_profile")
        {
            // Name goes into the Graph "fields" list.
            Name = name;
            // Compared with the granted permissions to decide whether the field is requested.
            // Defaults to "public_profile".
            Permission = permission;
        }

        /// <summary>   Gets or sets the name. </summary>
        /// <value> The name. </value>
        public string Name { get; set; }

        /// <summary>   Gets or sets the permission. </summary>
        /// <value> The permission. </value>
        public string Permission { get; set; }
    }
}
