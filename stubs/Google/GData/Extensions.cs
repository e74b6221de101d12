// Stand-in for the client library of the online contacts service (not served): the parts of a contact entry (name,
// organization, e-mail, instant messaging, phone, postal address). Plain data, stored in the account file on this
// machine (see GoogleAccount).
namespace Google.GData.Extensions
{
    /// <summary>
    /// A contact's name.
    /// </summary>
    public class Name
    {
        /// <summary>Gets or sets the full name.</summary>
        public string FullName { get; set; }

        /// <summary>Gets or sets the family name.</summary>
        public string FamilyName { get; set; }

        /// <summary>Gets or sets the given name.</summary>
        public string GivenName { get; set; }

        /// <summary>Gets or sets the prefix.</summary>
        public string NamePrefix { get; set; }

        /// <summary>Gets or sets the suffix.</summary>
        public string NameSuffix { get; set; }

        /// <summary>Gets or sets how the family name sounds.</summary>
        public string FamilyNamePhonetics { get; set; }

        /// <summary>Gets or sets how the given name sounds.</summary>
        public string GivenNamePhonetics { get; set; }
    }

    /// <summary>
    /// An organization.
    /// </summary>
    public class Organization
    {
        /// <summary>Gets or sets the department.</summary>
        public string Department { get; set; }

        /// <summary>Gets or sets the job description.</summary>
        public string JobDescription { get; set; }

        /// <summary>Gets or sets the custom label.</summary>
        public string Label { get; set; }

        /// <summary>Gets or sets the office location.</summary>
        public string Location { get; set; }

        /// <summary>Gets or sets the company name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the ticker symbol.</summary>
        public string Symbol { get; set; }

        /// <summary>Gets or sets the title.</summary>
        public string Title { get; set; }

        /// <summary>Gets or sets the kind (a rel URI).</summary>
        public string Rel { get; set; }

        /// <summary>Gets or sets whether it is the primary one.</summary>
        public bool Primary { get; set; }
    }

    /// <summary>
    /// An e-mail address.
    /// </summary>
    public class EMail
    {
        /// <summary>Gets or sets the address.</summary>
        public string Address { get; set; }

        /// <summary>Gets or sets the custom label.</summary>
        public string Label { get; set; }

        /// <summary>Gets or sets the kind (a rel URI).</summary>
        public string Rel { get; set; }

        /// <summary>Gets or sets whether it is the primary one.</summary>
        public bool Primary { get; set; }
    }

    /// <summary>
    /// An instant-messaging address.
    /// </summary>
    public class IMAddress
    {
        /// <summary>Gets or sets the address.</summary>
        public string Address { get; set; }

        /// <summary>Gets or sets the custom label.</summary>
        public string Label { get; set; }

        /// <summary>Gets or sets the kind (a rel URI).</summary>
        public string Rel { get; set; }

        /// <summary>Gets or sets whether it is the primary one.</summary>
        public bool Primary { get; set; }

        /// <summary>Gets or sets the protocol number.</summary>
        public int ProtocolMajor { get; set; }
    }

    /// <summary>
    /// A phone number.
    /// </summary>
    public class PhoneNumber
    {
        /// <summary>Gets or sets the custom label.</summary>
        public string Label { get; set; }

        /// <summary>Gets or sets the kind (a rel URI).</summary>
        public string Rel { get; set; }

        /// <summary>Gets or sets the number.</summary>
        public string Value { get; set; }

        /// <summary>Gets or sets whether it is the primary one.</summary>
        public bool Primary { get; set; }
    }

    /// <summary>
    /// A postal address.
    /// </summary>
    public class StructuredPostalAddress
    {
        /// <summary>Gets or sets the custom label.</summary>
        public string Label { get; set; }

        /// <summary>Gets or sets the kind (a rel URI).</summary>
        public string Rel { get; set; }

        /// <summary>Gets or sets the city.</summary>
        public string City { get; set; }

        /// <summary>Gets or sets the country.</summary>
        public string Country { get; set; }

        /// <summary>Gets or sets the whole address as one text.</summary>
        public string FormattedAddress { get; set; }

        /// <summary>Gets or sets the neighborhood.</summary>
        public string Neighborhood { get; set; }

        /// <summary>Gets or sets the post-office box.</summary>
        public string Pobox { get; set; }

        /// <summary>Gets or sets the postal code.</summary>
        public string Postcode { get; set; }

        /// <summary>Gets or sets the region.</summary>
        public string Region { get; set; }

        /// <summary>Gets or sets the street.</summary>
        public string Street { get; set; }

        /// <summary>Gets or sets whether it is the primary one.</summary>
        public bool Primary { get; set; }
    }
}
