/*
 * Drives the member pages with Browsers signed up through Site, so each holds a logged-in session
 * cookie. Posts, categories and cities come from direct SQL where a test needs fixed counts or
 * another writer. The tests check writing, commenting, voting and its effect on order, owning
 * posts, search, the profile and picture, and the guards on every page.
 */
using Xunit;

[Collection("site")]
public class MemberTests
{
    readonly Site site;
    public MemberTests(Site site) => this.site = site;

    [Fact]
    public void PostWrittenAppearsInTheFeedUnrated()
    {
        var (cat, city, _) = site.World();
        var m = site.Member();
        var title = site.Unique("mine");
        // A member's AddPost returns to the member feed with that member's id in the query.
        Assert.Equal("/Member/Index?id=" + m.Id, m.Go("/Member/AddPost", "Tittle", title, "Description", "d", "Category", $"{cat}", "City", $"{city}"));
        // A new post must start with no likes and no dislikes.
        Assert.Contains("0 likes, 0 dislikes", Site.Item(m.Get("/Member/Index"), title));
    }

    [Fact]
    public void CommentAppearsWithItsWriter()
    {
        var (cat, city, mem) = site.World();
        long post = site.PostId(site.Post(cat, city, mem));
        var m = site.Member();
        // The redirect target of addComment is fetched by hand, since redirects are not followed.
        var back = m.Go("/Member/addComment", "Post_ID", $"{post}", "Com_Text", "Thanks");
        Assert.Contains($"{m.Name}: Thanks", m.Get(back));
    }

    [Fact]
    public void LikesAndDislikesMoveTheCountsAndTheOrder()
    {
        var (cat, city, mem) = site.World();
        // p starts at 1 like; two dislikes give 1 and 2, a score of -1, and one like gives q 1 and
        // 0, a score of 1, so q must come before p.
        string p = site.Post(cat, city, mem, 1, 0), q = site.Post(cat, city, mem);
        var m = site.Member();
        m.Get("/Member/DisLike", "memID", $"{m.Id}", "postID", $"{site.PostId(p)}");
        m.Get("/Member/DisLike", "memID", $"{m.Id}", "postID", $"{site.PostId(p)}");
        m.Get("/Member/Like", "memID", $"{m.Id}", "postID", $"{site.PostId(q)}");
        // Without a session Like goes to login, and q's count stays 1, as checked below.
        Assert.Equal("/Home/Log", new Browser().Go("/Member/Like", "memID", $"{m.Id}", "postID", $"{site.PostId(q)}"));
        var feed = m.Get("/Member/Index");
        Assert.Contains("1 likes, 2 dislikes", Site.Item(feed, p));
        Assert.Contains("1 likes, 0 dislikes", Site.Item(feed, q));
        Assert.True(feed.IndexOf(q) < feed.IndexOf(p));
    }

    [Fact]
    public void OwnPostsAreEditedAndDeletedButNotAnothersPosts()
    {
        var (cat, city, _) = site.World();
        Browser owner = site.Member(), other = site.Member();
        var title = site.Unique("own");
        owner.Go("/Member/AddPost", "Tittle", title, "Description", "d", "Category", $"{cat}", "City", $"{city}");
        var id = $"{site.PostId(title)}";
        Assert.Contains($"/Member/Update/{id}", owner.Get("/Member/myPosts"));
        Assert.Contains(title, owner.Get("/Member/Update/" + id));
        // Another member's edit and delete of the owner's post must leave its title in place.
        other.Go("/Member/UpdateFunction", "Post_ID", id, "Post_Title", "hijacked", "Post_Description", "x");
        other.Go("/Member/DeletePost/" + id);
        Assert.Contains(title, owner.Get("/Member/myPosts"));
        var edited = site.Unique("edited");
        // The owner's own edit returns to myPosts.
        Assert.Equal("/Member/myPosts", owner.Go("/Member/UpdateFunction", "Post_ID", id, "Post_Title", edited, "Post_Description", "x"));
        Assert.Contains(edited, owner.Get("/Member/myPosts"));
        owner.Go("/Member/DeletePost/" + id);
        Assert.DoesNotContain(edited, owner.Get("/Member/myPosts"));
    }

    [Fact]
    public void SearchFindsByCategoryByCityAndByBoth() =>
        site.CheckSearches(site.Member(), "/Member/Search/", "/Member/SearchCity/", "/Member/SearchPost?Category={0}&City={1}");

    [Fact]
    public void ProfileIsUpdatedAndThePictureSaved()
    {
        Browser m = site.Member(), other = site.Member();
        var name = site.Unique("Renamed");
        // Without a session the profile update goes to the login page.
        Assert.Equal("/Home/Log", new Browser().Go("/Member/UpdateProfile", "M_ID", $"{other.Id}", "M_Name", name, "M_Email", m.Email, "M_Password", "pw"));
        // The form names other's id, but the new name must land on m, and other keeps its own
        // name.
        m.Go("/Member/UpdateProfile", "M_ID", $"{other.Id}", "M_Name", name, "M_Email", m.Email, "M_Password", "pw");
        Assert.Contains(name, m.Get("/Member/myProfile"));
        Assert.Contains(other.Name, other.Get("/Member/myProfile"));
        // The update must leave the role at 1.
        Assert.Equal(1, site.Sql("SELECT Role FROM Member WHERE M_ID = $0", m.Id));
        // UpdatePic answers the text true for an accepted picture.
        Assert.Equal("true", m.Send("/Member/UpdatePic", Site.Picture("me.png")).Content.ReadAsStringAsync().Result);
        Assert.Equal(Site.Png, site.Image(m.Id));
        // The same PNG bytes under a .txt name must not be stored as a file.
        m.Send("/Member/UpdatePic", Site.Picture("me.txt"));
        Assert.False(File.Exists(site.ImageFile(m.Id, "txt")));
    }

    [Fact]
    public void MemberPagesAreGuardedAndLogOutEndsTheSession()
    {
        Assert.Equal("/Home/Log", new Browser().Go("/Member/myPosts"));
        // An admin asking for a member page is sent to the admin feed.
        Assert.Equal("/Admin/Index", site.Admin().Go("/Member/myProfile"));
        var m = site.Member();
        // After LogOut the same cookie no longer reaches the member feed.
        Assert.Equal("/Home/Index", m.Go("/Member/LogOut"));
        Assert.Equal("/Home/Log", m.Go("/Member/Index"));
    }
}
