// Stand-in for IdentityDbContext<TUser> of Microsoft.AspNet.Identity.EntityFramework, which no
// registry serves here: a plain DbContext opened on a named connection; no page uses it.
using System.Data.Entity;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }
    }
}
