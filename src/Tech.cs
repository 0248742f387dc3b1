/*
 * Holds a technician's name, identifier and signature as three string properties.
 */
namespace SwatMobile
{
    public class Tech
    {
        public string Nom { get; set; }
        public string Id { get; set; }
        public string Signature { get; set; }
    }
}
