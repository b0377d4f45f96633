namespace Autorizate.Classes
{
    /// <summary>
    /// Row of the Users table.
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Avatar { get; set; }
    }
}
