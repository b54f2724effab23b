/*
 * Data holder for a user's name, password, building, Apto and identity, and every property stays
 * settable after construction.
 */
namespace EvmeRio
{
    class User
    {
        public User(string name, string pass, string building, string depto, string identity)
        {
            UserName = name;
            Password = pass;
            Building = building;
            Apto = depto;
            Identity = identity;
        }

        /// <summary>
        /// Leaves Apto and Identity null, so code reading them must handle missing values.
        /// </summary>
        public User(string name, string pass, string building)
        {
            UserName = name;
            Password = pass;
            Building = building;
        }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Building { get; set; }
        public string Apto { get; set; }
        public string Identity { get; set; }
    }
}
