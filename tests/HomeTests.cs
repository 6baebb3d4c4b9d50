/*
 * Drives the public pages with Browsers that are not logged in, except where sign-up or login
 * makes a session. Rows come from Site's direct SQL so each test controls scores, writers and
 * comments. It checks the feed's order, sign-up with a picture, where login goes by role, comments
 * on the detail page, and search.
 */
using Xunit;

[Collection("site")]
public class HomeTests
{
    readonly Site site;
    public HomeTests(Site site) => this.site = site;

    [Fact]
    public void FeedRanksPostsByLikesMinusDislikes()
    {
        var (cat, city, mem) = site.World();
        // Scores are likes minus dislikes: low 9 - 10 = -1, top 3 - 0 = 3, mid 2 - 1 = 1, so the
        // order must be top, mid, low, though low has the most likes.
        string low = site.Post(cat, city, mem, 9, 10), top = site.Post(cat, city, mem, 3, 0), mid = site.Post(cat, city, mem, 2, 1);
        var feed = new Browser().Get("/Home/Index");
        Assert.True(feed.IndexOf(top) < feed.IndexOf(mid) && feed.IndexOf(mid) < feed.IndexOf(low));
        Assert.Contains("by Writer", Site.Item(feed, top));
    }

    [Fact]
    public void SignUpSignsInSavesThePictureAndTakesTheEmail()
    {
        var b = new Browser();
        var email = site.Unique("new") + "@test.org";
        // CheckEmail answers the text true or false for whether the email is already taken.
        Assert.Equal("false", b.Get("/Home/CheckEmail?Email=" + email));
        // A multipart form with a picture needs Send, since Go and Get only post name, value
        // pairs.
        var r = b.Send("/Home/AddUser", Site.Picture("me.png", "M_Name", "New", "M_Email", email, "M_Password", "pw"));
        Assert.Equal("/Member/Index", r.Headers.Location.OriginalString);
        Assert.Contains("My posts", b.Get("/Member/Index"));
        Assert.Equal("true", b.Get("/Home/CheckEmail?Email=" + email));
        // The saved picture must hold the same bytes as the upload, under a file named by the new
        // member's id.
        Assert.Equal(Site.Png, site.Image(site.Sql("SELECT M_ID FROM Member WHERE M_Email = $0", email)));
        var svg = site.Unique("svg") + "@test.org";
        new Browser().Send("/Home/AddUser", Site.Picture("me.svg", "M_Name", "Svg", "M_Email", svg, "M_Password", "pw"));
        // No img file with an svg extension may be saved for this sign-up.
        Assert.False(File.Exists(site.ImageFile(site.Sql("SELECT M_ID FROM Member WHERE M_Email = $0", svg), "svg")));
    }

    [Fact]
    public void LogInSendsEachRoleToItsFeed()
    {
        var m = site.Member();
        var b = new Browser();
        // A wrong password goes back to the login page.
        Assert.Equal("/Home/Log", b.Go("/Home/Login", "Email", m.Email, "Password", "wrong"));
        Assert.Equal("/Member/Index", b.Go("/Home/Login", "Email", m.Email, "Password", "pw"));
        // A role set straight in the database is enough to send the next login to the admin feed.
        site.Sql("UPDATE Member SET Role = 2 WHERE M_ID = $0", m.Id);
        Assert.Equal("/Admin/Index", b.Go("/Home/Login", "Email", m.Email, "Password", "pw"));
    }

    [Fact]
    public void PostDetailShowsTheComments()
    {
        var (cat, city, mem) = site.World();
        long post = site.PostId(site.Post(cat, city, mem));
        // The detail must show writer: text, the name coming from Member through the join.
        site.Sql("INSERT INTO Comment(Com_Text, Mem_ID, Post_ID) VALUES ('Well said', $0, $1)", mem, post);
        Assert.Contains("Writer: Well said", new Browser().Get("/Home/PostDetail/" + post));
    }

    [Fact]
    public void SearchFindsByCategoryByCityAndByBoth() =>
        site.CheckSearches(new Browser(), "/Home/SearchCat/", "/Home/SearchCity/", "/Home/Search?Category={0}&City={1}");
}
