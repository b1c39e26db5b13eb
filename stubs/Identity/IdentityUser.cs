// Stand-in for IdentityUser of Microsoft.AspNet.Identity.EntityFramework, which no registry
// serves here: only the type that ApplicationUser derives from; no page reads it.
namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
    }
}
