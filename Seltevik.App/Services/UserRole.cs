/*
 * User roles, with Unknown as the zero default.
 */
namespace Seltevik.App.Services
{
    public enum UserRole
    {
        Unknown = 0,
        Operator = 1,
        Supervisor = 2,
        Administrator = 3
    }
}
