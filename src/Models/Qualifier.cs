/*
 * Stores one selectable option keyed by code; the parameterless constructor marks it not
 * user-created, which lets QualifierService.cleanUp delete it when no scan uses it.
 */
using SQLite;

namespace AttendeTrack.Models
{
    public class Qualifier
    {
        [PrimaryKey, MaxLength(25)]
        public string code { get; set; }

        [MaxLength(100)]
        public string description { get; set; }

        public bool userCreated { get; set; }

        public Qualifier()
        {
            userCreated = false;
        }

        public Qualifier(bool userCreated)
        {
            this.userCreated = userCreated;
        }
    }
}
