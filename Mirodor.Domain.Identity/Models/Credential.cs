namespace Mirodor.Domain.Identity.Models;

/// <summary>
/// 凭据。Passwords are stored as given (T_SYS_USER.USER_PASSWORD; the seeded user's is in clear),
/// so a password is checked by plain comparison. Login and password changes both check here.
/// </summary>
public static class Credential
{
    public static bool Verify(string stored, string given) => stored != null && stored == given;
}
