/*
 * Stores one customer account as a SQLite row keyed by its string Id. The empty constructor lets
 * the SQLite library build instances from rows, and the other constructor sets every field except
 * AdresseComplete.
 */
namespace SwatMobile.Droid
{
    public class CustomerAccount
    {
        [SQLite.PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string Alias1 { get; set; }
        public string Alias2 { get; set; }
        public string Ville { get; set; }
        public string Commercial { get; set; }
        public string AdresseComplete { get; set; }

        public CustomerAccount()
        {

        }
        public CustomerAccount(string id, string name, string alias1, string alias2, string ville, string commercial)
        {
            this.Id = id;
            this.Name = name;
            this.Alias1 = alias1;
            this.Alias2 = alias2;
            this.Ville = ville;
            this.Commercial = commercial;
        }
        /// <summary>
        /// For example, Name "Garage Central", Ville "Lyon" and Commercial "JD" give "Garage
        /// Central (Lyon) [JD]".
        /// </summary>
        public override string ToString()
        {
            return Name + " (" + Ville + ") [" + Commercial + "]";
        }
    }
}
