/*
 * Holds the signed-in user in one static property shared app-wide.
 */
namespace Autorizate.Classes
{
    public class Login_user // Вошедший пользователь
    {
        public static User Current_user { get; set; }
    }
}
