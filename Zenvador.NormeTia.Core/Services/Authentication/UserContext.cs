namespace Zenvador.NormeTia.Core.Services.Authentication
{
    /// <summary>
    /// The signed-in walker as read from the B2C id token; signed out when IsLoggedOn is false.
    /// </summary>
    public class UserContext
    {
        public bool IsLoggedOn { get; set; }
        public string UserIdentifier { get; set; }
        public string Name { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string TrailName { get; set; }
        public string EmailAddress { get; set; }
    }
}
