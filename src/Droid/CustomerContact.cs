/*
 * Stores one customer contact as a SQLite row keyed by a Guid, with AccountId holding the id of
 * the account it belongs to. ToString builds the display label used by the contact spinner in
 * NewInter2Activity.
 */
using System;

namespace SwatMobile.Droid
{
    public class CustomerContact
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public string AccountId { get; set; }
        public string Tel1 { get; set; }
        public string Tel2 { get; set; }
        public string Email { get; set; }
        public string Titre { get; set; }
        public string Nom { get; set; }
        public string Prenom { get; set; }
        public string Site { get; set; }

        public CustomerContact()
        {

        }
        public CustomerContact(Guid id, string accountid, string titre, string prenom, string nom, string tel1, string tel2, string email, string site)
        {
            this.Id = id;
            this.AccountId = accountid;
            this.Tel1 = tel1;
            this.Tel2 = tel2;
            this.Email = email;
            this.Titre = titre;
            this.Nom = nom;
            this.Prenom = prenom;
            this.Site = site;
        }

        /// <summary>
        /// Trim drops the spaces left by empty parts, e.g. Titre null, Prenom "Anne", Nom "Roux"
        /// give "Anne Roux". With Site "Lyon", the result becomes "Anne Roux (site de Lyon)".
        /// Placeholder rows that set only Prenom show just that text.
        /// </summary>
        public override string ToString()
        {
            string ret = (Titre + " " + Prenom + " " + Nom).Trim();
            if (!string.IsNullOrWhiteSpace(Site))
            {
                ret += " (site de " + Site + ")";
            }

            return ret;
        }
    }
}
