/*
 * Exercises sign-in, sign-out and registration through HTTP requests against the running site,
 * each test starting from a new Site or a signed-in one from Site.SignedIn. For any guarded page
 * requested without a signed-in session, landing on the login page, as Site.OnLogin checks, is the
 * expected outcome.
 */
namespace POS.Tests;

public class AccountTests
{
    [Fact]
    public async Task LoginRendersItsFormAndGuardedPagesLandThere()
    {
        var site = new Site();
        var login = await site.Text("Administrator/Login");
        Assert.Contains("name=\"uname\"", login);
        Assert.Contains("name=\"upass\"", login);
        // A new Site has signed in to nothing, so the guarded order page must end on the login
        // page.
        Assert.True(await Site.OnLogin(site.Get("Transaction/Order")));
    }

    [Fact]
    public async Task RegisteredUserSignsInAndSignsOut()
    {
        var site = await Site.SignedIn();
        Assert.Equal("/Transaction/Order", Site.Path(await site.Get("Transaction/Order")));
        // After SignOut the same Site is refused the page it opened a moment before, so sign-out
        // must drop the session's user.
        Assert.True(await Site.OnLogin(site.Get("Administrator/SignOut")));
        Assert.True(await Site.OnLogin(site.Get("Transaction/Order")));
    }

    [Fact]
    public async Task RegisterRefusesATakenNameAndSendsAnEmptyOneToLogin()
    {
        var site = new Site();
        var name = Site.Unique("taken");
        Assert.Contains("Registration success!", await site.Text("Administrator/RegisterAccount", ("uname", name), ("upass", "a")));
        Assert.Contains("username has already taken.", await site.Text("Administrator/RegisterAccount", ("uname", name), ("upass", "b")));
        // This post carries no uname at all and must end on the login page.
        Assert.True(await Site.OnLogin(site.Post("Administrator/RegisterAccount", ("upass", "b"))));
    }

    [Fact]
    public async Task AccountStoredBeforeHashingSignsInTwice()
    {
        // tests/seed.sql stores the user seed with its password in plain text: the first sign-in hashes it, the next reads the hash.
        foreach (var _ in new[] { 1, 2 })
            Assert.Equal("/Transaction/Order", Site.Path(await new Site().Post("Administrator/SignIn", ("uname", "seed"), ("upass", "-"))));
    }

    [Fact]
    public async Task WrongPairIsRefused()
    {
        var site = new Site();
        var name = Site.Unique("u");
        await site.Post("Administrator/RegisterAccount", ("uname", name), ("upass", "right"));
        var page = await site.Text("Administrator/SignIn", ("uname", name), ("upass", "wrong"));
        Assert.Contains("Invalid username or password!", page);
        Assert.True(await Site.OnLogin(site.Get("Transaction/Order")));
    }
}
