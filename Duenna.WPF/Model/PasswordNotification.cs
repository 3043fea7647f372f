/*
 * Carries one settable password string.
 */
namespace Duenna.WPF.Model
{
    internal class PasswordNotification
    {
        public string Password { get; set; }
    }
}
