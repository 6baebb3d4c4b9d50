/*
 * Drives the admin pages over HTTP against the running site that the site collection shares among
 * all test classes. Each test makes its own rows under unique names, by SQL or through the pages,
 * so the shared database does not mix their data. Go asserts a redirect and returns its target,
 * Get asserts a 200 page and returns its decoded HTML. Admin is signed up as a member and raised
 * to role 2 by Site.
 */
using Xunit;

[Collection("site")]
public class AdminTests
{
    readonly Site site;
    public AdminTests(Site site) => this.site = site;

    [Fact]
    public void CategoriesAndCitiesAreAddedChosenAndDeleted()
    {
        var a = site.Admin();
        string cat = site.Unique("Hobby"), city = site.Unique("Town");
        // Each add redirects to the list it added to.
        Assert.Equal("/Admin/ViewAllCategories", a.Go("/Admin/AddCategory", "Cat_Name", cat));
        Assert.Equal("/Admin/ViewAllCities", a.Go("/Admin/AddCity", "City_Name", city));
        // The new ids are read back from the database by the unique names.
        long catId = site.Sql("SELECT Cat_Id FROM Category WHERE Cat_Name = $0", cat), cityId = site.Sql("SELECT City_Id FROM City WHERE City_Name = $0", city);
        var feed = a.Get("/Admin/Index");
        // Both new rows must appear as choices on the admin feed, option value being the id.
        Assert.Contains($"<option value=\"{catId}\">{cat}</option>", feed);
        Assert.Contains($"<option value=\"{cityId}\">{city}</option>", feed);
        var title = site.Unique("placed");
        a.Go("/Admin/AddPost", "Tittle", title, "Description", "d", "Category", $"{catId}", "City", $"{cityId}");
        Assert.Contains(title, a.Get("/Admin/Search/" + catId));
        // After both deletes the post placed in them must no longer show on the admin feed.
        a.Go("/Admin/DeleteCategory/" + catId);
        a.Go("/Admin/DeleteCity/" + cityId);
        Assert.DoesNotContain(cat, a.Get("/Admin/ViewAllCategories"));
        Assert.DoesNotContain(city, a.Get("/Admin/ViewAllCities"));
        Assert.DoesNotContain(title, a.Get("/Admin/Index"));
    }

    [Fact]
    public void UsersAreListedPromotedAndRemovedWithTheirPosts()
    {
        var a = site.Admin();
        // promoted is only raised; removed writes a post and a comment, both of which must vanish
        // with it.
        Browser promoted = site.Member(), removed = site.Member();
        var (cat, city, mem) = site.World();
        string kept = site.Post(cat, city, mem), gone = site.Post(cat, city, removed.Id);
        removed.Go("/Member/addComment", "Post_ID", $"{site.PostId(kept)}", "Com_Text", "bye");
        Assert.Contains(promoted.Email, a.Get("/Admin/ViewUsers"));
        // ChangeRole takes the id in the query and returns to the user list; the next login of
        // that member then reaches the admin feed, its role 1 having become 2.
        Assert.Equal("/Admin/ViewUsers", a.Go("/Admin/ChangeRole?id=" + promoted.Id));
        Assert.Equal("/Admin/Index", promoted.Go("/Home/Login", "Email", promoted.Email, "Password", "pw"));
        Assert.Equal("/Admin/ViewUsers", a.Go("/Admin/RemoveUser/" + removed.Id));
        Assert.DoesNotContain(removed.Email, a.Get("/Admin/ViewUsers"));
        // A new Browser carries no session and sees the public pages.
        Assert.DoesNotContain(gone, new Browser().Get("/Home/Index"));
        Assert.DoesNotContain("bye", new Browser().Get("/Home/PostDetail/" + site.PostId(kept)));
    }

    [Fact]
    public void AllPostsAreEditedAndDeleted()
    {
        var a = site.Admin();
        var (cat, city, mem) = site.World();
        string p = site.Post(cat, city, mem), q = site.Post(cat, city, mem), edited = site.Unique("edited");
        // Item cuts the page from the title to the next </li>, so the writer's name must be in
        // that same list item.
        Assert.Contains("by Writer", Site.Item(a.Get("/Admin/ViewAllPosts"), p));
        Assert.Contains(p, a.Get("/Admin/Update/" + site.PostId(p)));
        Assert.Equal("/Admin/ViewAllPosts", a.Go("/Admin/UpdateFunction", "Post_ID", $"{site.PostId(p)}", "Post_Title", edited, "Post_Description", "x"));
        Assert.Contains(edited, a.Get("/Admin/ViewAllPosts"));
        // The id is looked up by the edited title, since the old title is gone.
        a.Go("/Admin/Delete/" + site.PostId(edited));
        // The two delete routes, Delete and DelPost, each remove their own post.
        a.Go("/Admin/DelPost/" + site.PostId(q));
        var all = a.Get("/Admin/ViewAllPosts");
        Assert.DoesNotContain(edited, all);
        Assert.DoesNotContain(q, all);
    }

    [Fact]
    public void AdminPostsCommentsLikesAndDislikes()
    {
        var (cat, city, mem) = site.World();
        var a = site.Admin();
        var title = site.Unique("news");
        // M_ID names the World member, yet the detail below must show the admin as the writer.
        Assert.Equal("/Admin/Index", a.Go("/Admin/AddPost", "Tittle", title, "Description", "d", "Category", $"{cat}", "City", $"{city}", "M_ID", $"{mem}"));
        var id = $"{site.PostId(title)}";
        // addComment returns to the detail page with the post id in the query.
        Assert.Equal("/Admin/AdminPostDetail?id=" + id, a.Go("/Admin/addComment", "Post_ID", id, "Com_Text", "Pinned"));
        // Two likes and one dislike from the same admin must come out as 2 likes and 1 dislike, so
        // a repeat vote counts again.
        a.Get("/Admin/Like", "memID", $"{a.Id}", "postID", id);
        a.Get("/Admin/Like", "memID", $"{a.Id}", "postID", id);
        a.Get("/Admin/DisLike", "memID", $"{a.Id}", "postID", id);
        var detail = a.Get("/Admin/AdminPostDetail/" + id);
        Assert.Contains($"by {a.Name}: 2 likes, 1 dislikes", detail);
        Assert.Contains($"{a.Name}: Pinned", detail);
    }

    [Fact]
    public void SearchFindsByCategoryByCityAndByBoth() =>
        site.CheckSearches(site.Admin(), "/Admin/Search/", "/Admin/SearchCity/", "/Admin/SearchPost?Category={0}&City={1}");

    [Fact]
    public void ProfileUpdateKeepsTheSessionsMember()
    {
        Browser a = site.Admin(), other = site.Member();
        var name = site.Unique("Chief");
        // The form names another member's id, but the change must land on the admin's own profile
        // while the other keeps its name.
        a.Go("/Admin/UpdateProfile", "M_ID", $"{other.Id}", "M_Name", name, "M_Email", a.Email, "M_Password", "pw");
        Assert.Contains(name, a.Get("/Admin/myProfile"));
        Assert.Contains(other.Name, a.Get("/Admin/ViewUsers"));
    }

    [Fact]
    public void AdminPagesAreGuarded()
    {
        // No session goes to the login page; a member's session, with or without form values, is
        // sent back to the member feed.
        Assert.Equal("/Home/Log", new Browser().Go("/Admin/ViewUsers"));
        var m = site.Member();
        Assert.Equal("/Member/Index", m.Go("/Admin/ViewAllCities"));
        Assert.Equal("/Member/Index", m.Go("/Admin/AddPost"));
        Assert.Equal("/Member/Index", m.Go("/Admin/Like", "memID", $"{m.Id}", "postID", "1"));
    }
}
